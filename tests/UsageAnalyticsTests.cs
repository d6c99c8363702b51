/*
 * Exercises the static usage-analytics facade by switching it on, starting tracking and then
 * reading back the lines the tracker appends to a shared events.log under the temp folder. Each
 * test begins from a deleted log and ends by stopping and disabling the facade, so static state
 * does not carry from one test to the next. The assembly-wide setting that turns off parallel test
 * runs keeps these shared statics and the shared file from being used by two tests at once.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using USB2Cloud.BLTypes;
using USB2Cloud.UsageAnalytics.Implementation;
using USB2Cloud.Utils;
using Xunit;
using Analytics = USB2Cloud.UsageAnalytics.UsageAnalytics;

namespace USB2Cloud.Tests
{
    public class UsageAnalyticsTests : IDisposable
    {
        // The tracker's folder under the temp path, as TrackerbirdUsageAnalytics names it.
        static readonly string EventsLog = Path.Combine(Path.GetTempPath(), "28655804-100C-41CB-AA81-CABF17ED32EB" + @"\", "events.log");

        public UsageAnalyticsTests()
        {
            // The invariant culture makes numbers such as the 90.5 s backup time format with a
            // dot, matching the expected lines.
            Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
            // File.Delete does not throw when the log is absent, so a first run also starts from
            // an empty log.
            File.Delete(EventsLog);
            Analytics.Logger = new NoLoggingLogger();
        }

        public void Dispose()
        {
            // Stopping and then disabling after every test returns the static facade to the
            // stopped state the next test starts from.
            Analytics.StopTracking();
            Analytics.Enabled = false;
        }

        /// <summary>
        /// Returns the log's non-empty lines, or an empty array before the tracker has created the
        /// file.
        /// </summary>
        static string[] Events()
        {
            if (!File.Exists(EventsLog))
                return new string[0];
            // Shared for writing, so that the tracker's IP thread can append while a test looks.
            using (var reader = new StreamReader(new FileStream(EventsLog, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
                return reader.ReadToEnd().Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);
        }

        [Fact]
        public void Tracking_RecordsEventsWithTheirCategoriesAndValues()
        {
            Analytics.Enabled = true;
            Analytics.StartTracking("Maker");

            Analytics.Instance.App_UpdateCheck(true);
            Analytics.Instance.Backup_Completed(CloudType.Amazon, TimeSpan.FromSeconds(90.5), 20, 10, 1000, 5, 500, 0, 0);
            Analytics.Instance.App_LicenseInfo(AppUseType.Trial);
            Analytics.Instance.App_LicenseInfo(AppUseType.Trial);
            Analytics.Instance.App_LicenseInfo(AppUseType.Expired);

            // Lines logged before the custom property are skipped. Two Trial license calls give
            // only one SetLicense line, so a repeated license is expected to record nothing. The
            // expected 15 files and 1500 equal 10 + 5 and 1000 + 500 among the Backup_Completed
            // arguments.
            Assert.Equal(new[]
            {
                "SetCustomProperty|2|Maker", "Start", "StartAutoSync",
                "EventTrack|App.UpdateCheck|manual",
                "EventTrack|Backup.Completed|Amazon",
                "EventTrackNum|Backup.Amazon|Time|90.5",
                "EventTrackNum|Backup.Amazon|FilesBackedUp|15",
                "EventTrackNum|Backup.Amazon|DataAmount|1500",
                "SetLicense|Evaluation|False|False",
                "SetLicense|Unknown|True|False",
            }, Events().SkipWhile(e => !e.StartsWith("SetCustomProperty")));
        }

        [Fact]
        public void AppStart_SendsSettingsAndFetchesExternalIPFromTheConfiguredAddress()
        {
            using (var server = new LocalServer())
            {
                // The leading space and trailing newline are expected to be trimmed, since the
                // assertion looks for the bare address.
                server.Files["/ip"] = Encoding.ASCII.GetBytes(" 203.0.113.7\n");
                Analytics.Enabled = true;
                Analytics.StartTracking("Maker");

                Analytics.Instance.App_Start("SN1", CloudType.GoogleDrive, BackupType.Manual, "en", true, false, true, new[] { "/a", "/a/b", "/c" });
                // The address arrives on another thread, so this polls up to 100 times at 100 ms,
                // about 10 s, and then asserts even if it never came.
                for (int i = 0; i < 100 && !Events().Contains("SetCustomProperty|1|203.0.113.7"); i++)
                    Thread.Sleep(100);
            }

            var events = Events();
            Assert.Contains("EventTrack|Configuration.Cloud|GoogleDrive", events);
            Assert.Contains("EventTrack|Configuration.DriveSecurity|yes", events);
            Assert.Contains("EventTrack|Configuration.Encryption|no", events);
            // Three excluded paths are expected to give a count of 2.
            Assert.Contains("EventTrackNum|Configuration.WhatNotToBackup|yes|2", events);
            Assert.Contains("SetProductLanguage|en", events);
            Assert.Contains("EventTrackTxt|Drive|SerialNumber|SN1", events);
            Assert.Contains("SetCustomProperty|1|203.0.113.7", events);
        }

        [Fact]
        public void StoppedOrDisabled_HandsOutTheEmptyImplementationAndRecordsNothing()
        {
            // Disabling after a start, and stopping while enabled, must each hand out the empty
            // implementation, and calls made through it must leave no EventTrack line.
            Analytics.Enabled = true;
            Analytics.StartTracking("Maker");
            Analytics.Enabled = false;
            Assert.IsType<UsageAnalyticsEmptyImplementation>(Analytics.Instance);
            Analytics.Instance.App_UpdateCheck(true);

            Analytics.Enabled = true;
            Analytics.StopTracking();
            Assert.IsType<UsageAnalyticsEmptyImplementation>(Analytics.Instance);
            Analytics.Instance.App_UpdateCheck(false);

            Assert.DoesNotContain(Events(), e => e.StartsWith("EventTrack|"));
            // The Stop line written by StopTracking is expected to be the last line in the log.
            Assert.Equal("Stop", Events().Last());
        }
    }
}
