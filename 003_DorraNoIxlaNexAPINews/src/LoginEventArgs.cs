/*
 * Carries a login result: server and account info on success, or an error message, plus the
 * caller's token. On success it also carries the authentication message context, which Login sets
 * after construction through the internal setter.
 */
using System;

namespace DorraNo.IxlaNex.API.News
{
    internal class LoginEventArgs : EventArgs
    {
        private IServerInfo m_ServerInfo;
        private IAccountInfoInternal m_AcctInfo;
        private String m_ErrMsg;
        private Object m_UserToken;

        private IMessageContext m_MessageContext;

        public LoginEventArgs(
            IServerInfo serverinfo, 
            IAccountInfoInternal acctinfo, 
            String errmsg,
            Object userToken)
        {
            m_ServerInfo = serverinfo;
            m_AcctInfo = acctinfo;
            m_ErrMsg = errmsg;
            m_UserToken = userToken;
        }

        public IServerInfo ServerInfo
        {
            get { return m_ServerInfo; }
        }

        public IAccountInfoInternal AcctInfo
        {
            get { return m_AcctInfo; }
        }

        public String ErrMessage
        {
            get { return m_ErrMsg; }
        }

        /// <summary>
        /// Error state depends only on the message text: null or "" means success, so Login builds
        /// its success args with "".
        /// </summary>
        public bool IsError
        {
            get
            {
                return (!String.IsNullOrEmpty(m_ErrMsg));
            }
        }

        public Object UserToken
        {
            get { return m_UserToken; }
        }

        public IMessageContext MsgContext
        {
            get { return m_MessageContext; }
            internal set { m_MessageContext = value; }
        }
    }

}
