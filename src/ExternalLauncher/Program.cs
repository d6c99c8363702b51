/*
 * The launcher's start. With no arguments it opens the installer's drive picker for a first-time
 * install. With "--drive E:\" and an optional /AppUpdate or /DriveReset it lets
 * ExternalLauncherCore decide first, and opens the installer in preset mode only when it proceeds.
 */
using System;
using System.IO;
using System.Windows.Forms;
using USB2Cloud.AppUpdateRoutines;
using USB2Cloud.Installer;
using USB2Cloud.Utils;
using USB2Cloud.Utils.Logging;

namespace USB2Cloud.ExternalLauncher
{
    static class Program
    {
        [STAThread]
        static void Main()
        {
            var log = new TextFileLogger(Path.Combine(Path.GetTempPath(), string.Format("U2CLauncher{0}.log", DateTimeOffset.Now.ToString(@"yyyy_MM_dd_HH_mm_ss"))));
            LogManager.Logger = log;

            var args = Environment.GetCommandLineArgs();
            char presetDriveLetter = '\0';
            var action = InstallerLaunchingAction.FirstTimeInstall;
            if (args.Length > 1)
            {
                var parameters = ExternalLauncherCore.GetParameters(args, log);
                if (parameters == null)
                    return;
                action = parameters.AppUpdate ? InstallerLaunchingAction.AppUpdate :
                         parameters.DriveReset ? InstallerLaunchingAction.DriveReset :
                         InstallerLaunchingAction.Launch;
                var result = ExternalLauncherCore.Run(parameters.DriveLetter, action, log);
                log.Log("ExternalLauncherCore.Run: {0}", result);
                if (result != ExternalLauncherCore.Result.Proceeded)
                    return;
                presetDriveLetter = parameters.DriveLetter;
            }
            var form = new FormInstaller { PresetDriveLetter = presetDriveLetter, LaunchingAction = action };
            form.Init(log);
            Application.Run(form);
        }
    }
}
