/*
 * Carries the outcome of one Authenticator run to Completed handlers: the session info on success,
 * otherwise a completion code and message, plus the caller's token from Start.
 */
namespace DorraNo.News.API.SlvrdInterfaceModule
{
    using System;

    internal class AuthenticatorCompletedEventArgs : EventArgs
    {
        private ISessionInfo m_SessionInfo;
        private string m_ErrorMessage;
        private uint m_CompletionCode;
        private  object m_UserToken;

        public AuthenticatorCompletedEventArgs(ISessionInfo sinfo, uint errcode, string errmsg, object userToken)
        {
            m_SessionInfo = sinfo;
            m_CompletionCode = errcode;
            m_ErrorMessage = errmsg;
            m_UserToken = userToken;
        }

        public ISessionInfo SessionInfo
        {
            get
            {
                return m_SessionInfo;
            }
        }

        /// <summary>
        /// Derived from the session info rather than from the code; Authenticator supplies session
        /// info only with code 200, so 200 is the only non-error outcome.
        /// </summary>
        public bool IsError
        {
            get
            {
                return null == m_SessionInfo;
            }
        }

        public uint CompletionCode
        {
            get
            {
                return m_CompletionCode;
            }
        }

        public string ErrorMessage
        {
            get
            {
                return m_ErrorMessage;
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
