/*
 * Decides whether to start a portable application found on a removable drive, and reads the
 * launcher's own command line. GetParameters turns the arguments into a Parameters object, and
 * ToArgs turns its drive letter and optional update or reset flag back into an argument list. Run
 * first honours a licence that was declined earlier. Only for the Launch action does it look for
 * the launcher file in the drive root and start it with the secure-drive switch, reporting the
 * outcome as a Result. Every drive root is built as letter, volume separator, directory separator,
 * so 'E' gives "E:\".
 */
using System;
using System.IO;
using System.Threading;
using USB2Cloud.Utils;
using USB2Cloud.AppUpdateRoutines;

namespace USB2Cloud.ExternalLauncher
{
    public static class ExternalLauncherCore
    {
        private const string USB2CloudLauncherPathOnDrive = "USB-to-Cloud.exe";
        private const string USB2CloudInstallerFileName = "USB-to-Cloud.Installer.exe";
        public const string SecureDriveParameter = "/SecureDrive";
        private const string AppUpdateArg = "/AppUpdate";
        private const string DriveResetArg = "/DriveReset";

        public static string GetFullPath(char driveLetter, string pathOnDrive)
        {
            // Because the first part is a rooted "E:\", a relative pathOnDrive lands in the drive
            // root. A rooted pathOnDrive would replace it, as Path.Combine does.
            return Path.Combine(driveLetter + Path.VolumeSeparatorChar.ToString() + Path.DirectorySeparatorChar, pathOnDrive);
        }

        public static bool CheckIfUSB2CloudLauncherExistsOnDrive(char driveLetter, ILog log)
        {
            var path = GetFullPath(driveLetter, USB2CloudLauncherPathOnDrive);

            // There are up to ten attempts, 500 ms apart, and they repeat only when the check
            // throws. A plain true or false answer returns at once, so a missing file is not
            // retried.
            for (int i = 0; i < 10; i++)
            {
                log.Log(string.Format("Checking file {0}..", path));

                try
                {
                    return File.Exists(path);
                }
                catch (Exception ex)
                {
                    log.Log(string.Format("Checking file {0} exception {1} : {2}", path, ex.GetType().Name, ex.Message));
                    log.Log(ex.StackTrace);
                }

                Thread.Sleep(500);
            }

            // This is reached only after all ten attempts threw, roughly five seconds of retrying.
            return false;
        }

        public static bool CheckIfUSB2CloudInstalledOnDrive(char driveLetter, ILog log)
        {
            var result = CheckIfUSB2CloudLauncherExistsOnDrive(driveLetter, log);

            if (result)
            {
                log.Log(string.Format("Found USB-to-Cloud installed on {0}", driveLetter));
            }
            else
            {
                log.Log(string.Format("Not found USB-to-Cloud installed on {0}", driveLetter));
            }

            return result;
        }

        public class Parameters
        {
            public char DriveLetter;
            public bool AppUpdate;
            public bool DriveReset;

            public string[] ToArgs()
            {
                var param1 = "--drive";
                var param2 = DriveLetter + Path.VolumeSeparatorChar.ToString() + Path.DirectorySeparatorChar;

                // Only one extra switch is ever added, and AppUpdate wins if both flags are set.
                // For example, DriveLetter 'E' with AppUpdate true gives "--drive", "E:\",
                // "/AppUpdate".
                return (!this.AppUpdate && !DriveReset) ?
                    new string[] { param1, param2 } :
                    new string[] { param1, param2, this.AppUpdate ? AppUpdateArg : DriveResetArg };
            }
        }

        public enum Result
        {
            USBtoCloudEULADeclined,
            USBtoCloudStarted,
            USBtoCloudStartError,
            USBtoCloudNotInstalled,
            Proceeded
        }

        public static Result Run(char driveLetter, InstallerLaunchingAction launchingAction, ILog log)
        {
            // first check: USB-to-Cloud EULA declined by the user earlier
            if (char.IsLetter(driveLetter) && InstallerHelper.CheckIfUlaDeclinedEarlier(driveLetter))
            {
                return Result.USBtoCloudEULADeclined;
            }
            else if (launchingAction == InstallerLaunchingAction.Launch)
            {
                if (CheckIfUSB2CloudInstalledOnDrive(driveLetter, log))
                {
                    log.Log(string.Format("Launching USB-to-Cloud on {0}...", driveLetter));

                    if (LaunchUSB2Cloud(driveLetter, log))
                    {
                        log.Log(string.Format("Launched USB-to-Cloud on {0}", driveLetter));
                        return Result.USBtoCloudStarted;
                    }
                    else
                    {
                        log.Log(string.Format("Launching USB-to-Cloud on {0} error.", driveLetter));
                        return Result.USBtoCloudStartError;
                    }
                }
                else
                {
                    return Result.USBtoCloudNotInstalled;

                }
            }
            else
            {
                // Any action other than Launch ends here without touching the drive.
                return Result.Proceeded;

            }
        }

        private static bool LaunchUSB2Cloud(char driveLetter, ILog log)
        {
            return LaunchUSB2CloudLauncherApp(driveLetter, log);
        }

        /// <summary>
        /// start SecureDrive app with automatic /SecureDrive key
        /// </summary>
        private static bool LaunchUSB2CloudLauncherApp(char driveLetter, ILog log)
        {
            var pathOnDrive = driveLetter + Path.VolumeSeparatorChar.ToString() + Path.DirectorySeparatorChar;
            // The secure-drive switch is the only argument passed to the application.
            return USB2CloudFromDriveHelper.StartU2CFromDrive(pathOnDrive, new[] { SecureDriveParameter });
        }

        public static Parameters GetParameters(string[] args, ILog log)
        {
            log.Log("args: " + string.Join(" ", args));

            // The drive is expected in args[2] as a three-character root such as "E:\". Only its
            // first character is checked to be a letter. args[0] and args[1] are not read. A
            // mismatch returns null, which callers must handle.
            if (args.Length < 3 ||
                args[2].Length != 3 ||
                !char.IsLetter(args[2][0]))
            {
                log.Log("args do not match requirements, exiting");
                return null;
            }

            return new Parameters()
            {
                DriveLetter = args[2][0],
                AppUpdate = args.Length >= 4 && args[3] == AppUpdateArg,
                DriveReset = args.Length >= 4 && args[3] == DriveResetArg,
            };
        }

    }
}
