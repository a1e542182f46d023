using System;
using System.Text;
using System.Collections.Generic;
using DorraNo.IxlaNex.NewsAPI.Extension;

namespace DorraNo.News.API.SlvrdInterfaceModule
{
    /// <summary>
    /// One streaming profile of the polling session, created and owned by the StreamingManager.
    /// SubmitAsync and UpdateAsync post the profile definition, DeleteAsync removes it; each
    /// reports through its own event. The server tags the headlines it streams with the profile
    /// UID, and the manager hands them to OnStreamingReady. Only one request runs at a time.
    /// </summary>
    internal class Streaming : IStreaming
    {
        #region Internal Fields

        private TasksManager m_TaskMgr;
        private EventLogger m_Logger;

        /// <summary>
        /// Null before the manager starts and after a Stop; requests need a session.
        /// </summary>
        private ISessionInfo m_SessionInfo;

        /// <summary>
        /// The request in flight; completions of any other task are stale and ignored.
        /// </summary>
        private ITask m_CurrentTask;

        /// <summary>
        /// Set once the profile has been submitted and until it is deleted, so that a restart with
        /// a new session submits it again: the new session holds none of the old profiles.
        /// </summary>
        private bool m_Submitted;

        /// <summary>
        /// The token of the last submit or update; streamed headlines carry it back.
        /// </summary>
        private object m_UserToken;

        private bool m_Disposed = false;
        private object m_SyncLock = new object();

        #endregion

        internal Streaming(TasksManager taskmgr, EventLogger logger)
        {
            m_TaskMgr = taskmgr;
            m_Logger = logger;
            m_Logger.LogVerbose("Object is created.");
        }

        #region Manager Methods

        /// <summary>
        /// Gives the profile the session to use. A profile submitted under an earlier session is
        /// submitted again under this one.
        /// </summary>
        internal void Start(ISessionInfo sessionInfo)
        {
            bool resubmit;
            lock (m_SyncLock)
            {
                m_SessionInfo = sessionInfo;
                resubmit = m_Submitted && (null != sessionInfo);
            }

            if (resubmit)
            {
                m_Logger.LogVerbose("Resubmitting streaming profile [" + UID + "].");
                SubmitAsync(m_UserToken);
            }
        }

        /// <summary>
        /// Drops the session and the request in flight; the profile settings are kept.
        /// </summary>
        internal void Stop()
        {
            lock (m_SyncLock)
            {
                if (null != m_CurrentTask)
                {
                    m_CurrentTask.Stop();
                    m_CurrentTask = null;
                }
                m_SessionInfo = null;
            }
        }

        /// <summary>
        /// Headlines the server streamed for this profile.
        /// </summary>
        internal void OnStreamingReady(List<IHeadline> headlines)
        {
            RaiseStreamingReady(new StreamingEventArgs(headlines, m_UserToken, UID));
        }

        /// <summary>
        /// Raised when a setting of this profile changes.
        /// </summary>
        internal event EventHandler PropertyChanged;

        #endregion

        #region Profile Settings

        private bool m_IsExclude = true;
        private string m_WireCodes = "";

        public void IncludeWires(string wireCodes)
        {
            if (m_IsExclude || !m_WireCodes.Equals(wireCodes, StringComparison.OrdinalIgnoreCase))
            {
                m_IsExclude = false;
                m_WireCodes = wireCodes;
                OnPropertyChanged();
            }
        }

        public void ExcludeWires(string wireCodes)
        {
            if (!m_IsExclude || !m_WireCodes.Equals(wireCodes, StringComparison.OrdinalIgnoreCase))
            {
                m_IsExclude = true;
                m_WireCodes = wireCodes;
                OnPropertyChanged();
            }
        }

        public bool Include { get { return !m_IsExclude; } }

        public string Wires { get { return m_WireCodes; } }

        private bool m_BackFillEnabled = false;
        public bool BackFillEnabled
        {
            get { return m_BackFillEnabled; }
            set { if (m_BackFillEnabled != value) { m_BackFillEnabled = value; OnPropertyChanged(); } }
        }

        private bool m_ShowAll = false;
        public bool ShowAll
        {
            get { return m_ShowAll; }
            set { if (m_ShowAll != value) { m_ShowAll = value; OnPropertyChanged(); } }
        }

        private bool m_HLineTagOnly = false;
        public bool HLineTagOnly
        {
            get { return m_HLineTagOnly; }
            set { if (m_HLineTagOnly != value) { m_HLineTagOnly = value; OnPropertyChanged(); } }
        }

        private bool m_SuppressHLineOnly = false;
        public bool SuppressHLineOnly
        {
            get { return m_SuppressHLineOnly; }
            set { if (m_SuppressHLineOnly != value) { m_SuppressHLineOnly = value; OnPropertyChanged(); } }
        }

        private bool m_SuppressTempStories = false;
        public bool SuppressTempStories
        {
            get { return m_SuppressTempStories; }
            set { if (m_SuppressTempStories != value) { m_SuppressTempStories = value; OnPropertyChanged(); } }
        }

        private MetaDataType m_MetaDataType = MetaDataType.FULL_METADATA;
        public MetaDataType MetaDataType
        {
            get { return m_MetaDataType; }
            set { if (m_MetaDataType != value) { m_MetaDataType = value; OnPropertyChanged(); } }
        }

        private uint m_IntersetLevel = 1;
        public uint IntersetLevel
        {
            get { return m_IntersetLevel; }
            set { if (m_IntersetLevel != value) { m_IntersetLevel = value; OnPropertyChanged(); } }
        }

        private string m_FilterString = "*";
        public string FilterString
        {
            get { return m_FilterString; }
            set
            {
                // As for a search: blanks are trimmed and an empty filter becomes "*".
                string filter = value.Trim();
                if (string.IsNullOrEmpty(filter)) filter = "*";
                if (!m_FilterString.Equals(filter))
                {
                    m_FilterString = filter;
                    OnPropertyChanged();
                }
            }
        }

        private string m_UID = string.Empty;
        public string UID
        {
            get { return m_UID; }
            set { m_UID = value; }
        }

        public object Tag { get; set; }

        private void OnPropertyChanged()
        {
            EventHandler handler = PropertyChanged;
            if (null != handler)
            {
                handler(this, EventArgs.Empty);
            }
        }

        #endregion

        #region Submit / Update / Delete

        public event EventHandler<StreamingEventArgs> StreamingReady;
        public event EventHandler<UpdateCompletedEventArgs> UpdateCompleted;
        public event EventHandler<DeleteCompletedEventArgs> DeleteCompleted;

        /// <summary>
        /// Returns false while another request runs or without a session. The outcome arrives
        /// through StreamingReady, with no headlines.
        /// </summary>
        public bool SubmitAsync(object userToken)
        {
            lock (m_SyncLock)
            {
                if (null != m_CurrentTask || null == m_SessionInfo) return false;

                m_UserToken = userToken;
                m_Submitted = true;

                StringBuilder postData = new StringBuilder();
                string url = ProfileURL("/slvrd/profilesubmit", postData);
                SearchTask task = new SearchTask(m_SessionInfo, m_TaskMgr, m_Logger, url, postData.ToString());
                task.Completed += new EventHandler<TaskCompletedEventArgs<string>>(OnSubmitCompleted);
                task.Tag = userToken;
                m_CurrentTask = task;
                task.Start();
            }
            return true;
        }

        private void OnSubmitCompleted(object sender, TaskCompletedEventArgs<string> e)
        {
            object token;
            lock (m_SyncLock)
            {
                if (!sender.Equals(m_CurrentTask)) return;
                m_CurrentTask = null;
                token = ((ITask)sender).Tag;
            }

            if (e.ComplettionType == CompletionType.Success)
            {
                m_Logger.LogVerbose("Streaming profile [" + UID + "] submitted.");
                RaiseStreamingReady(new StreamingEventArgs(new List<IHeadline>(), token, UID));
            }
            else
            {
                m_Logger.LogError("Streaming profile [" + UID + "] submit failed: " + e.ErrorMessage);
                RaiseStreamingReady(new StreamingEventArgs(new List<IHeadline>(), true, e.ErrorMessage, token, UID));
            }
        }

        /// <summary>
        /// Returns false while another request runs or without a session.
        /// </summary>
        public bool UpdateAsync(object userToken)
        {
            lock (m_SyncLock)
            {
                if (null != m_CurrentTask || null == m_SessionInfo) return false;

                m_UserToken = userToken;

                StringBuilder postData = new StringBuilder();
                string url = ProfileURL("/slvrd/profileupdate", postData);
                SearchTask task = new SearchTask(m_SessionInfo, m_TaskMgr, m_Logger, url, postData.ToString());
                task.Completed += new EventHandler<TaskCompletedEventArgs<string>>(OnUpdateCompleted);
                task.Tag = userToken;
                m_CurrentTask = task;
                task.Start();
            }
            return true;
        }

        private void OnUpdateCompleted(object sender, TaskCompletedEventArgs<string> e)
        {
            object token;
            lock (m_SyncLock)
            {
                if (!sender.Equals(m_CurrentTask)) return;
                m_CurrentTask = null;
                token = ((ITask)sender).Tag;
            }

            bool error = e.ComplettionType != CompletionType.Success;
            EventHandler<UpdateCompletedEventArgs> handler = UpdateCompleted;
            if (null != handler)
            {
                handler(this, new UpdateCompletedEventArgs(error, error ? e.ErrorMessage : "", token, UID));
            }
        }

        /// <summary>
        /// Returns false while another request runs. A profile the server does not hold (never
        /// submitted, or no session) is deleted at once; DeleteCompleted follows either way.
        /// </summary>
        public bool DeleteAsync(object userToken)
        {
            lock (m_SyncLock)
            {
                if (null != m_CurrentTask) return false;

                if (!m_Submitted || null == m_SessionInfo)
                {
                    m_Submitted = false;
                    AppThreadPool.Execute(state => RaiseDeleteCompleted(new DeleteCompletedEventArgs(false, "", userToken, UID)), null);
                    return true;
                }

                string url = ProfileURL("/slvrd/profilesdelete", null);
                ProfilesDelete task = new ProfilesDelete(m_SessionInfo, m_TaskMgr, m_Logger,
                    url + "?sid=" + m_SessionInfo.SessionID + "&uid=" + Uri.EscapeDataString(UID) + "&tick=" + DateTime.Now.Ticks.ToString());
                task.Completed += new EventHandler<TaskCompletedEventArgs<string>>(OnDeleteCompleted);
                task.Tag = userToken;
                m_CurrentTask = task;
                task.Start();
            }
            return true;
        }

        private void OnDeleteCompleted(object sender, TaskCompletedEventArgs<string> e)
        {
            object token;
            bool error = e.ComplettionType != CompletionType.Success;
            lock (m_SyncLock)
            {
                if (!sender.Equals(m_CurrentTask)) return;
                m_CurrentTask = null;
                token = ((ITask)sender).Tag;
                if (!error) m_Submitted = false;
            }

            RaiseDeleteCompleted(new DeleteCompletedEventArgs(error, error ? e.ErrorMessage : "", token, UID));
        }

        private void RaiseStreamingReady(StreamingEventArgs e)
        {
            EventHandler<StreamingEventArgs> handler = StreamingReady;
            if (null != handler)
            {
                handler(this, e);
            }
        }

        private void RaiseDeleteCompleted(DeleteCompletedEventArgs e)
        {
            EventHandler<DeleteCompletedEventArgs> handler = DeleteCompleted;
            if (null != handler)
            {
                handler(this, e);
            }
        }

        /// <summary>
        /// Returns the command URL and, when postData is given, fills it with the profile
        /// definition, written like a search body: parentheses of the filter are sent as '|'.
        /// </summary>
        private string ProfileURL(string command, StringBuilder postData)
        {
            if (null != postData)
            {
                postData.Length = 0;
                postData.Append("sid=" + m_SessionInfo.SessionID);
                postData.Append("&tick=" + DateTime.Now.Ticks.ToString());
                postData.Append("&uid=" + Uri.EscapeDataString(UID));
                postData.Append((ShowAll) ? "&sa=1" : "&sa=0");
                postData.Append((BackFillEnabled) ? "&bf=1" : "&bf=0");
                postData.Append((HLineTagOnly) ? "&hlto=1" : "&hlto=0");
                postData.Append((SuppressHLineOnly) ? "&shlo=1" : "&shlo=0");
                postData.Append((SuppressTempStories) ? "&sts=1" : "&sts=0");
                postData.Append("&mdtype=" + ((int)MetaDataType).ToString());
                postData.Append((Include) ? "&wi=" : "&we=AM");
                postData.Append(Wires);
                postData.Append("&il=" + IntersetLevel.ToString());
                string filter = FilterString.Replace('(', '|').Replace(')', '|');
                postData.Append("&filter=" + Uri.EscapeDataString(filter));
            }

            StringBuilder url = new StringBuilder();
            url.Append(m_SessionInfo.RequestProtocol + "://");
            url.Append(m_SessionInfo.ServerHostName);
            if (!string.IsNullOrEmpty(m_SessionInfo.ServerPort)) url.Append(":" + m_SessionInfo.ServerPort);
            url.Append(command);
            return url.ToString();
        }

        #endregion

        public void Dispose()
        {
            if (!m_Disposed)
            {
                Stop();
                m_Disposed = true;
            }
        }
    }
}
