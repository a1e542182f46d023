/*
 * Fetches server settings as a task run by a TasksManager: Start enqueues it, Stop cancels it, and
 * URL and PostData describe the request. End reads a three-character status from the response and
 * parses a 200 body of pipe-separated NAME=value pairs into a ServerInfo. Every outcome, including
 * cancellation, is reported through OnComplete as TaskCompletedEventArgs. Keys missing from the
 * response fall back to defaults, while unparseable numbers or short responses become a TaskError.
 */
using System;
using System.Text;


using DorraNo.IxlaNex.NewsAPI;
using DorraNo.IxlaNex.NewsAPI.Extension;
namespace DorraNo.News.API.SlvrdInterfaceModule
{
    class ServerInfoRetrieval : ITaskExt<IServerInfo>
    {
        private ISessionInfo m_SessionInfo;
        private TasksManager m_TaskMgr;
        private EventLogger m_Logger;

        public ServerInfoRetrieval(ISessionInfo      sessionInfo,
                                   TasksManager      taskmgr,
                                   EventLogger       logger)
            : base(logger)
        {
            m_SessionInfo = sessionInfo;
            m_TaskMgr = taskmgr;
            m_Logger  = logger;

            m_Logger.LogVerbose("Object is created.");
        }

        public override void Start()
        {
            m_Logger.LogVerbose("Starting.");
            m_TaskMgr.Enqueue(this);
            m_Logger.LogVerbose("Started.");
        }

        public override void Stop()
        {
            m_Logger.LogVerbose("Stopping.");
            m_TaskMgr.Cancel(this);
            m_Logger.LogVerbose("Stopped.");
        }

        public override bool Begin()
        {
            base.Begin();

            m_Logger.LogVerbose("Begin() is invoked.");

            Began = true;

            // Begin has no failure path here and always returns true.
            return true;
        }

        public override void End(CompletionType type, string typedata)
        {
            base.End(type, typedata);

            m_Logger.LogVerbose("End() is invoked.");
            m_Logger.LogVerbose("Completed with: " + type.ToString());

            TaskCompletedEventArgs<IServerInfo> tcInfo;

            if (type == CompletionType.Success)
            {
                m_Logger.LogVerbose("Completed successfully.");
                try
                {
                    m_Logger.LogVerbose("Parsing response.");
                    // The response layout is status, one separator character, then content; "200
                    // TZ=EST" gives status "200" and content "TZ=EST". Typedata shorter than four
                    // characters makes Substring throw, and the catch below reports that.
                    string status = typedata.Substring(0, 3);
                    string content = typedata.Substring(4);
                    m_Logger.LogInfo("Responded status: " + status);

                    if (status.Equals("200"))
                    {
                        ServerInfo info = ProcessResponse(content);

                        tcInfo = new TaskCompletedEventArgs<IServerInfo>(type, info, "");

                        m_Logger.LogInfo("Response parsed successfully.");
                    }
                    else
                    {
                        m_Logger.LogError("Completed with: " + status);
                        // A non-200 status is reported as TaskError, with the response content as
                        // the message.
                        tcInfo = new TaskCompletedEventArgs<IServerInfo>(CompletionType.TaskError, null, content);
                    }
                }
                catch (Exception)
                {
                    // Any parse exception, such as non-numeric MAXDISKDAYS text, becomes a
                    // TaskError with a fixed message.
                    m_Logger.LogError("Failed to parse response.");
                    tcInfo = new TaskCompletedEventArgs<IServerInfo>(CompletionType.TaskError, null, "Failed to parse server info response.");
                }
            }
            else
            {
                m_Logger.LogError("Completed with: " + type.ToString());
                // Completions other than Success keep their own type and pass the raw typedata on
                // as the message.
                tcInfo = new TaskCompletedEventArgs<IServerInfo>(type, null, typedata);
            }

            OnComplete(tcInfo);
        }

        /// <summary>
        /// Returns the first part that starts with id, with the prefix removed and the rest
        /// trimmed; for "TZ= GMT " and id "TZ=", value is "GMT". If no part matches, value stays
        /// empty and the method returns false.
        /// </summary>
        private static bool FindValue(string[] parts, string id, out string value)
        {
            value = String.Empty;
            foreach (String one in parts)
            {
                if (one.StartsWith(id))
                {
                    value = one.Remove(0, id.Length).Trim();
                    return true;
                }
            }
            return false;
        }


        public override void Cancel()
        {
            m_Logger.LogVerbose("Cancel() is invoked.");

            // Cancellation completes with a null result, so listeners are notified through the
            // same path as every other outcome.
            TaskCompletedEventArgs<IServerInfo> tcInfo = new TaskCompletedEventArgs<IServerInfo>(CompletionType.Cancelled, null, "Cancelled.");

            OnComplete(tcInfo);
        }

        public override string URL
        {
            get
            {
                StringBuilder SB = new StringBuilder();
                SB.Append(m_SessionInfo.RequestProtocol + "://");
                SB.Append(m_SessionInfo.ServerHostName);
                if (!string.IsNullOrEmpty(m_SessionInfo.ServerPort))
                {
                    SB.Append(":" + m_SessionInfo.ServerPort);
                }
                SB.Append("/slvrd/quip");
                return (SB.ToString());
            }
        }

        public override string PostData
        {
            get
            {
                StringBuilder SB = new StringBuilder();

                // The form body carries the session id, command V, port admin, and a tick value
                // that changes between calls.
                SB.Append("sid=" + m_SessionInfo.SessionID);
                SB.Append("&cmd=V");
                SB.Append("&port=admin");
                SB.Append("&tick=" + DateTime.Now.Ticks.ToString());

                return SB.ToString();
            }
        }

        public override string Name        { get { return "ServerInfoRetrieval-" + UIDString; } }
        public override string Description { get { return URL; } }

        private static ServerInfo ProcessResponse(string response)
        {
            string MAXDISKDAYS = "MAXDISKDAYS=";
            string TZ = "TZ=";
            string MAXPROFILELEN = "MAXPROFILELEN=";

            // Each part is searched independently, so the order of keys does not matter. For
            // example, "MAXDISKDAYS=30|TZ=CET" gives Depth 30, ZoneName "CET" and the default
            // filter limit of 9216.
            string[] parts = response.Split(new char[] { '|' });

            // These defaults apply whenever the matching key is absent from the response.
            uint Depth = 60;
            string ZoneName = "EST";
            uint filterLimit = 9216;

            {   // MAXDISKDAYS=
                string data;
                if (FindValue(parts, MAXDISKDAYS, out data))
                {
                    // UInt32.Parse throws on non-numeric or negative text, and End reports that as
                    // a parse failure.
                    Depth = UInt32.Parse(data);
                }
            }
            {   // TZ=
                string data;
                if (FindValue(parts, TZ, out data))
                {
                    ZoneName = data;
                }
            }
            {   // MAXPROFILELEN=
                string data;
                if (FindValue(parts, MAXPROFILELEN, out data))
                {
                    filterLimit = UInt32.Parse(data);
                }
            }

            return new ServerInfo(Depth, ZoneName, filterLimit);
        }
    }
}
