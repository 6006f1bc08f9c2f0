// Stand-in for EnvironmentAccessor of torneTec.Common, another of the maker's assemblies that
// can't be had here. It reads the help folder from the environment variable OnlineHelpPath.
using System;

namespace torneTec.Common.Configuration
{
    public class EnvironmentAccessor
    {
        /// <summary>
        /// The folder holding the compiled help files; empty when the variable is not set.
        /// </summary>
        public string OnlineHelpPath
        {
            get
            {
                return Environment.GetEnvironmentVariable("OnlineHelpPath") ?? "";
            }
        }
    }
}
