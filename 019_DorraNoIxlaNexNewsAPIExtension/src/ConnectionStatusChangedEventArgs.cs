/*
 * Describes a change in connection state for CxnStatusChanged handlers of
 * IConnectionStatusChanged: a message, whether connected, whether the state is final, the
 * connection settings, the next attempt time and the caller's token. Only CxnInfo and
 * CancelNextAttempt can be written after construction.
 */
using System;
namespace DorraNo.IxlaNex.NewsAPI.Extension
{
	public class ConnectionStatusChangedEventArgs : System.EventArgs
	{
        private string m_msg;
		private bool m_connected;
        private bool m_finalized;
        private ConnectionInfo m_cxnInfo;
        private int m_nextAttemptTime;
        private object m_UserToken;
        /// <summary>
        /// It is not a constructor argument, so it starts as false and changes only through the
        /// CancelNextAttempt setter.
        /// </summary>
        private bool m_CancelNextAttempt;

		public ConnectionStatusChangedEventArgs(string msg, bool connected, bool finalized, ConnectionInfo cxninfo, int nextattempt, object userToken)
		{
            m_msg = msg;
            m_connected = connected;
            m_finalized = finalized;
            m_cxnInfo = cxninfo;
            m_nextAttemptTime = nextattempt;
            m_UserToken = userToken;
		}

        public string Message
        {
            get
            {
                return m_msg;
            }
        }

        public bool Connected
        {
            get
            {
                return m_connected;
            }
        }

        public bool Finalized
        {
            get
            {
                return m_finalized;
            }
        }

        /// <summary>
        /// Unlike the other values, the connection settings can be replaced after construction
        /// through this setter.
        /// </summary>
        public ConnectionInfo CxnInfo
        {
            get
            {
                return m_cxnInfo;
            }

            set
            {
                m_cxnInfo = value;
            }
        }

        public int NextAttemptTime
        {
            get
            {
                return m_nextAttemptTime;
            }
        }

        public bool CancelNextAttempt
        {
            get
            {
                return m_CancelNextAttempt;
            }

            set
            {
                m_CancelNextAttempt = value;
            }
        }

        public object UserToken
        {
            get
            {
                return m_UserToken;
            }
        }

	}
}
