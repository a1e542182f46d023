using System;

namespace DorraNo.News.API.SlvrdInterfaceModule
{
    /// <summary>
    /// Raised by the polling NewsTrade when its connection state changes. Handlers may set
    /// CancelNextAttempt to stop the next login attempt, replace CxnInfo for it, or change
    /// NextAttemptTime (ms); the raiser reads all three back after the event.
    /// </summary>
    public class ConnectionStatusChangedEventArgs : EventArgs
    {
        private string m_Message;
        private bool m_Connected;
        private bool m_Finalized;
        private IConnectionInfo m_CxnInfo;
        private int m_NextAttemptTime;
        private object m_UserToken;
        private bool m_CancelNextAttempt;

        public ConnectionStatusChangedEventArgs(string msg, bool connected, bool finalized, IConnectionInfo cxninfo, int nextattempt, object userToken)
        {
            m_Message = msg;
            m_Connected = connected;
            m_Finalized = finalized;
            m_CxnInfo = cxninfo;
            m_NextAttemptTime = nextattempt;
            m_UserToken = userToken;
        }

        public string Message { get { return m_Message; } }

        public bool Connected { get { return m_Connected; } }

        /// <summary>
        /// True when the failure is final and no further attempt follows.
        /// </summary>
        public bool Finalized { get { return m_Finalized; } }

        public IConnectionInfo CxnInfo
        {
            get { return m_CxnInfo; }
            set { m_CxnInfo = value; }
        }

        public int NextAttemptTime
        {
            get { return m_NextAttemptTime; }
            set { m_NextAttemptTime = value; }
        }

        public bool CancelNextAttempt
        {
            get { return m_CancelNextAttempt; }
            set { m_CancelNextAttempt = value; }
        }

        public object UserToken { get { return m_UserToken; } }
    }
}
