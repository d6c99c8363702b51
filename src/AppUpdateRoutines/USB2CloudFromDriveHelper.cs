/*
 * Starts programs, in particular the launcher executable in a drive root, and turns a
 * SilentNetAppUpdateType into that launcher's command-line arguments. Both public starters pass
 * through one private StartApp, which quotes arguments, starts the process and lets go of it
 * without waiting. When starting fails, StartApp logs the reason and returns false instead of
 * throwing.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using USB2Cloud.AppUpdate;
using USB2Cloud.Utils.Logging;

namespace USB2Cloud.AppUpdateRoutines
{
    public static class USB2CloudFromDriveHelper
    {
        public const string NotifyAppUpdatedArg = "/AppUpdated";
        public const string NotifyDriveResetCompletedArg = "/DriveResetCompleted";

        /// <summary>
        /// Starts the program with the arguments, quoting those that hold a space; false when it
        /// cannot be started.
        /// </summary>
        public static bool StartApp(string path, string[] args, bool useShellExecute)
        {
            return StartApp(path, args, useShellExecute, null);
        }

        static bool StartApp(string path, string[] args, bool useShellExecute, string workingDirectory)
        {
            try
            {
                // Arguments are joined with single spaces, and any argument holding a space is
                // wrapped in quotes, so /x and my file become: /x "my file".
                var psi = new ProcessStartInfo(path, string.Join(" ", args.Select(a => a.Contains(" ") ? "\"" + a + "\"" : a)));
                psi.UseShellExecute = useShellExecute;
                if (workingDirectory != null)
                    psi.WorkingDirectory = workingDirectory;
                // Disposing the Process object right away only releases its handle; the started
                // program keeps running and is not waited for.
                using (Process.Start(psi))
                {
                }
                return true;
            }
            catch (Exception ex)
            {
                LogManager.Logger.Log("Could not start {0}: {1}", path, ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Starts the app in the drive root, with the root as its working folder.
        /// </summary>
        public static bool StartU2CFromDrive(string driveRootPath, string[] args)
        {
            // Both paths are made absolute first, so a relative drive root resolves against the
            // current folder before the launcher runs there.
            return StartApp(Path.GetFullPath(Path.Combine(driveRootPath, AppUpdateManager.U2C_Launcher_exe_fileName)), args, true, Path.GetFullPath(driveRootPath));
        }

        public static string[] GetU2CFromDriveCommandLineArgsForAction(AppUpdateManager.SilentNetAppUpdateType silentNetAppUpdateType)
        {
            switch (silentNetAppUpdateType)
            {
                case AppUpdateManager.SilentNetAppUpdateType.NotifyAppUpdated:
                    return new[] { NotifyAppUpdatedArg };
                case AppUpdateManager.SilentNetAppUpdateType.NotifyDriveResetCompleted:
                    return new[] { NotifyDriveResetCompletedArg };
                // Any other update type starts the launcher with no arguments.
                default:
                    return new string[0];
            }
        }
    }
}
