/*
 * A listener thread accepts requests and hands each one to a thread-pool worker, which records it
 * in Requests and then answers it. Tests fill Files before the code under test makes its requests,
 * read Requests afterwards, and dispose the server to close the listener, which also ends the
 * accepting thread.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Threading;

namespace USB2Cloud.Tests
{
    /// <summary>
    /// An HttpListener on the loopback port that the tests' App.config names. GET answers with the
    /// file registered for the path (404 when none), POST answers 200; Handle may take over a
    /// request instead. Every request is kept.
    /// </summary>
    public sealed class LocalServer : IDisposable
    {
        public const string Url = "http://127.0.0.1:48213/";

        public class Request
        {
            public string Method, Path, ContentType;
            public byte[] Body;
        }

        public readonly Dictionary<string, byte[]> Files = new Dictionary<string, byte[]>();
        public readonly ConcurrentQueue<Request> Requests = new ConcurrentQueue<Request>();
        /// <summary>
        /// Returning true means the handler has answered the request itself, and the default answer
        /// is skipped.
        /// </summary>
        public Func<HttpListenerContext, bool> Handle = context => false;
        private readonly HttpListener _listener = new HttpListener();

        public LocalServer()
        {
            _listener.Prefixes.Add(Url);
            _listener.Start();
            // A background thread, so a server left open cannot keep the test process alive.
            new Thread(Serve) { IsBackground = true }.Start();
        }

        private void Serve()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                // GetContext throws once Dispose closes the listener, and that ends this loop.
                try { context = _listener.GetContext(); }
                catch (Exception) { return; }
                // Answered on pool threads, so a slow client does not hold up the next accept;
                // this is also why Requests is a concurrent queue.
                ThreadPool.QueueUserWorkItem(_ => Answer(context));
            }
        }

        private void Answer(HttpListenerContext context)
        {
            var body = new MemoryStream();
            // The body is read and the request recorded before Handle runs, so requests a handler
            // takes over are recorded too.
            context.Request.InputStream.CopyTo(body);
            Requests.Enqueue(new Request { Method = context.Request.HttpMethod, Path = context.Request.Url.AbsolutePath, ContentType = context.Request.ContentType, Body = body.ToArray() });
            try
            {
                if (Handle(context))
                    return;
                byte[] content = null;
                // Only GET looks in Files, keyed by path without the query. A GET with no entry
                // gets a 404 and an empty body, while POST or any other method gets the default
                // 200 with no body.
                if (context.Request.HttpMethod == "GET" && !Files.TryGetValue(context.Request.Url.AbsolutePath, out content))
                    context.Response.StatusCode = 404;
                if (content != null)
                    context.Response.OutputStream.Write(content, 0, content.Length);
                // Closing the response sends it to the client.
                context.Response.Close();
            }
            catch (Exception)
            {
                // the client gave up
            }
        }

        public void Dispose()
        {
            _listener.Close();
        }
    }
}
