/*
 * Reports, at most once per storage provider, that the provider is in use by sending an empty
 * upload to an address built for that provider. A text file in the BIN folder under the drive root
 * lists, one enum name per line, the providers already reported. ReportCloudUsageCore reads that
 * list before sending and appends to it only after the upload succeeds. The synchronous and
 * task-based entry points both run that same core, and ReportingEnabled switches all of it off.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using USB2Cloud.BLTypes;
using USB2Cloud.Utils;
using USB2Cloud.Utils.Logging;

namespace USB2Cloud.UsageAnalytics
{
    public class CloudUsageAnalytics
    {
        /// <summary>
        /// Shared instance created when the type is first used; the constructor is public, so other
        /// instances with their own ReportingEnabled flag can also exist.
        /// </summary>
        public static CloudUsageAnalytics Instance = new CloudUsageAnalytics();

        private const string CloudUsagePostUrlTemplate = "http://stats.example/STAT/USBtoCloud/{CloudType}.txt";
        private const string AlreadyReportedCloudUsagesFileName = "AlreadyReportedCloudUsages.dat";

        public bool ReportingEnabled { get; set; }
        protected ILog Logger { get { return LogManager.Logger;}}

        protected string AlreadyReportedCloudUsagesFilePath
        {
            get
            {
                string driveRootPath = IOUtils.GetDriveRootPath();
                // Recomputed on every read. If the root already ends in a separator, e.g. "E:\",
                // the concatenation gives "E:\\BIN\..." and the Replace collapses it to
                // "E:\BIN\AlreadyReportedCloudUsages.dat".
                return (driveRootPath + @"\BIN" + @"\" + AlreadyReportedCloudUsagesFileName).Replace(@"\\", @"\");
            }
        }

        /// <summary>
        /// Empty request body: sending the request to the provider's address is the whole report.
        /// </summary>
        private readonly byte[] _zeroLengthData = Enumerable.Empty<byte>().ToArray();

        public CloudUsageAnalytics()
        {
            ReportingEnabled = true;
        }

        public Task<bool> ReportCloudUsageAsync(CloudType cloudType)
        {
            // Runs the same core as a task; the core catches its own exceptions, so the task
            // yields false rather than faulting.
            return Task.Factory.StartNew(() => ReportCloudUsageCore(cloudType));
        }

        public bool ReportCloudUsage(CloudType cloudType)
        {
            return ReportCloudUsageCore(cloudType);
        }

        /// <summary>
        /// Returns true only when the report was both sent and recorded. It returns false when
        /// reporting is off or the provider is already listed. Anything that throws also gives
        /// false after being logged, such as a list line that is not a CloudType name, a failed
        /// upload or a write error.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)] // one check-upload-append at a time
        protected bool ReportCloudUsageCore(CloudType cloudType)
        {
            if (!ReportingEnabled)
            {
                return false;
            }

            try
            {
                var alreadyReportedCloudTypes = GetAlreadyReportedCloudTypes();
                if (alreadyReportedCloudTypes.Contains(cloudType))
                {
                    return false;
                }

                string endpointUrl = GetPostUrlByCloud(cloudType);
                using (var webClient = new WebClient())
                {
                    webClient.UploadData(endpointUrl, _zeroLengthData);
                }

                // Recorded only after the upload returns, so a failed upload leaves the provider
                // unlisted and the next call tries again.
                AppendAlreadyReportedCloudType(cloudType);
                return true;
            }
            catch (Exception ex)
            {
                Logger.Log("CloudUsageAnalytics.ReportCloudUsageCore exception: {0}", ex);
            }
            return false;
        }

        private ISet<CloudType> GetAlreadyReportedCloudTypes()
        {
            var result = new HashSet<CloudType>();

            if (!File.Exists(AlreadyReportedCloudUsagesFilePath))
            {
                return result;
            }

            var alreadyReportedCloudTypeStrings = File.ReadAllLines(AlreadyReportedCloudUsagesFilePath);
            foreach (var cloudTypeStr in alreadyReportedCloudTypeStrings)
            {
                if (string.IsNullOrWhiteSpace(cloudTypeStr))
                {
                    continue;
                }

                var cloudType = (CloudType) Enum.Parse(typeof (CloudType), cloudTypeStr);
                result.Add(cloudType);
            }

            return result;
        }

        private void AppendAlreadyReportedCloudType(CloudType cloudType)
        {
            if (!File.Exists(AlreadyReportedCloudUsagesFilePath))
            {
                IOUtils.CreateEmptyFile(AlreadyReportedCloudUsagesFilePath);
            }

            File.AppendAllLines(AlreadyReportedCloudUsagesFilePath, Enumerable.Repeat(cloudType.ToString(), 1));
        }

        private string GetPostUrlByCloud(CloudType cloudType)
        {
            var cloudTitle = GetCloudTypeTitleForUrl(cloudType);
            // The program's .config may point the reports elsewhere; the constant is the default.
            var urlTemplate = ConfigurationManager.AppSettings["CloudUsagePostUrlTemplate"] ?? CloudUsagePostUrlTemplate;
            var result = urlTemplate.Replace("{CloudType}", cloudTitle);
            return result;
        }

        private string GetCloudTypeTitleForUrl(CloudType cloudType)
        {
            // Amazon is substituted into the template as "AmazonS3"; every other provider uses its
            // enum name unchanged.
            if (cloudType == CloudType.Amazon)
            {
                return "AmazonS3";
            }

            return cloudType.ToString();
        }
    }
}
