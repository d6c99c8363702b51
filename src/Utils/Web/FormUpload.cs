/*
 * Builds multipart/form-data request bodies from named values: a value that is a FileParameter
 * becomes a file part, and any other value becomes a text field. MultipartFormDataPost creates a
 * POST with a fresh boundary and streams each part straight into the request stream through
 * SetMultipartPostRequest, then reads the response. PostForm and GetMultipartFormData take a
 * second path: they build the whole body in memory first, then copy it into the request with a
 * known Content-Length. All text is encoded as UTF-8 through the shared encoding field.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Text;
using System.IO;

namespace USB2Cloud.Utils.Web
{
    public static class FormUpload
    {
        private static readonly Encoding encoding = Encoding.UTF8;

        public static HttpWebResponse MultipartFormDataPost(string postUrl, string userAgent, IDictionary<string, object> postParameters, IDictionary<string, string> headers = null)
        {
            // Guid format N gives 32 hex digits, so the boundary is ten dashes plus 32 digits and
            // changes on every call, which makes it unlikely to appear inside uploaded data.
            string formDataBoundary = String.Format("----------{0:N}", Guid.NewGuid());
            string contentType = "multipart/form-data; boundary=" + formDataBoundary;
            HttpWebRequest request = CreateWebRequestToPostFormStreamAvailable(postUrl, contentType, userAgent, headers);
            // Both limits are 3,600,000 ms. Timeout covers getting the stream and the response,
            // and ReadWriteTimeout covers each read or write, so long uploads are not cut off by
            // the shorter defaults.
            request.Timeout = (int)TimeSpan.FromHours(1).TotalMilliseconds;
            request.ReadWriteTimeout = (int)TimeSpan.FromHours(1).TotalMilliseconds;
            long contentLength;
            SetMultipartPostRequest(request, postParameters, formDataBoundary, out contentLength);
            // The body must be complete before GetResponse is called, so the request stream is
            // closed first.
            request.GetRequestStream().Close();
            return request.GetResponse() as HttpWebResponse;
        }

        /// <summary>
        /// The byte array is wrapped in a MemoryStream and copied into the request, with
        /// Content-Length set to the array length; the request is sent only when GetResponse is
        /// called after that.
        /// </summary>
        private static HttpWebResponse PostForm(string postUrl, string userAgent, string contentType, byte[] formData, IEnumerable<KeyValuePair<string, string>> headers)
        {
            var ms = new MemoryStream(formData);
            var request = CreateWebRequestToPostForm(postUrl, contentType, userAgent, headers, ms);
            ms.Close();
            return request.GetResponse() as HttpWebResponse;
        }

        /// <summary>
        /// ContentLength must be set before GetRequestStream, and it is taken from
        /// contentStream.Length, so the stream has to be seekable and positioned at its start.
        /// </summary>
        private static WebRequest CreateWebRequestToPostForm(string postUrl, string contentType, string userAgent, IEnumerable<KeyValuePair<string, string>> headers, Stream contentStream)
        {
            HttpWebRequest request = CreateWebRequestToPostFormStreamAvailable(postUrl, contentType, userAgent, headers);
            request.ContentLength = contentStream.Length;
            using (Stream requestStream = request.GetRequestStream())
            {
                long totalLength;
                CopyStreamTo(contentStream, requestStream, out totalLength);
                requestStream.Close();
            }
            return request;
        }

        /// <summary>
        /// Copies exactly srcStream.Length bytes in 32 KB chunks. The inner loop calls Read until
        /// each chunk is full, because Read may return fewer bytes than requested. For example,
        /// 70,000 bytes are written as 32,768, 32,768 and 4,464.
        /// </summary>
        private static void CopyStreamTo(Stream srcStream, Stream destStream, out long contentLength)
        {
            contentLength = srcStream.Length;
            var bufferLength = 32768;
            long writed = 0;
            var buffer = new byte[bufferLength];
            while (writed < contentLength)
            {
                long remain = contentLength - writed;
                int willRead = bufferLength;
                // Only the last chunk is shorter; the cast to int cannot overflow because remain
                // is below 32,768 here.
                if (remain < bufferLength) willRead = (int)remain;
                int toRead = willRead;
                long offset = 0;
                int actuallyRead;
                while (toRead != 0)
                {
                    actuallyRead = srcStream.Read(buffer, (int)offset, toRead);
                    offset += actuallyRead;
                    toRead -= actuallyRead;
                }
                destStream.Write(buffer, 0, willRead);
                destStream.Flush();
                writed += willRead;
            }
        }

        /// <summary>
        /// A non-HTTP URI makes the as cast yield null, which throws. Each request gets a new,
        /// empty cookie container, so no cookies carry over between calls.
        /// </summary>
        private static HttpWebRequest CreateWebRequestToPostFormStreamAvailable(string postUrl, string contentType, string userAgent, IEnumerable<KeyValuePair<string, string>> headers)
        {
            var request = WebRequest.Create(postUrl) as HttpWebRequest;
            if (request == null)
            {
                throw new NullReferenceException("request is not a http request");
            }
            // Set up the request properties.
            request.Method = "POST";
            request.ContentType = contentType;
            request.UserAgent = userAgent;
            request.CookieContainer = new CookieContainer();
            // Headers.Add throws for restricted headers such as Content-Type or User-Agent; those
            // must be set through the properties above.
            if (headers != null)
                foreach (var header in headers)
                    request.Headers.Add(header.Key, header.Value);
            return request;
        }

        /// <summary>
        /// Each part starts with --boundary, the body ends with CRLF --boundary-- CRLF, and
        /// totalContentLength sums every byte written.
        /// </summary>
        private static void SetMultipartPostRequest(HttpWebRequest request, IEnumerable<KeyValuePair<string, object>> postParameters, string boundary, out long totalContentLength, bool closeRequestStream = false)
        {
            totalContentLength = 0;
            Stream wholeDataDestStream = request.GetRequestStream();
            var isNotFirstElement = false;
            byte[] bytes = null;
            foreach (var param in postParameters)
            {
                // A CRLF goes before every part except the first, so it ends the previous part's
                // content and no line break comes before the first boundary.
                if (isNotFirstElement)
                {
                    bytes = encoding.GetBytes("\r\n");
                    wholeDataDestStream.Write(bytes, 0, bytes.Length);
                    totalContentLength += bytes.Length;
                }
                isNotFirstElement = true;

                var fileParameter = param.Value as FileParameter;
                if (fileParameter != null)
                {
                    // The file name is inserted without quoting or escaping, a null FileName
                    // leaves the attribute empty, and ContentType falls back to
                    // application/octet-stream.
                    string formdataTemplate = string.Format("--{0}\r\nContent-Disposition: form-data; name=\"{1}\"; filename=\"{2}\";\r\nContent-Type: {3}"
                                                            + "\r\n\r\n",
                        boundary,
                        param.Key,
                        fileParameter.FileName,
                        (fileParameter.ContentType ?? "application/octet-stream")
                        );

                    bytes = encoding.GetBytes(formdataTemplate);
                    wholeDataDestStream.Write(bytes, 0, bytes.Length);
                    totalContentLength += bytes.Length;

                    // FileStream takes precedence over FileBinaryContent; if both are null, the
                    // part carries headers only.
                    if (fileParameter.FileStream != null)
                    {
                        long contentLength;
                        CopyStreamTo(fileParameter.FileStream, wholeDataDestStream, out contentLength);
                        totalContentLength += contentLength;
                    }
                    else if (fileParameter.FileBinaryContent != null)
                    {
                        wholeDataDestStream.Write(fileParameter.FileBinaryContent, 0, fileParameter.FileBinaryContent.Length);
                        totalContentLength += fileParameter.FileBinaryContent.Length;
                    }

                }
                else
                {
                    // The field content is the value's string form, and a null value gives an
                    // empty field.
                    string formitem = string.Format("--{0}\r\nContent-Disposition: form-data; name=\"{1}\"\r\n\r\n{2}",
                        boundary,
                        param.Key,
                        param.Value);

                    bytes = encoding.GetBytes(formitem);
                    wholeDataDestStream.Write(bytes, 0, bytes.Length);
                    totalContentLength += bytes.Length;
                }
            }

            string formitemstring = "\r\n--" + boundary + "--\r\n";
            bytes = encoding.GetBytes(formitemstring);
            wholeDataDestStream.Write(bytes, 0, bytes.Length);
            totalContentLength += bytes.Length;

            if (closeRequestStream)
            {
                wholeDataDestStream.Close();
            }
        }

        /// <summary>
        /// Produces the same layout as SetMultipartPostRequest, but in memory. A null FileName
        /// falls back to the parameter key, and only FileBinaryContent is written.
        /// </summary>
        private static byte[] GetMultipartFormData(IEnumerable<KeyValuePair<string, object>> postParameters,
            string boundary)
        {
            Stream formDataStream = new MemoryStream();
            var isNotFirstElement = false;
            foreach (var param in postParameters)
            {
                if (isNotFirstElement)
                {
                    formDataStream.Write(encoding.GetBytes("\r\n"), 0, encoding.GetByteCount("\r\n"));
                }
                isNotFirstElement = true;

                var fileParameter = param.Value as FileParameter;
                if (fileParameter != null)
                {
                    string formdataTemplate = string.Format("--{0}\r\nContent-Disposition: form-data; name=\"{1}\"; filename=\"{2}\";\r\nContent-Type: {3}"
                                                            + "\r\n\r\n",
                        boundary,
                        param.Key,
                        fileParameter.FileName ?? param.Key,
                        (fileParameter.ContentType ?? "application/octet-stream")
                        );

                    formDataStream.Write(encoding.GetBytes(formdataTemplate), 0, encoding.GetByteCount(formdataTemplate));
                    formDataStream.Write(fileParameter.FileBinaryContent, 0, fileParameter.FileBinaryContent.Length);
                }
                else
                {
                    string formitem = string.Format("--{0}\r\nContent-Disposition: form-data; name=\"{1}\"\r\n\r\n{2}",
                        boundary,
                        param.Key,
                        param.Value);
                    formDataStream.Write(encoding.GetBytes(formitem), 0, encoding.GetByteCount(formitem));
                }
            }

            string footer = "\r\n--" + boundary + "--\r\n";
            formDataStream.Write(encoding.GetBytes(footer), 0, encoding.GetByteCount(footer));

            // The writes left the position at the end, so the stream is rewound before its full
            // Length is read into the array.
            formDataStream.Position = 0;
            var formData = new byte[formDataStream.Length];
            formDataStream.Read(formData, 0, formData.Length);
            formDataStream.Close();

            return formData;
        }
    }
}
