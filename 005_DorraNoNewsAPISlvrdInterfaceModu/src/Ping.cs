/*
 * Sends one ping request to the session's server. Start enqueues the task on the TasksManager, and
 * when End is called the response text or the error is wrapped in TaskCompletedEventArgs and
 * passed to OnComplete. The ping message is the tick count taken at construction and never
 * changes, so PingService can match a reply against the ids it has sent. URL and PostData are
 * rebuilt from ISessionInfo on every read.
 */
using System;
using DorraNo.IxlaNex.NewsAPI.Extension;

namespace DorraNo.News.API.SlvrdInterfaceModule
{
    internal class Ping : ITaskExt<IPingResponse>
    {

        #region Constructors

        public Ping(ISessionInfo sessionInfo, TasksManager taskmgr, EventLogger logger)
            : base(logger)
        {
            m_SessionInfo = sessionInfo;
            m_TaskMgr = taskmgr;
            m_Logger  = logger;
            // The decimal tick count serves as this ping's identifier; it is sent as the data
            // field and looked up later in PingService's list of sent ids.
            m_PingMessage = System.DateTime.Now.Ticks.ToString();
            m_Logger.LogVerbose("Object is created.");
        }

        #endregion

        #region Public Methods.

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
            // The base call comes first because it records the start time that End measures from.
            base.Begin();

            m_Logger.LogVerbose("Begin() is invoked.");

            this.Began = true;

            return true;
        }

        /// <summary>
        /// A Success completion wraps typedata unchanged in a PingMessage, with an empty error
        /// string. Any other completion type gives a null result and uses typedata as the error
        /// text.
        /// </summary>
        public override void End(CompletionType type, string typedata)
        {
            base.End(type, typedata);
            m_Logger.LogVerbose("Completed .");

            TaskCompletedEventArgs<IPingResponse> e ;
            
            if (type == CompletionType.Success)
            {
                m_Logger.LogVerbose("Completed successfully.");

                e = new TaskCompletedEventArgs<IPingResponse>(type, new PingMessage(typedata), "" );
            }
            else
            {
                m_Logger.LogVerbose("Completed with failure.");
                e = new TaskCompletedEventArgs<IPingResponse>(type, null, typedata);
            }

            OnComplete(e);
        }

        /// <summary>
        /// Reports Cancelled through OnComplete without calling the base Cancel, so the AsyncStart
        /// callback is still attached and receives this result.
        /// </summary>
        public override void Cancel()
        {
            m_Logger.LogVerbose("Cancel() is invoked.");
            TaskCompletedEventArgs<IPingResponse> e = new TaskCompletedEventArgs<IPingResponse>(CompletionType.Cancelled, null, "Cancelled.");
            OnComplete(e);
        }

        #endregion

        #region Public Properties
        public override string URL
        {
            get
            {
                System.Text.StringBuilder url = new System.Text.StringBuilder();
                url.Append(m_SessionInfo.RequestProtocol + "://");
                url.Append(m_SessionInfo.ServerHostName);
                if (!string.IsNullOrEmpty(m_SessionInfo.ServerPort))
                {
                    url.Append(":" + m_SessionInfo.ServerPort);
                }

                url.Append("/slvrd/ping");

                return url.ToString();
            }
        }


        /// <summary>
        /// The tick field is read from the clock on each access, so two reads give different
        /// bodies. The values are joined without URL encoding.
        /// </summary>
        public override string PostData
        {
            get 
            {
                System.Text.StringBuilder postData = new System.Text.StringBuilder();
                postData.Append("sid=" + m_SessionInfo.SessionID);
                postData.Append("&data=" + m_PingMessage);
                postData.Append("&tick=" + System.DateTime.Now.Ticks.ToString());
                return postData.ToString();
            }
    
        }
        public override string Name
        {
            get
            {
                return "Ping-" + this.UIDString;
            }
        }
        public override string Description
        {
            get
            {
                return this.URL;
            }
        }

        public string PingMessage
        {
            get
            {
                return m_PingMessage;
            }
        }

        #endregion

        #region Members

        private ISessionInfo    m_SessionInfo;
        private TasksManager    m_TaskMgr;
        private EventLogger     m_Logger;
        private string          m_PingMessage;

        #endregion
    }
}
