/*
 * Why the installer runs: first install, app update, drive reset, launch.
 */
namespace USB2Cloud.AppUpdateRoutines
{
    public enum InstallerLaunchingAction
    {
        FirstTimeInstall,
        AppUpdate,
        DriveReset,
        Launch
    }
}
