/*
 * Drives OnlineHelp against a temporary help folder and records which message boxes each call
 * raises. ShownBoxes closes every open form on a timer so a modal box cannot block the test.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace torneTec.EIF.Tools.Tests
{
    public class OnlineHelpTests
    {
        /// <summary>
        /// Runs call and returns the titles of the message boxes it showed, closing each.
        /// </summary>
        static List<string> ShownBoxes(Action call)
        {
            List<string> titles = new List<string>();
            // A Windows Forms timer ticks only while a message loop runs, which a modal message
            // box supplies, so the closing happens while call is still inside the box.
            using (Timer timer = new Timer())
            {
                timer.Interval = 100;
                timer.Tick += (sender, e) =>
                {
                    foreach (Form form in Application.OpenForms.Cast<Form>().ToList())
                    {
                        titles.Add(form.Text);
                        form.Close();
                    }
                };
                timer.Start();
                call();
                timer.Stop();
            }
            return titles;
        }

        [Fact]
        public void OpensHelpAndShowsMissingFileOrUnknownID()
        {
            // OnlineHelp keeps the first folder it reads, so it is set once here.
            string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            Directory.CreateDirectory(folder);
            // Only this one help file is placed in the folder; the asserts expect OpenUsingHelp to
            // report a missing file while the other calls raise nothing.
            File.WriteAllBytes(Path.Combine(folder, "ECUInterfaceManagerReference.chm"), new byte[0]);
            Environment.SetEnvironmentVariable("OnlineHelpPath", folder);
            Control ctrl = new Control();

            // An empty list means the call raised no message box.
            Assert.Empty(ShownBoxes(() => OnlineHelp.OpenHelpID(ctrl, "94f6c896-3bbb-3c15-a163-54c898680ff0")));
            Assert.Empty(ShownBoxes(() => OnlineHelp.OpenContentsHelp(ctrl)));
            Assert.Empty(ShownBoxes(() => OnlineHelp.OpenSearchHelp(ctrl)));
            Assert.Equal(new[] { "Help Error" }, ShownBoxes(() => OnlineHelp.OpenHelpID(ctrl, "no-such-id")));
            Assert.Equal(new[] { "Missing Help File" }, ShownBoxes(() => OnlineHelp.OpenUsingHelp(ctrl)));
        }
    }
}
