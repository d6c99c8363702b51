/*
 * Knows where the Drive Security executable lies on a drive and keeps the background updater
 * that is running now, so that it can be stopped before the drive's files are replaced.
 */
using System;
using System.IO;
using USB2Cloud.AppUpdate;
using USB2Cloud.Utils.AppControl;

namespace USB2Cloud.DriveSecurity
{
    public static class DriveSecurityManager
    {
        public const string DriveSecurityExeFileName = "DriveSecurity.exe";

        /// <summary>
        /// Set by each new DriveSecurityBackgroundUpdater.
        /// </summary>
        public static DriveSecurityBackgroundUpdater CurrentDriveSecurityBgUpdater { get; set; }

        public static string GetExePath(string driveRootPath)
        {
            return Path.GetFullPath(Path.Combine(driveRootPath, AppUpdateManager.BIN_Folder, DriveSecurityExeFileName));
        }

        /// <summary>
        /// Cancels the current background update and ends a Drive Security still running from
        /// that drive.
        /// </summary>
        public static void Stop(string driveRootPath)
        {
            var updater = CurrentDriveSecurityBgUpdater;
            if (updater != null)
                updater.CancelUpdate();

            foreach (var process in AppRunningControl.GetProcessesRunningFromDrive(DriveSecurityExeFileName, driveRootPath))
            {
                using (process)
                {
                    try
                    {
                        process.Kill();
                        process.WaitForExit();
                    }
                    catch (Exception)
                    {
                        // The process ended meanwhile or cannot be reached.
                    }
                }
            }
        }
    }
}
