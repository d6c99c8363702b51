/*
 * Tests the launcher core: turning Parameters into command-line arguments and back, rejecting
 * arguments without a usable drive root, and the result Run gives for each state of a drive
 * folder. Drive letters map to folders set up by DriveFolder. The StandIn executable, placed under
 * the app's file name, writes a '|'-separated log showing whether and how it was started. Each
 * argument array given to GetParameters starts with an executable name ahead of the switches.
 */
using System.IO;
using System.Linq;
using USB2Cloud.AppUpdate;
using USB2Cloud.AppUpdateRoutines;
using USB2Cloud.ExternalLauncher;
using USB2Cloud.Utils;
using Xunit;

namespace USB2Cloud.Tests
{
    public class ExternalLauncherCoreTests
    {
        static readonly ILog Log = new NoLoggingLogger();

        [Theory]
        [InlineData(false, false)]
        [InlineData(true, false)]
        [InlineData(false, true)]
        public void GetParameters_ReadsWhatToArgsWrites(bool appUpdate, bool driveReset)
        {
            var written = new ExternalLauncherCore.Parameters { DriveLetter = 'E', AppUpdate = appUpdate, DriveReset = driveReset };

            // Round trip: whatever ToArgs writes must read back as the same drive letter and
            // flags, here for no flag, only AppUpdate and only DriveReset.
            var read = ExternalLauncherCore.GetParameters(new[] { "launcher.exe" }.Concat(written.ToArgs()).ToArray(), Log);

            Assert.Equal('E', read.DriveLetter);
            Assert.Equal(appUpdate, read.AppUpdate);
            Assert.Equal(driveReset, read.DriveReset);
        }

        [Theory]
        [InlineData("--drive", "nowhere")]
        [InlineData("--drive", "1:\\")]
        [InlineData("--drive")]
        public void GetParameters_RejectsArgumentsWithoutDriveRoot(params string[] args)
        {
            // A value that is no drive root, a root starting with a digit, and a missing value all
            // make GetParameters return null.
            Assert.Null(ExternalLauncherCore.GetParameters(new[] { "launcher.exe" }.Concat(args).ToArray(), Log));
        }

        [Fact]
        public void Run_Launch_StartsInstalledAppWithSecureDriveSwitch()
        {
            using (var drive = new DriveFolder('L'))
            {
                drive.PutStandInApp(AppUpdateManager.U2C_Launcher_exe_fileName);

                Assert.Equal(ExternalLauncherCore.Result.USBtoCloudStarted, ExternalLauncherCore.Run('L', InstallerLaunchingAction.Launch, Log));

                var line = StandIn.WaitForLog(Path.Combine(drive.RootPath, AppUpdateManager.U2C_Launcher_exe_fileName)).Single().Split('|');
                // TrimEnd('/') matches the log's form of the root where paths use forward slashes;
                // the third field must be the secure-drive switch.
                Assert.Equal(Path.GetFullPath(drive.RootPath).TrimEnd('/'), line[1]);
                Assert.Equal(ExternalLauncherCore.SecureDriveParameter, line[2]);
            }
        }

        [Fact]
        public void Run_Launch_ReportsMissingAndUnstartableApp()
        {
            using (var drive = new DriveFolder('L'))
            {
                Assert.Equal(ExternalLauncherCore.Result.USBtoCloudNotInstalled, ExternalLauncherCore.Run('L', InstallerLaunchingAction.Launch, Log));

                // A file that exists but is no program turns the not-installed result into a start
                // error.
                File.WriteAllText(Path.Combine(drive.RootPath, AppUpdateManager.U2C_Launcher_exe_fileName), "not a program");
                Assert.Equal(ExternalLauncherCore.Result.USBtoCloudStartError, ExternalLauncherCore.Run('L', InstallerLaunchingAction.Launch, Log));
            }
        }

        [Fact]
        public void Run_DeclinedLicence_StartsNothing()
        {
            using (var drive = new DriveFolder('L'))
            {
                drive.PutStandInApp(AppUpdateManager.U2C_Launcher_exe_fileName);
                // An empty marker file is enough; only its presence is expected to matter.
                File.WriteAllText(Path.Combine(drive.RootPath, InstallerHelper.UlaDeclinedMarkerFileName), "");

                Assert.Equal(ExternalLauncherCore.Result.USBtoCloudEULADeclined, ExternalLauncherCore.Run('L', InstallerLaunchingAction.Launch, Log));
                // The missing log file is the test's evidence that nothing ran.
                Assert.False(File.Exists(Path.Combine(drive.RootPath, "USB-to-Cloud.log")));
            }
        }

        [Fact]
        public void Run_Update_ProceedsWithoutStartingApp()
        {
            using (var drive = new DriveFolder('L'))
            {
                drive.PutStandInApp(AppUpdateManager.U2C_Launcher_exe_fileName);

                // The AppUpdate action is expected to return Proceeded and leave the app
                // unstarted.
                Assert.Equal(ExternalLauncherCore.Result.Proceeded, ExternalLauncherCore.Run('L', InstallerLaunchingAction.AppUpdate, Log));
                Assert.False(File.Exists(Path.Combine(drive.RootPath, "USB-to-Cloud.log")));
            }
        }
    }
}
