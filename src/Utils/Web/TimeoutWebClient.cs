/*
 * Two WebClient subclasses adjust each request the base class creates, through the GetWebRequest
 * override that WebClient calls for every operation.
 */
using System;
using System.Net;

namespace USB2Cloud.Utils.Web
{
    /// <summary>
    /// Responses are decompressed from gzip or deflate transparently. AddRange sends an inclusive
    /// byte range, so 0 and 1023 asks for the first 1,024 bytes.
    /// </summary>
    public class GZipWebClient : WebClient
    {
        public bool RangeSpecified { get; set; }
        public long RangeFrom { get; set; }
        public long RangeTo { get; set; }

        protected override WebRequest GetWebRequest(Uri address)
        {
            var request = (HttpWebRequest)base.GetWebRequest(address);
            if (RangeSpecified)
            {
                request.AddRange(RangeFrom, RangeTo);
            }
            request.AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate;

            return request;
        }
    }

    public class TimeoutWebClient : WebClient
    {
        public int Timeout { get; set; }

        protected override WebRequest GetWebRequest(Uri address)
        {
            var request = base.GetWebRequest(address);
            // A Timeout of zero or less keeps the defaults. A positive millisecond value limits
            // both the request and, for HTTP, each read or write.
            if (Timeout > 0)
            {
                request.Timeout = Timeout;
                var httpRequest = request as HttpWebRequest;
                if (httpRequest != null) httpRequest.ReadWriteTimeout = Timeout;
            }
            return request;
        }
    }
}
