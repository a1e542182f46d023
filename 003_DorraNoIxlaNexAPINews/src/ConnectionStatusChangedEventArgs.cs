/*
 * Carries one connection status notification from the session to ConnectionStatusChanged handlers.
 * It holds the error (null on success), the caller's start token, the connection, server and
 * account details, and the retry decision. Only NextRetry and CancelRetry are writable, and the
 * session reads both back after the handlers return to decide whether and when to reconnect.
 */
namespace DorraNo.IxlaNex.API.News
{
    using System;

    public class ConnectionStatusChangedEventArgs : EventArgs
    {
        private Exception m_Error;
        private object m_UserToken;
        private ConnectionInfo m_CxnInfo;
        /// <summary>
        /// Milliseconds until the next reconnect attempt; -1 when the notification reports a
        /// successful login.
        /// </summary>
        private int m_NextRetry;
        /// <summary>
        /// Starts true for errors the session treats as final; a handler setting it true on a
        /// retryable error makes the session clean up instead of scheduling a retry.
        /// </summary>
        private bool m_CancelRetry;
        private IServerInfo m_ServerInfo;
        private IAccountInfo m_AccountInfo;

        internal ConnectionStatusChangedEventArgs(Exception err, object usertoken, ConnectionInfo cxninfo, int nextretry, bool cancelretry, IServerInfo si, IAccountInfo ai)
        {
            this.m_Error = err;
            this.m_UserToken = usertoken;
            this.m_CxnInfo = cxninfo;
            this.m_NextRetry = nextretry;
            this.m_CancelRetry = cancelretry;
            this.m_ServerInfo = si;
            this.m_AccountInfo = ai;
        }

        public Exception Error
        {
            get
            {
                return this.m_Error;
            }
        }

        public object UserToken
        {
            get
            {
                return this.m_UserToken;
            }
        }

        public ConnectionInfo CxnInfo
        {
            get
            {
                return this.m_CxnInfo;
            }
        }

        public IServerInfo ServerInfo
        {
            get
            {
                return this.m_ServerInfo;
            }
        }

        public IAccountInfo AccountInfo
        {
            get
            {
                return this.m_AccountInfo;
            }
        }

        public int NextRetry
        {
            get
            {
                return this.m_NextRetry;
            }
            // A handler can change the delay; the session hands the value unchanged to a one-shot
            // timer, so it is in milliseconds.
            set
            {
                this.m_NextRetry = value;
            }
        }

        public bool CancelRetry
        {
            get
            {
                return this.m_CancelRetry;
            }
            // Setting it back to false has no effect for an error the session already treats as
            // final, because cleanup follows either way.
            set
            {
                this.m_CancelRetry = value;
            }
        }
    }
}
