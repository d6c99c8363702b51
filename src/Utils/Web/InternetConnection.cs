/*
 * Opens a read stream to a public web address (the InternetConnectionCheckUrl setting, else a fixed
 * one) to decide whether the internet can be reached;
 * any exception gives false. Before returning false, it logs the exception. For a WebException it
 * also logs the status and any response details the server sent, so the failure can be diagnosed
 * afterwards.
 */
using System;
using System.Configuration;
using USB2Cloud.Utils.Logging;

namespace USB2Cloud.Utils.Web
{
    using System.Net;

    public class InternetConnection
    {
        public static bool CheckForInternetConnection()
        {
            try
            {
                // Only opening the stream matters; nothing is read from it, and both the stream
                // and the client are disposed before true is returned.
                using (var client = new WebClient())
                using (client.OpenRead(ConfigurationManager.AppSettings["InternetConnectionCheckUrl"] ?? "http://www.google.com"))
                {
                    return true;
                }
            }
            catch (Exception ex)
            {
                LogManager.Logger.Log("InternetConnection.CheckForInternetConnection exception");
                LogManager.Logger.Log(ex);
                // Status distinguishes failures with no server reply, such as name resolution or
                // connect errors, from protocol errors. Response is set only when the server did
                // answer, for example with an HTTP error status.
                if (ex is WebException)
                {
                    LogManager.Logger.Log(string.Format("Status = {0}", (ex as WebException).Status));
                    if ((ex as WebException).Response != null)
                    {
                        LogManager.Logger.Log(string.Format("Response.ContentLength = {0}", (ex as WebException).Response.ContentLength));
                        LogManager.Logger.Log(string.Format("Response.ContentType = {0}", (ex as WebException).Response.ContentType));
                        LogManager.Logger.Log(string.Format("Response.IsFromCache = {0}", (ex as WebException).Response.IsFromCache));
                        LogManager.Logger.Log(string.Format("Response.IsMutuallyAuthenticated = {0}", (ex as WebException).Response.IsMutuallyAuthenticated));
                        LogManager.Logger.Log(string.Format("Response.ResponseUri = {0}", (ex as WebException).Response.ResponseUri));
                        // HTTP-specific fields such as StatusCode and Server are logged only when
                        // the response is an HttpWebResponse.
                        if ((ex as WebException).Response is HttpWebResponse)
                        {
                            LogManager.Logger.Log(string.Format("Response.StatusCode = {0}", ((ex as WebException).Response as HttpWebResponse).StatusCode));
                            LogManager.Logger.Log(string.Format("Response.StatusDescription = {0}", ((ex as WebException).Response as HttpWebResponse).StatusDescription));
                            LogManager.Logger.Log(string.Format("Response.LastModified = {0}", ((ex as WebException).Response as HttpWebResponse).LastModified));
                            LogManager.Logger.Log(string.Format("Response.Method = {0}", ((ex as WebException).Response as HttpWebResponse).Method));
                            LogManager.Logger.Log(string.Format("Response.ProtocolVersion = {0}", ((ex as WebException).Response as HttpWebResponse).ProtocolVersion));
                            LogManager.Logger.Log(string.Format("Response.Server = {0}", ((ex as WebException).Response as HttpWebResponse).Server));
                        }
                        (ex as WebException).Response.Close(); // frees the connection the answer came on
                    }
                }
                return false;
            }
        }
    }
}
