/*
 * Wraps an IList<T> so that every call touching the wrapped list holds one Mutex. When a producer
 * thread Th is given, readers can wait until the list grows or the thread ends. With a thread, Add
 * is the only change allowed; Insert, RemoveAt, the indexer setter, Clear and Remove throw
 * NotSupportedException. The indexer getter, IndexOf, Contains and enumeration wait through
 * WaitForNewData, while CopyTo and Dispose wait for Th to finish. Count can be fixed at
 * construction, which gives consumers the expected total before the producer is done.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Collections;
using System.Diagnostics;

namespace torneTec.EIF.Tools.Thread 
{
    public class ListThreadsave<T> : IList<T>, IDisposable
    {
        /// <summary>
        /// The wrapped list is held by reference, so a producer that adds to it directly, rather
        /// than through Add, does so without taking Mut.
        /// </summary>
        protected IList<T> Parent;
        protected bool CountIsConstant;
        /// <summary>
        /// Count returns this value only when CountIsConstant is true, and only the constructors
        /// that take a Count set either field.
        /// </summary>
        protected int _Count = -1;
        /// <summary>
        /// A Mutex must be released on the thread that acquired it, and it can be re-entered by
        /// that thread. Because the field is public, a caller can hold it across several calls.
        /// </summary>
        public readonly Mutex Mut = new Mutex();
        public readonly System.Threading.Thread Th;
        /// <summary>
        /// Each wait in WaitForThreadFinishing sleeps for a whole round of this many milliseconds
        /// before it checks Th again.
        /// </summary>
        public readonly int WaitForDisposeMs = 2000;
        /// <summary>
        /// Each wait in WaitForNewData sleeps for a whole round of this many milliseconds before it
        /// checks the count again.
        /// </summary>
        public readonly int WaitForNewDataMs = 2000;

        public ListThreadsave(IList<T> Parent, System.Threading.Thread Thread, int Count, bool CountIsConstant, int WaitForDisposeMs, int WaitForNewDataMs)
        {
            this.Parent = Parent;
            this.Th = Thread;
            this._Count = Count;
            this.CountIsConstant = CountIsConstant;
            this.WaitForDisposeMs = WaitForDisposeMs;
            this.WaitForNewDataMs = WaitForNewDataMs;
        }
        public ListThreadsave(IList<T> Parent, System.Threading.Thread Thread, int WaitForDisposeMs, int WaitForNewDataMs)
        {
            this.Parent = Parent;
            this.Th = Thread;
            this.WaitForDisposeMs = WaitForDisposeMs;
            this.WaitForNewDataMs = WaitForNewDataMs;
        }
        public ListThreadsave(IList<T> Parent, System.Threading.Thread Thread, int Count, bool CountIsConstant)
        {
            this.Parent = Parent;
            this.Th = Thread;
            this._Count = Count;
            this.CountIsConstant = CountIsConstant;
        }
        public ListThreadsave(IList<T> Parent, System.Threading.Thread Thread)
        {
            this.Parent = Parent;
            this.Th = Thread;
        }
        /// <summary>
        /// With no thread nothing waits, and every mutator is allowed.
        /// </summary>
        public ListThreadsave(IList<T> Parent)
        {
            this.Parent = Parent;
            this.Th = null;
        }

        /// <summary>
        /// Searches again while the item is missing and the list has grown past the count seen in
        /// the last search. For example, the item is absent among 3 items and the producer adds a
        /// fourth, so WaitForNewData(3) is true and the search repeats; the result is -1 once Th
        /// has ended with no new items.
        /// </summary>
        public int IndexOf(T item)
        {
            int result;
            int count;
            do
            {
                this.Mut.WaitOne();
                try
                {
                    count = this.Parent.Count;
                    result = this.Parent.IndexOf(item);
                }
                catch (Exception e)
                {
                    // The mutex is released before rethrowing, so a failing call on Parent does
                    // not leave Mut held; the other members follow the same pattern.
                    this.Mut.ReleaseMutex();
                    throw e;
                }
                this.Mut.ReleaseMutex();
            } while (result < 0 && this.WaitForNewData(count));
            return result;
        }
        public void Insert(int index, T item)
        {
            // With a producer only Add may change the list, so the list only grows, and the
            // index-based waiting in the getter and the enumerator relies on that.
            if (Th != null)
            {
                throw new NotSupportedException();
            }
            this.Mut.WaitOne();
            try
            {
                this.Parent.Insert(index, item);
            }
            catch (Exception e)
            {
                this.Mut.ReleaseMutex();
                throw e;
            }
            this.Mut.ReleaseMutex();
        }
        public void RemoveAt(int index)
        {
            if (Th != null)
            {
                throw new NotSupportedException();
            }
            this.Mut.WaitOne();
            try
            {
                this.Parent.RemoveAt(index);
            }
            catch (Exception e)
            {
                this.Mut.ReleaseMutex();
                throw e;
            }
            this.Mut.ReleaseMutex();
        }
        public T this[int index]
        {
            get
            {
                // The getter waits outside the mutex and ignores the result of the wait. If Th
                // ends before the index exists, the range check of Parent's own indexer applies.
                this.WaitForNewData(index);
                this.Mut.WaitOne();
                T result;
                try
                {
                    result = this.Parent[index];
                }
                catch (Exception e)
                {
                    this.Mut.ReleaseMutex();
                    throw e;
                }
                this.Mut.ReleaseMutex();
                return result;
            }
            set
            {
                if (Th != null)
                {
                    throw new NotSupportedException();
                }
                this.Mut.WaitOne();
                try
                {
                    this.Parent[index] = value;
                }
                catch (Exception e)
                {
                    this.Mut.ReleaseMutex();
                    throw e;
                }
                this.Mut.ReleaseMutex();
            }
        }
        /// <summary>
        /// Add is allowed even with a producer thread, because it is the path through which the
        /// producer fills the list.
        /// </summary>
        public void Add(T item)
        {
            this.Mut.WaitOne();
            try
            {
                this.Parent.Add(item);
            }
            catch (Exception e)
            {
                this.Mut.ReleaseMutex();
                throw e;
            }
            this.Mut.ReleaseMutex();
        }
        public void Clear()
        {
            if (Th != null)
            {
                throw new NotSupportedException();
            }
            this.Mut.WaitOne();
            try
            {
                this.Parent.Clear();
            }
            catch (Exception e)
            {
                this.Mut.ReleaseMutex();
                throw e;
            }
            this.Mut.ReleaseMutex();
        }
        public bool Contains(T item)
        {
            bool result;
            int count;
            do
            {
                this.Mut.WaitOne();
                try
                {
                    count = this.Parent.Count;
                    result = this.Parent.Contains(item);
                }
                catch (Exception e)
                {
                    this.Mut.ReleaseMutex();
                    throw e;
                }
                this.Mut.ReleaseMutex();
            } while (!result && this.WaitForNewData(count));
            return result;
        }
        public void CopyTo(T[] array, int arrayIndex)
        {
            // Blocks until Th has ended, so the whole final content is copied; with no thread, the
            // copy happens at once.
            this.WaitForThreadFinishing();
            this.Mut.WaitOne();
            try
            {
                this.Parent.CopyTo(array, arrayIndex);
            }
            catch (Exception e)
            {
                this.Mut.ReleaseMutex();
                throw e;
            }
            this.Mut.ReleaseMutex();
        }
        public int Count
        {
            get
            {
                // The fixed value is returned without locking and regardless of the current size;
                // for example, Count can report 10 while 3 items exist.
                if (CountIsConstant)
                {
                    return _Count;
                }
                else
                {
                    this.Mut.WaitOne();
                    int count;
                    try
                    {
                        count = this.Parent.Count;
                    }
                    catch (Exception e)
                    {
                        this.Mut.ReleaseMutex();
                        throw e;
                    }
                    this.Mut.ReleaseMutex();
                    return count;
                }
            }
        }

        /// <summary>
        /// This is always the live size under the mutex; WaitForNewData compares against it.
        /// </summary>
        public int CountCurrent
        {
            get
            {
                this.Mut.WaitOne();
                int count;
                try
                {
                    count = this.Parent.Count;
                }
                catch (Exception e)
                {
                    this.Mut.ReleaseMutex();
                    throw e;
                }
                this.Mut.ReleaseMutex();
                return count;
            }
        }
        
        public bool IsReadOnly
        {
            get
            {
                this.Mut.WaitOne();
                bool isreadonly;
                try
                {
                    isreadonly = this.Parent.IsReadOnly;
                }
                catch (Exception e)
                {
                    this.Mut.ReleaseMutex();
                    throw e;
                }
                this.Mut.ReleaseMutex();
                return isreadonly;
            }
        }
        public bool Remove(T item)
        {
            if (Th != null)
            {
                throw new NotSupportedException();
            }
            bool result = false;
            this.Mut.WaitOne();
            try
            {
                result = this.Parent.Remove(item);
            }
            catch (Exception e)
            {
                this.Mut.ReleaseMutex();
                throw e;
            }
            this.Mut.ReleaseMutex();
            return result;
        }
        public IEnumerator<T> GetEnumerator()
        {
            return new EnumeratorMultithreaded<T>(this);
        }
        System.Collections.IEnumerator IEnumerable.GetEnumerator()
        {
            return new EnumeratorMultithreaded<T>(this);
        }
        /// <summary>
        /// Dispose only blocks until Th has ended, polling in rounds of WaitForDisposeMs.
        /// </summary>
        public void Dispose()
        {
            this.WaitForThreadFinishing();
        }

        /// <summary>
        /// Returns true once more than index items exist. Polls every WaitForNewDataMs (about 10 ms
        /// sleeps in between) while Th is alive; answers from the current count without waiting
        /// when there is no thread.
        /// </summary>
        public bool WaitForNewData(int index)
        {
            if (Th == null)
            {
                return index < CountCurrent;
            }
            // CountCurrent is read once more after the loop, so items added just before Th ends
            // are still seen by the final check.
            while (index >= CountCurrent && Th.IsAlive)
            {
                // Each round sleeps in 10 ms steps for the full WaitForNewDataMs even when data
                // arrives early, so a waiting reader can lag the producer by up to that long.
                Stopwatch StopWatch = Stopwatch.StartNew();
                while (StopWatch.ElapsedMilliseconds < WaitForNewDataMs)
                {
                    System.Threading.Thread.Sleep(10);
                }
            }
            return index < CountCurrent;
        }
        /// <summary>
        /// Returns at once when there is no thread or when Th has not started, because an unstarted
        /// thread is not alive. Otherwise it checks IsAlive only after each WaitForDisposeMs round.
        /// </summary>
        public void WaitForThreadFinishing()
        {
            if (Th != null)
            {
                while (Th.IsAlive)
                {
                    Stopwatch StopWatch = Stopwatch.StartNew();
                    while (StopWatch.ElapsedMilliseconds < WaitForDisposeMs)
                    {
                        System.Threading.Thread.Sleep(10);
                    }
                }
            }
        }

        /// <summary>
        /// Reads through the wrapper's indexer, so each Current takes the mutex and nothing is
        /// taken as a snapshot; items added between steps are seen.
        /// </summary>
        private class EnumeratorMultithreaded<R> : IEnumerator<R>
        {
            private ListThreadsave<R> Parent;

            public EnumeratorMultithreaded(ListThreadsave<R> ListThreadsave)
            {
                Parent = ListThreadsave;
            }
            int index = -1;
            public R Current
            {
                get
                {
                    return Parent[index];
                }
            }
            public void Dispose()
            {
            }

            object System.Collections.IEnumerator.Current
            {
                get { return Parent[index]; }
            }

            /// <summary>
            /// MoveNext returns false only once the index reaches the current count and Th is
            /// absent or no longer alive.
            /// </summary>
            public bool MoveNext()
            {
                index++;
                return Parent.WaitForNewData(index);
            }

            public void Reset()
            {
                index = -1;
            }
        }
    }
}
