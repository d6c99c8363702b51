/*
 * The contracts between the update manager and whoever calls it: the manager itself, the forms
 * that receive its callbacks through Invoke on their own thread, the tray that shows its
 * notifications, and the way the program is ended after a launch.
 */
using System;
using System.Globalization;
using USB2Cloud.AppUpdate;

namespace USB2Cloud.AppUpdateRoutines
{
    public delegate void UpdateCheckStarted();
    public delegate void UpdateCheckCompleted(bool newerVersionAvailable);
    public delegate void AppUpdateStarted();
    public delegate void AppUpdateStatusMessageUpdate(string statusMessage);
    public delegate void AppUpdateProgress(int progress);
    public delegate void AppUpdateNotCompleted(string message);
    public delegate void AppUpdateCompleted();

    public interface IAppUpdateManager
    {
        void CallUpdateAsync(string driveRootPath, bool skipVersionCheck, AppUpdateManager.InstallationType installationType, AppUpdateManager.RemoveBeforeUpdating removeBeforeUpdating, AppUpdateManager.SilentNetAppUpdateType silentNetAppUpdateType, IAppUpdateCallingForm caller);
        bool StartU2CFromDriveAndExit(string driveRootPath, string[] u2cFromDriveCommandLineArgs);
    }

    public interface IAppUpdateCheckingForm
    {
        object Invoke(Delegate method, params object[] args);
        CultureInfo LanguageCultureInfo { get; }
        void UpdateCheckStarted();
        void UpdateCheckCompleted(bool newerVersionAvailable);
    }

    public interface IAppUpdateCallingForm
    {
        object Invoke(Delegate method, params object[] args);
        CultureInfo LanguageCultureInfo { get; }
        void AppUpdateStarted();
        void AppUpdateStatusMessage(string statusMessage);
        void AppUpdateProgress(int progress);
        void AppUpdateNotCompleted(string message);
        void AppUpdateCompleted();
    }

    public interface IAppTrayNotifier
    {
        void ShowGeneralNotification(string message, bool isError);
        void ShowGeneralNotificationLongerTimeout(string message, bool isError);
    }

    public interface IAppExitFunctionality
    {
        void AppExit();
    }
}
