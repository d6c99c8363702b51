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
                var webException = ex as WebException;
                if (webException != null)
                {
                    LogManager.Logger.Log(string.Format("Status = {0}", webException.Status));
                    if (webException.Response != null)
                    {
                        LogManager.Logger.Log(string.Format("Response.ContentLength = {0}", webException.Response.ContentLength));
                        LogManager.Logger.Log(string.Format("Response.ContentType = {0}", webException.Response.ContentType));
                        LogManager.Logger.Log(string.Format("Response.IsFromCache = {0}", webException.Response.IsFromCache));
                        LogManager.Logger.Log(string.Format("Response.IsMutuallyAuthenticated = {0}", webException.Response.IsMutuallyAuthenticated));
                        LogManager.Logger.Log(string.Format("Response.ResponseUri = {0}", webException.Response.ResponseUri));
                        // HTTP-specific fields such as StatusCode and Server are logged only when
                        // the response is an HttpWebResponse.
                        var httpResponse = webException.Response as HttpWebResponse;
                        if (httpResponse != null)
                        {
                            LogManager.Logger.Log(string.Format("Response.StatusCode = {0}", httpResponse.StatusCode));
                            LogManager.Logger.Log(string.Format("Response.StatusDescription = {0}", httpResponse.StatusDescription));
                            LogManager.Logger.Log(string.Format("Response.LastModified = {0}", httpResponse.LastModified));
                            LogManager.Logger.Log(string.Format("Response.Method = {0}", httpResponse.Method));
                            LogManager.Logger.Log(string.Format("Response.ProtocolVersion = {0}", httpResponse.ProtocolVersion));
                            LogManager.Logger.Log(string.Format("Response.Server = {0}", httpResponse.Server));
                        }
                        webException.Response.Close(); // frees the connection the answer came on
                    }
                }
                return false;
            }
        }
    }
}
