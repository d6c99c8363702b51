/*
 * Hands callers either the live tracker or a shared do-nothing one. Instance returns the live
 * tracker only while Enabled is true and StartTracking has run without a later StopTracking.
 * Enabled starts false, so nothing is tracked until it is set.
 */
using USB2Cloud.UsageAnalytics.Implementation;
using USB2Cloud.UsageAnalytics.Interfaces;
using USB2Cloud.Utils;

namespace USB2Cloud.UsageAnalytics
{
    public static class UsageAnalytics
    {
        private static IUsageAnalytics _usageAnalytics = null;
        private static readonly IUsageAnalytics _usageAnalyticsEmptyImplementation = new UsageAnalyticsEmptyImplementation();

        public static bool Enabled { get; set; }

        public static ILog Logger { get; set; }

        /// <summary>
        /// Get <see cref="IUsageAnalytics"/> usage analytics instance. Return it only if 
        /// <see cref="Enabled"/> = true and tracking 
        /// was started with <see cref="StartTracking"/>. Return 
        /// empty implementation instance otherwise.
        /// </summary>
        public static IUsageAnalytics Instance
        {
            get
            {
                if (Enabled && null != _usageAnalytics)
                {
                    return _usageAnalytics;
                }
                return _usageAnalyticsEmptyImplementation;
            }
        }

        public static void StartTracking(string driveManufacturer)
        {
            // Logger must be set before this call, because the tracker keeps the value passed
            // here. The reference is stored before starting, so Instance returns this tracker even
            // when its own start step only logged a failure.
            _usageAnalytics = new TrackerbirdUsageAnalytics(Logger);
            _usageAnalytics.StartTracking(driveManufacturer);
        }
        public static void StopTracking()
        {
            if (null != _usageAnalytics)
            {
                _usageAnalytics.StopTracking();
                _usageAnalytics = null;
            }
        }

        /// <summary>
        /// Check if the usage analytics tracking started.
        /// </summary>
        public static bool IsStarted()
        {
            return null != _usageAnalytics;
        }
    }
}
