/*
 * Gives the service tests a real HTTP endpoint. The constructor picks a free loopback port, starts
 * an HttpListener on it and runs Serve on the thread pool. Serve records each request and replies
 * with whatever the test's handler returns. Tests read the recorded calls through Requests, and
 * Await turns the services' callback style into a blocking wait. Dispose stops the listener, which
 * ends the Serve loop.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace ActiveTraderPro.Tests.Ralrivik
{
    /// <summary>
    /// An HTTP listener on 127.0.0.1 (a free port) that answers every request with what the test's
    /// handler returns and records the requests it got.
    /// </summary>
    internal sealed class LocalHttpServer : IDisposable
    {
        public class Request
        {
            public string Method;
            public string PathAndQuery;
            public string Body;
            public string Cookie;
        }

        private readonly HttpListener _listener = new HttpListener();
        private readonly Func<Request, string> _handler;
        private readonly List<Request> _requests = new List<Request>();

        public LocalHttpServer(Func<Request, string> handler)
        {
            _handler = handler;
            // Binding a TcpListener to port 0 lets the OS choose an unused port. The port is
            // released again so the HttpListener can take the same number.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            BaseUrl = "http://127.0.0.1:" + port;
            _listener.Prefixes.Add(BaseUrl + "/");
            _listener.Start();
            Task.Run(() => Serve());
        }

        public string BaseUrl { get; private set; }

        public List<Request> Requests
        {
            // Serve appends from another thread, so the list is copied under the lock. Callers get
            // a snapshot that later requests don't change.
            get { lock (_requests) return new List<Request>(_requests); }
        }

        private void Serve()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    // GetContext blocks until a request arrives, and it throws once Dispose stops
                    // or closes the listener; that exception is how this loop ends.
                    context = _listener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }

                var request = new Request
                {
                    Method = context.Request.HttpMethod,
                    PathAndQuery = context.Request.Url.PathAndQuery,
                    Cookie = context.Request.Headers["Cookie"]
                };
                using (var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
                    request.Body = reader.ReadToEnd();
                // The request is recorded before the handler runs, so a test still sees it when
                // the reply is an error.
                lock (_requests) _requests.Add(request);

                string answer = _handler(request);
                // A handler that returns null produces a 500 with the body "error", which lets a
                // test reach the service's failure path.
                context.Response.StatusCode = answer == null ? 500 : 200;
                byte[] bytes = Encoding.UTF8.GetBytes(answer ?? "error");
                context.Response.ContentType = "text/xml";
                context.Response.ContentLength64 = bytes.Length;
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                context.Response.Close();
            }
        }

        /// <summary>
        /// Runs a call off the test's synchronization context (so WebClient completes on the
        /// thread pool) and waits for the value its callbacks set.
        /// </summary>
        public static T Await<T>(Action<TaskCompletionSource<T>> call)
        {
            var done = new TaskCompletionSource<T>();
            Task.Run(() => call(done));
            // Wait throws an AggregateException if a failure callback faulted the task. If neither
            // callback runs within 20 seconds, a TimeoutException ends the test instead of leaving
            // it hanging.
            if (!done.Task.Wait(TimeSpan.FromSeconds(20)))
                throw new TimeoutException("The service did not call back.");
            return done.Task.Result;
        }

        public void Dispose()
        {
            _listener.Stop();
            _listener.Close();
        }
    }
}
