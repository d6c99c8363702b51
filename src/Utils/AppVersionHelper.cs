/*
 * Reports the version stamped on the assembly that holds this code.
 */
using System;
using System.Reflection;

namespace USB2Cloud.Utils
{
    public static class AppVersionHelper
    {
        public static Version Version
        {
            get { return Assembly.GetExecutingAssembly().GetName().Version; }
        }
    }
}
