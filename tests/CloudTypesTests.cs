/*
 * Checks how cloud space figures are formatted and which providers allow stopping a backup, with
 * the thread culture set to invariant in the constructor so decimals print with a period.
 */
using System.Globalization;
using System.Threading;
using USB2Cloud.BLTypes;
using Xunit;

namespace USB2Cloud.Tests
{
    public class CloudTypesTests
    {
        public CloudTypesTests()
        {
            Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
        }

        /// <summary>
        /// The expected text implies the first argument is subtracted from the second: 2147483648 −
        /// 536870912 = 1610612736 bytes, which is 1.5 GB at 1024³ bytes per GB.
        /// </summary>
        [Fact]
        public void CloudSpaceInfo_TellsFreeOfTotal()
        {
            // Formatted through object, as a list box or a log line takes it.
            Assert.Equal("1.5 GB free of 2 GB", string.Format("{0}", new CloudSpaceInfo(536870912, 2147483648)));
        }

        /// <summary>
        /// A value moves up a unit only when it is strictly above 1024 of the current one, and it
        /// is shown whole: 1025 bytes gives 1 KB, while exactly 1024⁴ bytes stays 1024 GB.
        /// </summary>
        [Theory]
        [InlineData(1024L, "1024")]
        [InlineData(1025L, "1 KB")]
        [InlineData(1048576L, "1024 KB")]
        [InlineData(1048577L, "1 MB")]
        [InlineData(1099511627776L, "1024 GB")]
        [InlineData(1099511627777L, "1 TB")]
        public void ToSpaceDisplayString_StepsUpOnlyAboveEachUnit(long bytes, string expected)
        {
            Assert.Equal(expected, bytes.ToSpaceDisplayString());
        }

        [Theory]
        [InlineData(CloudType.GoogleDrive, false)]
        [InlineData(CloudType.Amazon, true)]
        public void IsSafeToStopBackupInProgress_OnlyNotForGoogleDrive(CloudType cloudType, bool expected)
        {
            Assert.Equal(expected, cloudType.IsSafeToStopBackupInProgress());
        }
    }
}
