/*
 * Performs one login request against the URI held by an IConnectionInfo and reports the outcome
 * through the Completed event. Start records the timeout and user token and passes ThreadRun to
 * AppThreadPool.Execute. ThreadRun builds the request, attaching cookies parsed from the session
 * data, and waits up to the timeout for the asynchronous response. It then maps the reply or the
 * failure to a numeric completion code and calls OnCompleted. For a 200 reply, ProcessResponse
 * turns the body into a SessionInfo. Start writes the fields that ThreadRun reads before it hands
 * ThreadRun to the pool.
 */
namespace DorraNo.News.API.SlvrdInterfaceModule
{
    using System;
    using System.IO;
    using System.Net;
    using System.Security.Cryptography;
    using System.Threading;
    using DorraNo.IxlaNex.NewsAPI.Extension;

    internal class Authenticator
    {
        private IConnectionInfo m_ConnectionInfo;
        private EventLogger m_Logger;

        private TimeSpan m_TimeOut;
        /// <summary>
        /// Opaque caller value, copied unchanged into every AuthenticatorCompletedEventArgs this
        /// instance creates, so a handler can tell which Start call a result answers.
        /// </summary>
        private  object m_UserToken;
        /// <summary>
        /// Taken in Start before the pool call, so the time that OnCompleted logs also covers
        /// waiting for the pool; ThreadRun keeps its own local start time for the request alone.
        /// </summary>
        private DateTime m_StartedTime;

        internal event EventHandler<AuthenticatorCompletedEventArgs> Completed;

        public Authenticator(IConnectionInfo cxnInfo, EventLogger logger)
        {
            m_Logger = logger;

            m_ConnectionInfo = cxnInfo;

            m_Logger.LogVerbose("Object is created.");
        }

        private string Name
        {
            get { return "Authenticator"; }
        }

        /// <summary>
        /// The timeout bounds only the wait for the response headers in ThreadRun; reading the body
        /// afterwards is not counted. Start returns no result; the outcome arrives through
        /// Completed.
        /// </summary>
        public void Start(TimeSpan timeout, object userToken)
        {
            m_TimeOut = timeout;
            m_UserToken = userToken;

            m_Logger.LogInfo(String.Format("Authenticator started with time out value of {0} ms.", timeout.TotalMilliseconds));

            m_StartedTime = DateTime.Now;

            // Passing this as state is not needed by ThreadRun, which reads the instance fields
            // directly.
            AppThreadPool.Execute(ThreadRun, this);
        }

        private void ThreadRun(Object state)
        {
            m_Logger.LogVerbose("Worker thread is running.");
            m_Logger.LogVerbose("Communicating to:" + m_ConnectionInfo.URIString);

            // Set by the BeginGetResponse callback; the worker blocks on this event rather than on
            // the async result so that it can give up after m_TimeOut.
            ManualResetEvent requestCompletedEvent = new ManualResetEvent(false);
            DateTime startedTime = DateTime.Now;

            Uri uri = new Uri(m_ConnectionInfo.URIString);
            HttpWebRequest request = (HttpWebRequest) WebRequest.Create(uri);

            if (m_ConnectionInfo.SessionDataSpecified)
            {
                CookieContainer container = new CookieContainer();

                // SessionData is read as name=value pieces separated by ';', and pieces without
                // '=' are skipped. For "a=1; b = 2;x" the cookies a=1 and b=2 are added; for
                // "c=d=e" only d becomes the value, because just the second split part is kept.
                var pairs = m_ConnectionInfo.SessionData.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
                foreach (string pair in pairs)
                {
                    if (pair.Contains("="))
                    {
                        string[] nameAndValue = pair.Split(new char[] { '=' });
                        Cookie cookie = new Cookie(nameAndValue[0].Trim(), nameAndValue[1].Trim());
                        container.Add(uri, cookie);
                    }
                }

                request.CookieContainer = container;
            }

            // The callback only signals the event; EndGetResponse is called on this worker so its
            // exceptions reach the catch blocks below.
            IAsyncResult asyncResult = request.BeginGetResponse((async) =>
                {
                    requestCompletedEvent.Set();
                }, null);
            AuthenticatorCompletedEventArgs args;
            // On timeout the request is aborted and the caller gets code 402.
            if (requestCompletedEvent.WaitOne(this.m_TimeOut))
            {
                try
                {
                    m_Logger.LogInfo("Request responded.");

                    HttpWebResponse response = (HttpWebResponse)request.EndGetResponse(asyncResult);
                    m_Logger.LogVerbose("Request responded with status code:" + response.StatusCode);

                    StreamReader reader = new StreamReader(response.GetResponseStream());
                    string output = reader.ReadToEnd();
                    response.Close();
                    m_Logger.LogVerbose("Request responded with " + output.Length + " characters.");

                    // The body starts with a three-character code and one separator character.
                    // "200 session-id=..." gives code "200" and a message from the fifth character
                    // on; a body shorter than four characters throws here and ends in code 403.
                    string responseCode = output.Substring(0, 3);
                    string message = output.Substring(4);

                    // Codes 400, 401 and 430 pass the server's message through, and any other code
                    // becomes 440 with a fixed text.
                    if (responseCode.Equals("200"))
                    {
                        // ProcessResponse throws when too few tags match or a value fails to
                        // parse, and the general catch below turns that into 403.
                        SessionInfo sInfo = ProcessResponse(message);
                        args = new AuthenticatorCompletedEventArgs(sInfo, 200, "Successful", m_UserToken);
                    }
                    else if (responseCode.Equals("400"))
                    {
                        args = new AuthenticatorCompletedEventArgs(null, 400, message, m_UserToken);
                    }
                    else if(responseCode.Equals("401"))
                    {
                        args = new AuthenticatorCompletedEventArgs(null, 401, message, m_UserToken);
                    }
                    else if (responseCode.Equals("430"))
                    {
                        args = new AuthenticatorCompletedEventArgs(null, 430, message, m_UserToken);
                    }
                    else
                    {
                        args = new AuthenticatorCompletedEventArgs(null, 440, "Unknown error", m_UserToken);
                    }
                }
                catch (System.Security.SecurityException)
                {
                    // Codes set by the handlers: 404 for a security exception, 405 for a web
                    // failure, and 403 for anything else, including parse errors from
                    // ProcessResponse.
                    m_Logger.LogError("Security error, disallowed to service.");
                    args = new AuthenticatorCompletedEventArgs(null, 404, "Security error, disallowed to service.", m_UserToken);
                }
                catch (WebException e)
                {
                    if (e.Response != null)
                    {
                        // Closing the attached error response releases its connection.
                        e.Response.Close();
                    }

                    string msg = "Failed to connect to the server, error: " + e.Status;
                    m_Logger.LogError(msg);

                    args = new AuthenticatorCompletedEventArgs(null, 405, msg, m_UserToken);
                }
                catch (Exception)
                {
                    m_Logger.LogError("Failed to parse response.");

                    args = new AuthenticatorCompletedEventArgs(null, 403, "Failed to parse response.", m_UserToken);
                }
                finally
                {
                    var complete = DateTime.Now - startedTime;
                    m_Logger.LogInfo(string.Format("Authentication took {0} ms to complete.", complete.TotalMilliseconds));
                }
            }
            else
            {
                m_Logger.LogInfo("Request timed out.");
                // Abort cancels the pending request; every branch assigns args, so OnCompleted
                // always receives a value.
                request.Abort();
                args = new AuthenticatorCompletedEventArgs(null, 402, "Login timed out.", m_UserToken);
            }

            OnCompleted(args);
        }

        private void OnCompleted(AuthenticatorCompletedEventArgs e)
        {
            m_Logger.LogVerbose(String.Format("Took {0} ms to complete.", (DateTime.Now - m_StartedTime).TotalMilliseconds));

            // Copied to a local so that the null check and the call use the same delegate even if
            // handlers are added or removed meanwhile.
            var completed = Completed;
            if (completed != null)
            {
                m_Logger.LogInfo("Completed event fired.");
                // Handlers run synchronously on whatever thread is executing ThreadRun.
                completed(this, e);
            }
            else
            {
                m_Logger.LogInfo("No Completed event handler.");
            }
        }

        /// <summary>
        /// Reads the message line by line and takes values from lines that start with one of five
        /// tags; other lines are ignored. Lines "session-id=abc", "host=srv:8080",
        /// "profiles-allowed=3" and "ping-interval=30" give id abc, host srv, port 8080, profiles
        /// 3, a ping of 30 seconds and protocol http.
        /// </summary>
        private static SessionInfo ProcessResponse(string response)
        {
            const string SESSION_ID_TAG = "session-id=";
            const string HOST_TAG = "host=";
            const string PROFILES_ALLOWED = "profiles-allowed=";
            const string PING_INTERVAL = "ping-interval=";
            const string REQUEST_PROTOCOL = "request-protocol=";

            string id = String.Empty;
            string host = String.Empty;
            string port = String.Empty;
            uint profiles = 0;
            // Defaults apply when a tag is absent: no ping interval means TimeSpan.MaxValue, no
            // protocol means http, and no profiles means 0.
            TimeSpan pingInterval = TimeSpan.MaxValue;
            string requestProtocol = "http";

            // Counts matched tag lines rather than distinct tags, so a repeated tag counts each
            // time and its later value wins.
            int count = 0;
            System.IO.StringReader reader = new System.IO.StringReader(response);
            string line = reader.ReadLine();
            while (line != null)
            {
                if (line.StartsWith(SESSION_ID_TAG))
                {
                    id = line.Remove(0, SESSION_ID_TAG.Length);
                    count++;
                }
                else if (line.StartsWith(HOST_TAG))
                {
                    // The host value is split on ':'. A value without a colon throws when parts[1]
                    // is read, and any text after a second colon is dropped.
                    var parts = line.Substring(HOST_TAG.Length).Split(new char[] {':'});
                    host = parts[0];
                    port = parts[1];
                    count++;
                }
                else if (line.StartsWith(PROFILES_ALLOWED))
                {
                    profiles = UInt32.Parse(line.Remove(0, PROFILES_ALLOWED.Length));
                    count++;
                }
                else if (line.StartsWith(PING_INTERVAL))
                {
                    // The value is taken as whole seconds.
                    pingInterval = new TimeSpan(0, 0, 0, Int32.Parse(line.Remove(0, PING_INTERVAL.Length)));
                    count++;
                }
                else if (line.StartsWith(REQUEST_PROTOCOL))
                {
                    requestProtocol = line.Remove(0, REQUEST_PROTOCOL.Length);
                    count++;
                }
                line = reader.ReadLine();
            }
            // Four matches out of five possible tags are required, so one tag may be missing.
            if (count >= 4)
            {
                return new SessionInfo(id, host, port, profiles, pingInterval, requestProtocol);
            }
            else
            {
                throw new Exception("Failed to parse.");
            }
        }
    }
}
