/*
 * Runs the web helpers against a LocalServer on this machine: a multipart POST whose captured
 * request body is compared as text, the connectivity check with a listener and again after it is
 * gone, a ranged gzip download, and a client timeout. Tests either serve fixed content through
 * server.Files or take over each request with a Handle delegate that writes the response itself.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using USB2Cloud.Utils.Logging;
using USB2Cloud.Utils.Web;
using Xunit;

namespace USB2Cloud.Tests
{
    public class WebTests
    {
        [Fact]
        public void MultipartFormDataPost_SendsFieldAndFilesAsMultipartBody()
        {
            using (var server = new LocalServer())
            {
                var parameters = new Dictionary<string, object>
                {
                    { "field", "value" },
                    { "stream", new FileParameter { FileName = "a.txt", ContentType = "text/plain", FileStream = new MemoryStream(Encoding.UTF8.GetBytes("from stream")) } },
                    { "bytes", new FileParameter { FileName = "b.bin", FileBinaryContent = Encoding.UTF8.GetBytes("from bytes") } },
                };

                // The response is disposed at once and only its status is checked; the body check
                // uses the request the server captured.
                using (var response = FormUpload.MultipartFormDataPost(LocalServer.Url + "upload", "test-agent", parameters))
                    Assert.Equal(HttpStatusCode.OK, response.StatusCode);

                var request = server.Requests.Single();
                // Adding 9, the length of "boundary=", leaves just the boundary string, which the
                // expected body is then built from.
                string boundary = request.ContentType.Substring(request.ContentType.IndexOf("boundary=") + 9);
                Assert.StartsWith("multipart/form-data; boundary=----------", request.ContentType);
                // The byte-array file sets no ContentType, so application/octet-stream is expected
                // in its place, and the closing boundary ends with an extra "--".
                Assert.Equal(
                    "--" + boundary + "\r\nContent-Disposition: form-data; name=\"field\"\r\n\r\nvalue\r\n" +
                    "--" + boundary + "\r\nContent-Disposition: form-data; name=\"stream\"; filename=\"a.txt\";\r\nContent-Type: text/plain\r\n\r\nfrom stream\r\n" +
                    "--" + boundary + "\r\nContent-Disposition: form-data; name=\"bytes\"; filename=\"b.bin\";\r\nContent-Type: application/octet-stream\r\n\r\nfrom bytes\r\n" +
                    "--" + boundary + "--\r\n",
                    Encoding.UTF8.GetString(request.Body));
            }
        }

        [Fact]
        public void InternetConnection_TrueWhenTheAddressAnswers_FalseAndLoggedWhenNothingListens()
        {
            var logger = new ListLogger();
            // The logger is swapped in to capture failure lines and is restored in finally, so
            // later tests do not keep writing to it.
            LogManager.Logger = logger;
            try
            {
                using (var server = new LocalServer())
                {
                    server.Files["/online"] = new byte[0];
                    // With /online served as an empty body, the check succeeds and logs nothing.
                    Assert.True(InternetConnection.CheckForInternetConnection());
                }
                Assert.Empty(logger.Lines);

                // Once the server is disposed nothing listens, so the same check must return false
                // and log the WebException along with a separate ConnectFailure status line.
                Assert.False(InternetConnection.CheckForInternetConnection());
                Assert.Contains(logger.Lines, l => l.Contains("WebException"));
                Assert.Contains("Status = ConnectFailure", logger.Lines);
            }
            finally
            {
                LogManager.Logger = new Utils.NoLoggingLogger();
            }
        }

        [Fact]
        public void GZipWebClient_AsksForTheRangeAndDecompresses()
        {
            using (var server = new LocalServer())
            {
                server.Handle = context =>
                {
                    // "bytes=2-5" of the alphabet, sent gzip-compressed
                    var range = context.Request.Headers["Range"].Substring(6).Split('-').Select(int.Parse).ToArray();
                    // Substring(6) drops "bytes=", so "2-5" parses to [2, 5], and the length 5 - 2
                    // + 1 = 4 picks "cdef".
                    var part = Encoding.ASCII.GetBytes("abcdefghij".Substring(range[0], range[1] - range[0] + 1));
                    context.Response.StatusCode = 206;
                    context.Response.AddHeader("Content-Encoding", "gzip");
                    // Disposing the gzip stream before Close writes out the compressed data in
                    // full; the client must undo the gzip Content-Encoding to see the plain text.
                    using (var gzip = new GZipStream(context.Response.OutputStream, CompressionMode.Compress))
                        gzip.Write(part, 0, part.Length);
                    context.Response.Close();
                    return true;
                };

                // RangeFrom 2 and RangeTo 5 are expected to become the "bytes=2-5" header that the
                // handler parses.
                using (var client = new GZipWebClient { RangeSpecified = true, RangeFrom = 2, RangeTo = 5 })
                    Assert.Equal("cdef", client.DownloadString(LocalServer.Url + "file"));
            }
        }

        [Fact]
        public void TimeoutWebClient_GivesUpAfterItsTimeout()
        {
            using (var server = new LocalServer())
            {
                server.Handle = context =>
                {
                    // The handler holds the request for 3000 ms, ten times the client's 300 ms
                    // timeout.
                    Thread.Sleep(3000);
                    return false;
                };

                using (var client = new TimeoutWebClient { Timeout = 300 })
                {
                    // The failure must be a WebException whose status is Timeout, not some other
                    // connection error.
                    var error = Assert.Throws<WebException>(() => client.DownloadString(LocalServer.Url + "slow"));
                    Assert.Equal(WebExceptionStatus.Timeout, error.Status);
                }
            }
        }
    }
}
