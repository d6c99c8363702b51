/*
 * Runs the drive-security background updater against a temporary folder used as the drive root,
 * with the StandIn executable copied in as the drive-security program under BIN. The updater's
 * Completed and Canceled events go into a blocking queue from whatever thread raises them, and
 * NextEvent takes them in order. Assertions read the log the program writes beside its executable
 * to see what it was started with, or rely on the log's absence to show that a stopped run wrote
 * nothing.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Threading;
using USB2Cloud.DriveSecurity;
using Xunit;

namespace USB2Cloud.Tests
{
    public class DriveSecurityTests : IDisposable
    {
        /// <summary>
        /// Unique per test and ending in a separator, as a drive root does; Dispose deletes it
        /// along with its contents.
        /// </summary>
        readonly string _drive = Path.Combine(Path.GetTempPath(), "u2c-ds-" + Guid.NewGuid().ToString("N")) + Path.DirectorySeparatorChar;
        readonly string _exe;
        readonly BlockingCollection<string> _events = new BlockingCollection<string>();

        public DriveSecurityTests()
        {
            _exe = Path.Combine(_drive, "BIN", DriveSecurityManager.DriveSecurityExeFileName);
            Directory.CreateDirectory(Path.GetDirectoryName(_exe));
            File.Copy(StandIn.ExePath, _exe);
        }

        public void Dispose()
        {
            Directory.Delete(_drive, true);
        }

        DriveSecurityBackgroundUpdater NewUpdater()
        {
            var updater = new DriveSecurityBackgroundUpdater(_drive);
            updater.Completed += () => _events.Add("Completed");
            updater.Canceled += () => _events.Add("Canceled");
            return updater;
        }

        string NextEvent()
        {
            string e;
            // Waits up to 30000 ms, then returns marker text instead of blocking forever, so a
            // missing event shows up in the failed assertion.
            return _events.TryTake(out e, 30000) ? e : "(nothing within 30 s)";
        }

        [Fact]
        public void RunUpdate_StartsDriveSecurityWithUpdateOnlyAndCompletes()
        {
            NewUpdater().RunUpdateAsync();

            Assert.Equal("Completed", NextEvent());
            var line = File.ReadAllLines(Path.ChangeExtension(_exe, ".log"))[0].Split('|');
            // The log's second field is the drive without its trailing separator, and the third is
            // the switch it was started with.
            Assert.Equal(_drive.TrimEnd(Path.DirectorySeparatorChar), line[1]);
            Assert.Equal("-update_only", line[2]);
        }

        [Fact]
        public void Stop_CancelsTheRunningUpdateAndItCannotRunAgain()
        {
            var updater = NewUpdater();
            // Constructing the updater is expected to register it as the current one.
            Assert.Same(updater, DriveSecurityManager.CurrentDriveSecurityBgUpdater);
            updater.RunUpdateAsync();
            // Gives the program one second to start before it is stopped.
            Thread.Sleep(1000);

            DriveSecurityManager.Stop(_drive);

            // Stopping is expected to raise Completed before Canceled, mark the updater completed
            // and leave it unable to run again.
            Assert.Equal("Completed", NextEvent());
            Assert.Equal("Canceled", NextEvent());
            Assert.True(updater.IsCompleted);
            Assert.False(File.Exists(Path.ChangeExtension(_exe, ".log")));
            Assert.Throws<InvalidOperationException>(() => updater.RunUpdateAsync());
        }

        [Fact]
        public void Dispose_RightAfterStart_StopsTheUpdate()
        {
            var updater = NewUpdater();
            updater.RunUpdateAsync();
            updater.Dispose();

            Assert.Equal("Completed", NextEvent());
            Assert.Equal("Canceled", NextEvent());
            // Waits six seconds, so a program that had kept running would have had time to write
            // its log.
            Thread.Sleep(6000);
            Assert.False(File.Exists(Path.ChangeExtension(_exe, ".log")));
        }
    }
}
