using System.Collections.Generic;

namespace USB2Cloud.Removable
{
    public abstract class USBManager
    {
        /// <summary>
        /// The drives the app can be installed to: the drive's name (e.g. "E:\") to a label for
        /// the user.
        /// </summary>
        public abstract IDictionary<string, string> GetSupportedDrives();
    }
}
