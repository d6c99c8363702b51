/*
 * Downloads text over HTTP with WebClient. GetStringContentFromHttp runs one download at a time
 * through a shared lock and turns any failure into a logged null. GetMyExternalIP takes its
 * address from app settings or the built-in default and returns the trimmed reply.
 */
using System;
using System.Configuration;
using System.Net;
using USB2Cloud.Utils.Logging;

namespace USB2Cloud.Utils.Web
{
    public static class WebImplementation
    {
        public const string MyExternalIPUrl = "http://checkip.example/";

        /// <summary>
        /// Held around every download so that only one runs at a time.
        /// </summary>
        public static readonly object HttpRequestsLockObject = new object();

        /// <summary>
        /// The response text, or null after logging a failure.
        /// </summary>
        public static string GetStringContentFromHttp(string url)
        {
            // The lock object is public, so any other code that locks it also waits for these
            // downloads.
            lock (HttpRequestsLockObject)
            {
                try
                {
                    using (var client = new WebClient())
                    {
                        return client.DownloadString(url);
                    }
                }
                catch (Exception ex)
                {
                    LogManager.Logger.Log("WebImplementation.GetStringContentFromHttp failed for {0}: {1}", url, ex.Message);
                    return null;
                }
            }
        }

        public static string GetMyExternalIP()
        {
            // An appSettings key named MyExternalIPUrl overrides the constant; when the key is
            // absent, the lookup gives null and the default is used.
            string url = ConfigurationManager.AppSettings["MyExternalIPUrl"] ?? MyExternalIPUrl;
            using (var client = new WebClient())
            {
                // Runs outside the lock and without a catch, so a failure throws to the caller;
                // Trim removes any surrounding whitespace or newline in the reply.
                return client.DownloadString(url).Trim();
            }
        }
    }
}
