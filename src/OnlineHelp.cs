/*
 * Opens compiled HTML help files for a given control through the WinForms Help.ShowHelp call, in
 * contents, search or topic view. Each entry point builds the file path from a root folder, which
 * is read lazily from EnvironmentAccessor and cached in a static field. It then checks that the
 * file exists, showing an error box and returning if it does not, and calls ShowHelp, turning any
 * exception into an error box. OpenHelpID maps an identifier string to a topic id through a fixed
 * table; an unknown id or a failure shows an error and then falls back to the contents view.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

using torneTec.Common.Configuration;
using System.IO;

namespace torneTec.EIF.Tools
{
    public static class OnlineHelp
    {
        /// <summary>
        /// OpenHelpID looks keys up by exact, case-sensitive match, and passes the value to
        /// ShowHelp as a topic id inside the EIF reference file.
        /// </summary>
        private static Dictionary<string, string> HelpIDs = new Dictionary<string, string>
        {
            { "94f6c896-3bbb-3c15-a163-54c898680ff0", "1" },
            { "21eca9cb-7f74-3ebd-89f7-7b3da383c675", "2" },
            { "d9619924-4810-3501-aaa5-60ec21f486f5", "3" },
            { "d8f65fae-e277-3622-af2f-5be72798ceb5", "4" },
            { "305bfa34-3386-36ab-a945-8fdfc3555f14", "5" },
            { "f81d513c-04c6-3047-a283-9dd5293bf323", "6" },
            { "61b46e19-45d6-3aea-b44b-cae2867da698", "7" },
            { "a6fa4e48-f2fa-3909-9af4-0498447aa7c4", "8" },
            { "b72ed073-cec6-3137-9f36-49891d12494b", "9" },
        };

        /// <summary>
        /// An empty value means the path is not loaded yet; GetRootHelpPath fills it from the
        /// environment configuration on first use.
        /// </summary>
        private static string helpRootPath = "";
        /// <summary>
        /// Both file names start with a backslash because they are appended straight onto the root
        /// path.
        /// </summary>
        private static string helpDeskFile = "\\" + "torneTecHelpDesk.chm";
        private static string helpEIFFile = "\\" + "ECUInterfaceManagerReference.chm";

        // Opens the HelpDocument in its Contents.
        public static void OpenContentsHelp(Control ctrl)
        {
            string chmToOpen = GetRootHelpPath() + helpEIFFile;
            if (!CheckFileExists(chmToOpen))
            {
                return;
            }

            try
            {
                // Any exception thrown here is caught below and shown as a message box, so callers
                // do not receive ShowHelp's exceptions.
                Help.ShowHelp(ctrl, chmToOpen, HelpNavigator.TableOfContents);
            }
            catch (Exception)
            {
                String errMess = String.Format("Error occurred while openning the OnlineHelp file: '{0}'. Please check your installation.",
                                                chmToOpen);
                MessageBox.Show(errMess, "Help Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        // Opens the HelpDocument in its Search Mode.
        public static void OpenSearchHelp(Control ctrl)
        {
            string chmToOpen = GetRootHelpPath() + helpEIFFile;
            if (!CheckFileExists(chmToOpen))
            {
                return;
            }

            try
            {
                string searchParameter = "";
                Help.ShowHelp(ctrl, chmToOpen, HelpNavigator.Find, searchParameter);
            }
            catch (Exception)
            {
                String errMess = String.Format("Error occurred while openning the OnlineHelp file: '{0}'. Please check your installation.",
                                                chmToOpen);
                MessageBox.Show(errMess, "Help Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        // Opens the eclusive compiled htm file for "how to use the help".
        public static void OpenUsingHelp(Control ctrl)
        {
            string chmToOpen = GetRootHelpPath() + helpDeskFile;
            // This is a topic id inside the help-desk file, not inside the EIF reference.
            string htmId = "10001";
            if (!CheckFileExists(chmToOpen))
            {
                return;
            }
            try
            {
                Help.ShowHelp(ctrl, chmToOpen, HelpNavigator.TopicId, htmId);
            }
            catch (Exception)
            {
                String errMess = String.Format("Error occurred while openning the OnlineHelp file: '{0}' with the HelpID: '{1}'. Please check your installation.",
                                                chmToOpen, htmId);
                MessageBox.Show(errMess, "Help Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        // Opens the pre-compiled htm file which treate a class/function.
        public static void OpenHelpID(Control ctrl, string helpID)
        {
            string chmToOpen = GetRootHelpPath() + helpEIFFile;
            // This flag is set both for an unknown helpID and for a ShowHelp failure, so a single
            // message-and-fallback path handles both.
            bool isError = false;
            if (!CheckFileExists(chmToOpen))
            {
                return;
            }
            try
            {
                string cppTopicId = "";
                if (HelpIDs.TryGetValue(helpID, out cppTopicId))
                {
                    Help.ShowHelp(ctrl, chmToOpen, HelpNavigator.TopicId, cppTopicId);
                }
                else
                {
                    isError = true;
                }
            }
            catch (Exception)
            {
                isError = true;
            }
            if (isError)
            {
                // The message names the caller's helpID rather than the mapped topic id. After it,
                // the contents view is opened, which checks the file again and can show a second
                // message.
                String errMess = String.Format("Error occurred while openning the OnlineHelp file: '{0}' with the HelpID: '{1}'. Please check your installation.",
                                                chmToOpen, helpID);
                MessageBox.Show(errMess, "Help Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                // open the help in "Contents"-mode
                OpenContentsHelp(ctrl);
            }
        }

        // Gets the value of OnlineHelpPath from the environment configuration.
        private static string GetRootHelpPath()
        {
            // An empty configured path is read again on every call, because this test cannot tell
            // it apart from a path that is not loaded yet.
            if (String.IsNullOrEmpty(helpRootPath))
            {
                EnvironmentAccessor env = new EnvironmentAccessor();
                helpRootPath = env.OnlineHelpPath;
            }
            return helpRootPath;
        }

        // Checks file exists or not.
        private static bool CheckFileExists(string file)
        {
            // File.Exists returns false rather than throwing for a null, empty or malformed path,
            // so those cases also end in this message.
            if (!File.Exists(file))
            {
                String errMess = String.Format("The OnlineHelp file: '{0}' was not found. Please check your installation.",
                                                file);
                MessageBox.Show(errMess, "Missing Help File", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }
            return true;
        }
    }
}
