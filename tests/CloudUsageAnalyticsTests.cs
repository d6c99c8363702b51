/*
 * Exercises the usage reporter, which posts one request per cloud provider to LocalServer and
 * keeps a list file of reported providers so each is posted once. The list file is deleted before
 * and after every test, so each test starts with nothing reported; a subclass exposes the file's
 * path for this. The tests cover a first and a repeat report, reporting switched off, the server
 * being down, and a list holding a blank or unreadable line.
 */
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using USB2Cloud.BLTypes;
using USB2Cloud.UsageAnalytics;
using USB2Cloud.Utils.Logging;
using Xunit;

namespace USB2Cloud.Tests
{
    public class CloudUsageAnalyticsTests : System.IDisposable
    {
        /// <summary>
        /// Shows where the code keeps its list: under Mono the drive root of the program is "/",
        /// so the list is the file named "\BIN\AlreadyReportedCloudUsages.dat" in "/".
        /// </summary>
        class Reporter : CloudUsageAnalytics
        {
            public string ListPath => AlreadyReportedCloudUsagesFilePath;
        }

        readonly Reporter _reporter = new Reporter();

        public CloudUsageAnalyticsTests()
        {
            File.Delete(_reporter.ListPath);
        }

        public void Dispose()
        {
            File.Delete(_reporter.ListPath);
        }

        [Fact]
        public async Task Report_PostsEachProviderOnceAndRecordsIt()
        {
            using (var server = new LocalServer())
            {
                Assert.True(_reporter.ReportCloudUsage(CloudType.Amazon));
                // A second report of the same provider returns false without posting, since Amazon
                // is now in the list.
                Assert.False(_reporter.ReportCloudUsage(CloudType.Amazon));
                Assert.True(await _reporter.ReportCloudUsageAsync(CloudType.GoogleDrive));

                // Exactly two POSTs reach the server; Amazon's path is AmazonS3.txt, while the
                // list stores the enum name Amazon.
                Assert.Equal(new[] { "POST /STAT/USBtoCloud/AmazonS3.txt", "POST /STAT/USBtoCloud/GoogleDrive.txt" }, server.Requests.Select(r => r.Method + " " + r.Path));
            }
            Assert.Equal(new[] { "Amazon", "GoogleDrive" }, File.ReadAllLines(_reporter.ListPath));
        }

        [Fact]
        public void Report_WhenDisabledOrServerDown_ReturnsFalseAndRecordsNothing()
        {
            _reporter.ReportingEnabled = false;
            using (var server = new LocalServer())
            {
                Assert.False(_reporter.ReportCloudUsage(CloudType.Amazon));
                Assert.Empty(server.Requests);
            }

            _reporter.ReportingEnabled = true;
            // No server is running now, so the post fails; the test expects false and no list
            // file, so only a successful post is recorded.
            Assert.False(_reporter.ReportCloudUsage(CloudType.Amazon));
            Assert.False(File.Exists(_reporter.ListPath));
        }

        [Theory]
        [InlineData("\nAmazon\n", false)]
        [InlineData("GoogleDrive\nDropbox\n", true)]
        public void Report_ReadsTheListSkippingBlankLinesAndStopsAtABadLine(string list, bool badLine)
        {
            // In the first case Amazon is already listed after a blank line that must be skipped.
            // In the second Dropbox is the bad line and Amazon is absent, yet no post is expected
            // either, and the bad entry should appear in the log.
            File.WriteAllText(_reporter.ListPath, list);
            var logger = new ListLogger();
            LogManager.Logger = logger;
            using (var server = new LocalServer())
            {
                Assert.False(_reporter.ReportCloudUsage(CloudType.Amazon));
                Assert.Empty(server.Requests);
            }
            // Restores a logger that writes nothing, so later tests do not feed this ListLogger.
            LogManager.Logger = new Utils.NoLoggingLogger();
            Assert.Equal(badLine, logger.Lines.Any(l => l.Contains("Dropbox")));
        }
    }
}
