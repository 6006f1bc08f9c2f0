/*
 * Checks ListThreadsave in both modes: given a filling thread it makes readers wait for items that
 * thread has yet to add and refuses outside changes, and given only a list it passes every change
 * through. The filler sleeps between adds, so the reads run while the list is still growing.
 */
using System;
using System.Collections.Generic;
using torneTec.EIF.Tools.Thread;
using Xunit;

namespace torneTec.EIF.Tools.Tests
{
    public class ListThreadsaveTests
    {
        [Fact]
        public void ReadersWaitForTheFillingThread()
        {
            // The lambda captures the variable, not its value, so list is assigned before the
            // thread starts and the filler never sees null.
            ListThreadsave<int> list = null;
            System.Threading.Thread filler = new System.Threading.Thread(() =>
            {
                for (int i = 0; i < 5; i++)
                {
                    System.Threading.Thread.Sleep(30);
                    list.Add(i * 10);
                }
            });
            list = new ListThreadsave<int>(new List<int>(), filler, 50, 20);
            filler.Start();

            // Index 2 is added only after three 30 ms sleeps, so this read is expected to wait for
            // it instead of failing.
            Assert.Equal(20, list[2]);
            Assert.Equal(4, list.IndexOf(40));
            bool found = list.Contains(30);
            Assert.True(found);
            // Clear, Insert, Remove and the indexer setter are refused while a filling thread is
            // given; the filler's own Add is not.
            Assert.Throws<NotSupportedException>(() => list.Clear());
            Assert.Throws<NotSupportedException>(() => list.Insert(0, 1));
            Assert.Throws<NotSupportedException>(() => list.Remove(0));
            Assert.Throws<NotSupportedException>(() => list[0] = 1);
            List<int> seen = new List<int>();
            foreach (int item in list)
            {
                seen.Add(item);
            }
            Assert.Equal(new[] { 0, 10, 20, 30, 40 }, seen);
            Assert.Equal(-1, list.IndexOf(99));
            bool missing = list.Contains(99);
            Assert.False(missing);
            int[] copy = new int[5];
            list.CopyTo(copy, 0);
            Assert.Equal(new[] { 0, 10, 20, 30, 40 }, copy);
            Assert.Equal(5, list.Count);

            System.Threading.Thread ended = new System.Threading.Thread(() => { });
            ended.Start();
            ended.Join();
            // The thread is joined before construction, so the list starts with a thread that has
            // already ended; LateList still expects the item added during the count read to be
            // enumerated.
            ListThreadsave<int> late = new ListThreadsave<int>(new LateList(), ended, 50, 20);
            Assert.Equal(new[] { 7 }, late);
        }

        // Stands for a filler that adds its last item and ends just after the count was read.
        private class LateList : List<int>, IList<int>
        {
            /// <summary>
            /// Returns the count read before adding, so the caller sees 0 while the list already
            /// holds 7.
            /// </summary>
            int ICollection<int>.Count
            {
                get
                {
                    int count = Count;
                    if (count == 0)
                    {
                        Add(7);
                    }
                    return count;
                }
            }
        }

        [Fact]
        public void WithoutThreadActsAsLockedList()
        {
            ListThreadsave<string> list = new ListThreadsave<string>(new List<string> { "a", "b" });
            list.Add("c");
            list.Insert(0, "z");
            list.Remove("b");
            // Traced: a,b plus c, z inserted at 0, then b removed, leaves z,a,c.
            Assert.Equal("z,a,c", string.Join(",", list));
            Assert.Equal(2, list.IndexOf("c"));
            Assert.Equal(-1, list.IndexOf("q"));
            bool found = list.Contains("q");
            Assert.False(found);
            list[1] = "y";
            list.RemoveAt(0);
            Assert.Equal("y,c", string.Join(",", list));
            list.Clear();
            Assert.Empty(list);
        }
    }
}
