using System;
using System.Linq;
using USB2Cloud.AppUpdate;

namespace USB2Cloud.Utils
{
    public static class SecureDriveUtil
    {
        /// <summary>
        /// True when this process was started with the secure-drive switch, in any case.
        /// </summary>
        public static bool IsSecureDrive
        {
            get
            {
                return Environment.GetCommandLineArgs().Any(a => string.Equals(a, AppUpdateManager.RunFromSecureDriveParameter, StringComparison.OrdinalIgnoreCase));
            }
        }
    }
}
