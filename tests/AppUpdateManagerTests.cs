/*
 * Drives the update manager against a LocalServer that serves version info and installation files,
 * with one RecordingCaller taking both the form's and the tray's calls so every notification lands
 * in one ordered list. Each test asserts that sequence, usually a started message followed by a
 * completed or not-completed message carrying a resource text. The update-check tests vary only
 * the served version, or serve nothing so the check cannot reach a server. The launcher tests put
 * a stubs folder on PATH and build a drive folder holding the StandIn executable before asking the
 * manager to update the external launcher.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using USB2Cloud.AppUpdate;
using USB2Cloud.AppUpdateRoutines.Properties;
using USB2Cloud.ExternalLauncher;
using USB2Cloud.Utils;
using Xunit;

namespace USB2Cloud.Tests
{
    public class AppUpdateManagerTests
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so every test starts with an empty recorder.
        /// </summary>
        readonly RecordingCaller _caller = new RecordingCaller();

        AppUpdateManager NewManager()
        {
            // The same recorder fills both caller slots, and the calls below pass it again, so
            // form callbacks and tray notifications end up in one list.
            return new AppUpdateManager("app.exe", AppUpdateManager.ActionAfterDriveUpdated_.NoAction, _caller, new NoLoggingLogger(), _caller);
        }

        static LocalServer ServeVersion(string version)
        {
            var server = new LocalServer();
            server.Files["/update/U2CVersionInfo.xml"] = Encoding.UTF8.GetBytes("<U2CVersionInfo><CurrentVersion>" + version + "</CurrentVersion></U2CVersionInfo>");
            return server;
        }

        [Theory]
        [InlineData("9.0.0.0", true)]
        [InlineData("0.0.1.0", false)]
        [InlineData(null, false)]
        public void UpdateCheck_TellsTheFormWhetherANewerVersionIsServed(string servedVersion, bool expected)
        {
            // A null resource in using is allowed and simply not disposed; with no server the
            // version info cannot be fetched, and the test expects False, the same as for an older
            // version.
            using (servedVersion != null ? ServeVersion(servedVersion) : null)
            {
                NewManager().CallCheckUpdateAndNotifyResultAsync("X:\\", _caller);

                Assert.Equal("UpdateCheckStarted", _caller.Next());
                Assert.Equal("UpdateCheckCompleted " + expected, _caller.Next());
            }
        }

        [Fact]
        public void UpdateCheck_IfAvailable_TellsTheFormToo()
        {
            using (ServeVersion("9.0.0.0"))
            {
                NewManager().CallCheckUpdateAndNotifyIfAvailableAsync("X:\\", _caller);

                Assert.Equal("UpdateCheckStarted", _caller.Next());
                Assert.Equal("UpdateCheckCompleted True", _caller.Next());
            }
        }

        [Theory]
        [InlineData("9.0.0.0", true, true)]
        [InlineData("0.0.1.0", true, false)]
        [InlineData("9.0.0.0", false, true)]
        [InlineData("0.0.1.0", false, false)]
        [InlineData(null, true, false)]
        public void UpdateCheck_WithoutForm_NotifiesTheTray(string servedVersion, bool notifyResult, bool newer)
        {
            using (servedVersion != null ? ServeVersion(servedVersion) : null)
            {
                var manager = NewManager();
                if (notifyResult)
                    manager.CheckIfAppNewerVersionAvailableAndNotifyResult();
                else
                    manager.CheckIfAppNewerVersionAvailableAndNotifyIfAvailable();
            }

            // Traced case by case: a newer version always gives the update-available text;
            // otherwise the if-available call gives nothing; otherwise a missing server gives
            // could-not-check and a reachable one gives your-version-is-current. For example
            // (null, true, false) expects the could-not-check text. The comparison runs after the
            // server is gone, so the test relies on these calls having notified before they
            // return.
            var expected = newer ? new[] { "Notification " + Resource.UpdateIsAvailableDisplayText } :
                           !notifyResult ? new string[0] :
                           servedVersion == null ? new[] { "Notification " + Resource.CouldNotCheckForUpdatesDisplayText } :
                           new[] { "Notification " + Resource.YourVersionIsCurrentDisplayText };
            Assert.Equal(expected, _caller.Calls.ToArray());
        }

        void CallUpdate(AppUpdateManager manager, DriveFolder drive)
        {
            // Every update attempt is expected to report AppUpdateStarted before its outcome,
            // which the caller then reads with Next.
            manager.CallUpdateAsync(drive.RootPath, false, AppUpdateManager.InstallationType.FullWoDotNet, AppUpdateManager.RemoveBeforeUpdating.OnlyNetAppFiles,
                                    AppUpdateManager.SilentNetAppUpdateType.DefaultNotification, _caller);
            Assert.Equal("AppUpdateStarted", _caller.Next());
        }

        [Fact]
        public void Update_WithoutNewerVersion_SaysCurrentEachTimeAndInstallsNothing()
        {
            using (var drive = new DriveFolder('X'))
            using (var server = new LocalServer())
            {
                InstallerJobTests.ServeInstallation(server, version: "0.0.1.0");
                var manager = NewManager();
                // Two rounds on one manager check that the first refusal leaves nothing behind
                // that changes the second answer.
                for (int i = 0; i < 2; i++)
                {
                    CallUpdate(manager, drive);
                    Assert.Equal("AppUpdateNotCompleted " + Resource.YourVersionIsCurrentDisplayText, _caller.Next());
                }
                // The file the installation zip would place at the drive root is absent, so
                // nothing was installed.
                Assert.False(File.Exists(Path.Combine(drive.RootPath, AppUpdateManager.U2C_Launcher_exe_fileName)));
            }
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void Update_WhenVersionInfoOrInstallationCannotBeDownloaded_SaysSo(bool serverUp)
        {
            using (var drive = new DriveFolder('X'))
            using (var server = serverUp ? new LocalServer() : null)
            {
                if (server != null)
                    InstallerJobTests.ServeInstallation(server, withZip: false);
                CallUpdate(NewManager(), drive);
                Assert.Equal("AppUpdateNotCompleted " + Resource.CouldNotDownloadInstallationDisplayText, _caller.Next());
            }
        }

        static void PutStubsOnPath()
        {
            // Four levels up from the test output folder; the Contains check stops PATH growing
            // when several tests run this in one process, and processes started later inherit the
            // change.
            string stubsBin = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", "..", "..", "stubs", "bin"));
            string path = Environment.GetEnvironmentVariable("PATH");
            if (!path.Split(Path.PathSeparator).Contains(stubsBin))
                Environment.SetEnvironmentVariable("PATH", stubsBin + Path.PathSeparator + path);
        }

        [Fact]
        public void UpdateExternalLauncher_StartsTheDrivesLauncherAloneFromTempAndExits()
        {
            PutStubsOnPath();
            string tempLauncher = Path.Combine(Path.GetTempPath(), "USB-to-Cloud-Launcher.exe");
            // Deleted first so the later File.Exists proves this run made the copy.
            File.Delete(tempLauncher);
            using (var drive = new DriveFolder('X'))
            {
                string app = drive.PutStandInApp(AppUpdateManager.U2C_Launcher_exe_fileName);
                // Puts the built launcher in BIN/BIN, the same place the installation zip lays it
                // out.
                Directory.CreateDirectory(Path.Combine(drive.RootPath, "BIN", "BIN"));
                File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "USB-to-Cloud-Launcher.exe"), Path.Combine(drive.RootPath, "BIN", "BIN", "USB-to-Cloud-Launcher.exe"));

                NewManager().CallUpdateExternalLauncher(new ExternalLauncherCore.Parameters { DriveLetter = 'X' }, _caller);

                // The manager is expected to ask the form to exit rather than report an outcome.
                Assert.Equal("AppExit", _caller.Next());
                Assert.True(File.Exists(tempLauncher));
                // The copy alone in the temp folder read "--drive X//" and started the drive's app.
                Assert.Equal(ExternalLauncherCore.SecureDriveParameter, StandIn.WaitForLog(app).Single().Split('|')[2]);
            }
        }

        [Fact]
        public void UpdateExternalLauncher_WithoutLauncherOnDrive_CouldNotUpdate()
        {
            PutStubsOnPath();
            using (new DriveFolder('X'))
            {
                // The drive folder is empty, so there is no launcher to copy; the only recorded
                // call should be the could-not-update text, with no AppExit.
                NewManager().CallUpdateExternalLauncher(new ExternalLauncherCore.Parameters { DriveLetter = 'X', AppUpdate = true }, _caller);

                Assert.Equal(new[] { "AppUpdateNotCompleted " + Resource.CouldNotUpdateDisplayText }, _caller.Calls.ToArray());
            }
        }
    }
}
