using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using USB2Cloud.AppUpdate;

namespace USB2Cloud.Utils.AppControl
{
    public static class AppRunningControl
    {
        const int closeWaitMS = 5000;

        /// <summary>
        /// Asks a copy of the app running from that drive to close, and kills it when it has not
        /// ended in time.
        /// </summary>
        public static void CloseUSB2CloudAppIfRunning(string driveRootPath)
        {
            foreach (var process in GetProcessesRunningFromDrive(AppUpdateManager.U2C_Launcher_exe_fileName, driveRootPath))
            {
                using (process)
                {
                    try
                    {
                        if (!process.CloseMainWindow() || !process.WaitForExit(closeWaitMS))
                            process.Kill();
                    }
                    catch (Exception)
                    {
                        // The process ended meanwhile or cannot be reached.
                    }
                }
            }
        }

        /// <summary>
        /// The running processes of that executable whose file lies under the drive root.
        /// </summary>
        internal static IEnumerable<Process> GetProcessesRunningFromDrive(string exeFileName, string driveRootPath)
        {
            if (string.IsNullOrWhiteSpace(driveRootPath))
                return Enumerable.Empty<Process>();
            string rootFullPath = Path.GetFullPath(driveRootPath);
            return Process.GetProcessesByName(Path.GetFileNameWithoutExtension(exeFileName)).Where(p =>
            {
                try
                {
                    return p.MainModule.FileName.StartsWith(rootFullPath, StringComparison.OrdinalIgnoreCase);
                }
                catch (Exception)
                {
                    return false;
                }
            }).ToList();
        }
    }
}
