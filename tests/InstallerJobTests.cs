/*
 * Runs whole installation and preset-update flows end to end against LocalServer, which hands out
 * version info and a zip laid out as a drive root whose app entry is the StandIn executable. The
 * preset-update tests start the real launcher in a child process on an old drive built in a
 * per-test work folder, then compare the drive's files afterwards. The last test drives the
 * installer form through a click. The StandIn log shows whether the app was started and with which
 * switch, and each test's work folder is removed on Dispose.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using Ionic.Zip;
using USB2Cloud.AppUpdate;
using USB2Cloud.ExternalLauncher;
using USB2Cloud.Utils;
using Xunit;

namespace USB2Cloud.Tests
{
    public class InstallerJobTests : IDisposable
    {
        static readonly string BaseDir = AppDomain.CurrentDomain.BaseDirectory;
        /// <summary>
        /// Read once, so tests can compare the installed bytes with what the zip carried.
        /// </summary>
        static readonly byte[] StandInApp = File.ReadAllBytes(StandIn.ExePath);
        readonly string _work = Path.Combine(Path.GetTempPath(), "u2c-test-" + Guid.NewGuid().ToString("N"));

        public InstallerJobTests()
        {
            Directory.CreateDirectory(_work);
        }

        public void Dispose()
        {
            Directory.Delete(_work, true);
        }

        /// <summary>
        /// The update folder: version info naming the zip, and the zip laid out as a drive root.
        /// </summary>
        internal static void ServeInstallation(LocalServer server, bool withZip = true, string version = "9.0.0.0")
        {
            server.Files["/update/U2CVersionInfo.xml"] = Encoding.UTF8.GetBytes(
                "<U2CVersionInfo><CurrentVersion>" + version + "</CurrentVersion><InstallationFileName>light.zip</InstallationFileName>" +
                "<InstallationDotNetInstallExcludedFileName>install.zip</InstallationDotNetInstallExcludedFileName><FullInstallationFileName>full.zip</FullInstallationFileName></U2CVersionInfo>");
            // Without the zip the version info still names install.zip, so downloading it fails
            // with a 404.
            if (!withZip)
                return;
            using (var zip = new ZipFile())
            using (var stream = new MemoryStream())
            {
                zip.AddEntry(AppUpdateManager.U2C_Launcher_exe_fileName, StandInApp);
                // A text entry is enough here, because the tests only compare this file's text.
                zip.AddEntry("BIN/BIN/USB-to-Cloud-Launcher.exe", "new launcher");
                zip.Save(stream);
                server.Files["/update/install.zip"] = stream.ToArray();
            }
        }

        /// <summary>
        /// Drive Q of a child launcher is the folder _work/Q, holding an older installation.
        /// </summary>
        string PrepareOldDrive()
        {
            string drive = Path.Combine(_work, "Q");
            Directory.CreateDirectory(Path.Combine(drive, "BIN", "BIN"));
            Directory.CreateDirectory(Path.Combine(drive, "Documents"));
            File.WriteAllText(Path.Combine(drive, AppUpdateManager.U2C_Launcher_exe_fileName), "old app");
            File.WriteAllText(Path.Combine(drive, "BIN", "BIN", "USB-to-Cloud-Launcher.exe"), "old launcher");
            // A user file outside the app's files, used to check that an update keeps it.
            File.WriteAllText(Path.Combine(drive, "Documents", "keep.txt"), "mine");
            return drive;
        }

        /// <summary>
        /// Runs the launcher as the update flow does, in its own process because it ends with
        /// Environment.Exit, with its .config pointing at LocalServer.
        /// </summary>
        void RunLauncher(ExternalLauncherCore.Parameters parameters)
        {
            // The launcher reads its settings from the .config beside its executable, so this file
            // is rewritten before each run to point it at LocalServer's update/ folder.
            File.WriteAllText(Path.Combine(BaseDir, "USB-to-Cloud-Launcher.exe.config"),
                "<configuration><appSettings><add key=\"AppInstallationFolderUrl\" value=\"" + LocalServer.Url + "update/\" /></appSettings></configuration>");
            // With UseShellExecute off, WorkingDirectory becomes the child's current directory:
            // the work folder, where drive Q is the folder Q.
            var psi = new ProcessStartInfo(Path.Combine(BaseDir, "USB-to-Cloud-Launcher.exe"), string.Join(" ", parameters.ToArgs())) { UseShellExecute = false, WorkingDirectory = _work };
            using (var process = Process.Start(psi))
            {
                // Allows 90000 ms; a launcher still running after that fails the test.
                Assert.True(process.WaitForExit(90000), "the launcher did not end");
            }
        }

        [Fact]
        public void PresetAppUpdate_ReplacesAppFilesKeepsOthersAndStartsAppNotifyingUpdate()
        {
            string drive = PrepareOldDrive();
            using (var server = new LocalServer())
            {
                ServeInstallation(server);
                RunLauncher(new ExternalLauncherCore.Parameters { DriveLetter = 'Q', AppUpdate = true });
            }

            // The app now holds the StandIn bytes and the launcher the new text, while
            // Documents/keep.txt still reads mine.
            Assert.Equal(StandInApp, File.ReadAllBytes(Path.Combine(drive, AppUpdateManager.U2C_Launcher_exe_fileName)));
            Assert.Equal("new launcher", File.ReadAllText(Path.Combine(drive, "BIN", "BIN", "USB-to-Cloud-Launcher.exe")));
            Assert.Equal("mine", File.ReadAllText(Path.Combine(drive, "Documents", "keep.txt")));
            var started = StandIn.WaitForLog(Path.Combine(drive, AppUpdateManager.U2C_Launcher_exe_fileName)).Single().Split('|');
            // The updated app is expected to be started from the drive with the /AppUpdated
            // switch.
            Assert.Equal(drive, started[1]);
            Assert.Equal("/AppUpdated", started[2]);
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void PresetAppUpdate_WithoutServerOrZip_EndsLeavingDriveAsItWas(bool serverUp)
        {
            string drive = PrepareOldDrive();
            using (var server = serverUp ? new LocalServer() : null)
            {
                if (server != null)
                    ServeInstallation(server, withZip: false);
                RunLauncher(new ExternalLauncherCore.Parameters { DriveLetter = 'Q', AppUpdate = true });
            }

            // Both old files keep their text and no log appears, so a failed download is expected
            // to change nothing and start nothing.
            Assert.Equal("old app", File.ReadAllText(Path.Combine(drive, AppUpdateManager.U2C_Launcher_exe_fileName)));
            Assert.Equal("old launcher", File.ReadAllText(Path.Combine(drive, "BIN", "BIN", "USB-to-Cloud-Launcher.exe")));
            Assert.False(File.Exists(Path.Combine(drive, "USB-to-Cloud.log")));
        }

        [Fact]
        public void PickedDrive_IsInstalledAndOkTurnsIntoRun()
        {
            // The work folder itself, with a trailing separator, is offered as the only drive;
            // BIN/Old is content the installation is expected to remove.
            string drive = _work + Path.DirectorySeparatorChar;
            Directory.CreateDirectory(Path.Combine(drive, "BIN", "Old"));
            var form = FormInstallerTests.FormWithDrives(new Dictionary<string, string> { { drive, "TEST (T:)" } });
            form.Init(new NoLoggingLogger());
            var drives = FormRunner.Find<ComboBox>(form, "cbDrives");
            var ok = FormRunner.Find<Button>(form, "btnOk");
            var status = FormRunner.Find<Label>(form, "lblInstallationComplete");
            bool clicked = false;

            using (var server = new LocalServer())
            {
                ServeInstallation(server);
                // The condition clicks Install once, as soon as it is enabled, then keeps waiting
                // until the completion label is visible.
                FormRunner.Run(form, () =>
                {
                    if (!clicked && ok.Enabled)
                    {
                        ok.PerformClick();
                        clicked = true;
                    }
                    return clicked && status.Visible;
                }, () =>
                {
                    Assert.Equal("Install Complete", status.Text);
                    Assert.Equal("Run USB-to-Cloud", ok.Text);
                });
            }

            // The app at the root is the StandIn executable from the zip, the launcher has arrived
            // in BIN/BIN and the old folder is gone.
            Assert.Equal(StandInApp, File.ReadAllBytes(Path.Combine(drive, AppUpdateManager.U2C_Launcher_exe_fileName)));
            Assert.True(File.Exists(Path.Combine(drive, "BIN", "BIN", "USB-to-Cloud-Launcher.exe")));
            Assert.False(Directory.Exists(Path.Combine(drive, "BIN", "Old")));
        }
    }
}
