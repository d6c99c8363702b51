/*
 * Lists the machine's ready removable drives for the installer to choose from.
 */
using System;
using System.Collections.Generic;
using System.IO;
using USB2Cloud.Utils;

namespace USB2Cloud.Removable
{
    public class WinUSBManager : USBManager
    {
        private readonly ILog _log;

        public WinUSBManager(ILog log)
        {
            _log = log;
        }

        /// <summary>
        /// Ready removable drives, each labelled like "MYDRIVE (E:)".
        /// </summary>
        public override IDictionary<string, string> GetSupportedDrives()
        {
            var result = new Dictionary<string, string>();
            foreach (var drive in DriveInfo.GetDrives())
            {
                try
                {
                    if (drive.DriveType != DriveType.Removable || !drive.IsReady)
                        continue;
                    // Drive E:\ labelled MYDRIVE becomes key "E:\" with value "MYDRIVE (E:)"; the
                    // trailing separator is trimmed only in the text shown to the user.
                    result[drive.Name] = string.Format("{0} ({1})", drive.VolumeLabel, drive.Name.TrimEnd(Path.DirectorySeparatorChar));
                }
                catch (Exception ex)
                {
                    // Reading a drive's type, readiness or label can throw, for example when its
                    // media is removed; that drive is logged and skipped, and listing continues.
                    _log.Log("WinUSBManager: skipped drive {0}: {1}", drive.Name, ex.Message);
                }
            }
            return result;
        }
    }
}
