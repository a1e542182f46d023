using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Tellevex.Kali.Common.Abstractions;

namespace ActiveTraderPro.Tests.Kali
{
    /// <summary>
    /// Records what the code logs; errors are kept so a test can see what was reported.
    /// </summary>
    [Export(typeof(ILog))]
    public class RecordingLog : ILog
    {
        public readonly List<string> Errors = new List<string>();

        public void Trace(object message) { }
        public void Trace(object message, Exception exception) { }
        public void Debug(object message) { }
        public void Debug(object message, Exception exception) { }
        public void Info(object message) { }
        public void Info(object message, Exception exception) { }
        public void Warn(object message) { }
        public void Warn(object message, Exception exception) { }
        public void Error(object message) { lock (Errors) Errors.Add(message.ToString()); }
        public void Error(object message, Exception exception) { lock (Errors) Errors.Add(message + ": " + exception.Message); }
        public void Fatal(object message) { }
        public void Fatal(object message, Exception exception) { }
        public bool IsTraceEnabled { get { return true; } }
        public bool IsDebugEnabled { get { return true; } }
        public bool IsInfoEnabled { get { return true; } }
        public bool IsWarnEnabled { get { return true; } }
        public bool IsErrorEnabled { get { return true; } }
        public bool IsFatalEnabled { get { return true; } }
    }

    /// <summary>
    /// An HTTP server on 127.0.0.1 and a free port, answering each call with the handler's
    /// status, cookies and body; it records the calls it received.
    /// </summary>
    public sealed class LocalServer : IDisposable
    {
        public class Call
        {
            public string Method;
            public string Path;
            public string Body;
            public string Cookies;
        }

        public class Answer
        {
            public int Status = 200;
            public string Body = "";
            public string[] SetCookies = new string[0];
        }

        private readonly HttpListener _listener = new HttpListener();
        private readonly Func<Call, Answer> _handler;
        public readonly List<Call> Calls = new List<Call>();

        public LocalServer(Func<Call, Answer> handler)
        {
            ConfiguredDomain.AllowConcurrentCalls();
            _handler = handler;
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            Port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            _listener.Prefixes.Add(BaseUrl);
            _listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        public int Port { get; private set; }

        public string BaseUrl { get { return "http://127.0.0.1:" + Port + "/"; } }

        /// <summary>
        /// Each call is answered on its own thread, so a call whose body is slow to arrive holds
        /// up no other.
        /// </summary>
        private void Serve()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = _listener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }
                new Thread(() => Respond(context)) { IsBackground = true }.Start();
            }
        }

        /// <summary>
        /// A handler's fault, or Dispose closing the listener during the reply, ends this call
        /// only: an exception on this thread would end the test process.
        /// </summary>
        private void Respond(HttpListenerContext context)
        {
            try
            {
                var call = new Call
                {
                    Method = context.Request.HttpMethod,
                    Path = context.Request.Url.PathAndQuery,
                    Body = new StreamReader(context.Request.InputStream).ReadToEnd(),
                    Cookies = context.Request.Headers["Cookie"] ?? ""
                };
                lock (Calls) Calls.Add(call);
                Answer answer = _handler(call);
                context.Response.StatusCode = answer.Status;
                // One connection a call: under Mono a kept-alive connection can leave a later
                // request of the same client unanswered.
                context.Response.KeepAlive = false;
                foreach (string cookie in answer.SetCookies)
                    context.Response.Headers.Add("Set-Cookie", cookie);
                byte[] body = Encoding.UTF8.GetBytes(answer.Body);
                context.Response.ContentLength64 = body.Length;
                context.Response.OutputStream.Write(body, 0, body.Length);
                context.Response.Close();
            }
            catch (Exception)
            {
                try { context.Response.Abort(); } catch (Exception) { }
            }
        }

        public void Dispose()
        {
            _listener.Close();
        }
    }

    /// <summary>
    /// Runs code in a separate application domain whose configuration file is the one given, as the
    /// program's own exe.config would be; statics (the configuration store, the class factory) start
    /// empty there.
    /// </summary>
    public static class ConfiguredDomain
    {
        public static string WriteConfig(params string[] keyValues)
        {
            var xml = new StringBuilder("<?xml version=\"1.0\"?><configuration><appSettings>");
            for (int i = 0; i < keyValues.Length; i += 2)
                xml.AppendFormat("<add key=\"{0}\" value=\"{1}\"/>", keyValues[i], SecurityElementEscape(keyValues[i + 1]));
            xml.Append("</appSettings></configuration>");
            string path = Path.Combine(Path.GetTempPath(), "kali-" + Guid.NewGuid().ToString("N") + ".config");
            File.WriteAllText(path, xml.ToString());
            return path;
        }

        private static string SecurityElementEscape(string text)
        {
            return System.Security.SecurityElement.Escape(text);
        }

        /// <summary>
        /// The services send several calls to one server at once. Beyond the default two
        /// connections a host, Mono can leave a queued call unsent once a server closes its
        /// connection, so each domain allows more, and a body goes out without waiting for the
        /// server's "100 Continue".
        /// </summary>
        public static void AllowConcurrentCalls()
        {
            System.Net.ServicePointManager.DefaultConnectionLimit = 64;
            System.Net.ServicePointManager.Expect100Continue = false;
        }

        public static T Create<T>(string configFile) where T : MarshalByRefObject
        {
            var setup = new AppDomainSetup
            {
                ApplicationBase = Path.GetDirectoryName(typeof(ConfiguredDomain).Assembly.Location),
                ConfigurationFile = configFile
            };
            AppDomain domain = AppDomain.CreateDomain("kali-config-" + Guid.NewGuid().ToString("N"), null, setup);
            domain.DoCallBack(AllowConcurrentCalls);
            return (T)domain.CreateInstanceAndUnwrap(typeof(T).Assembly.FullName, typeof(T).FullName);
        }
    }
}
