/*
 * Runs the news login as a chain of asynchronous steps: authentication, server info, credentials,
 * wires, then topic codes. Each step is started from the completion handler of the one before it,
 * and Completed is raised once at the end with server and account info or with an error message.
 * m_CurrentTask holds the step in flight, and every handler ignores events from any other sender,
 * which is how cancelled or stale steps are dropped. Step responses are kept in fields so the last
 * handler can assemble the result. Account number 0 stops after the server info step.
 */
using System;
using System.Collections.Generic;

namespace DorraNo.IxlaNex.API.News
{
    internal class Login
    {
        #region Events

        /// <summary>
        /// Raised when news Login has completed.
        /// </summary>
        public event EventHandler<LoginEventArgs> Completed;

        /// <summary>
        /// On success, attaches the authentication message context for the caller's later use;
        /// error args get none. Every call site holds m_SyncLock, so Completed handlers run inside
        /// the lock.
        /// </summary>
        private void OnCompleted(LoginEventArgs e)
        {
            if (e.IsError == false)
            {
                //Save the login auth message context for later use by the caller
                e.MsgContext = m_AuthenticateMsgContext;
            }
            
            if (Completed != null)
            {
                Completed(this, e);
            }
        }

        #endregion

        #region Constructor

        public Login(ConnectionInfo cxnInfo, IEventLogger logger)
        {
            m_Logger = logger;
            m_CxnInfo = cxnInfo;
        }

        #endregion

        #region Public Functions
         /// <summary>
        /// Starts the asynchronous news login.
        /// </summary>
        /// <param name="msgmgr">QuipClient Message Manager</param>
        /// <param name="userToken">User-defined token returned in the completion event args.</param>
        public void LoginAsync(MessageMgr msgmgr, Object userToken)
        {
            // Holding the lock while registering the step as current means a completion handler on
            // another thread waits until m_CurrentTask refers to that step.
            lock (this.m_SyncLock)
            {
                m_msgMgr = msgmgr;
                m_UserToken = userToken;

                // Every step gets its own fresh message context from the manager.
                Authentication auth = new Authentication(m_CxnInfo);
                m_CurrentTask = auth;
                auth.Completed += new EventHandler<AuthenticationEventArgs>(OnAuthenticationCompleted);

                auth.Authenticate(m_msgMgr.CreateMessageContext());
            }
        }

        private void OnAuthenticationCompleted(object sender, AuthenticationEventArgs e)
        {
            lock (m_SyncLock)
            {
                // Drops events from a step that is no longer current, for example after Cancel or
                // after a newer LoginAsync replaced it.
                if (sender != m_CurrentTask)
                {
                    return;
                }

                // Clearing the current task before anything else means a second event from the
                // same step is ignored by the check above.
                m_CurrentTask = null;

                if (e.IsError)
                {
                    OnCompleted(new LoginEventArgs(null, null, e.ErrMessage, m_UserToken));
                    return;
                }

                m_AuthResponse = e;
                // Kept so OnCompleted can pass it to the caller once the whole chain succeeds.
                m_AuthenticateMsgContext = e.MsgContext;

                ServerInfoRetrieval servinforet = new ServerInfoRetrieval(m_AuthResponse.AcctNumb);
                m_CurrentTask = servinforet;
                servinforet.Completed += new EventHandler<ServerInfoRetrievalEventArgs>(OnServerInfo_Completed);

                servinforet.Retrieve(m_msgMgr.CreateMessageContext());
            }
        }

        private void OnServerInfo_Completed(object sender, ServerInfoRetrievalEventArgs e)
        {
            lock (m_SyncLock)
            {
                if (sender != m_CurrentTask)
                {
                    return;
                }

                m_CurrentTask = null;

                if (e.IsError)
                {
                    OnCompleted(new LoginEventArgs(null, null, e.ErrMessage, m_UserToken));
                    return;
                }

                m_ServerInfoResponse = e;

                // Account number 0 skips the credentials, wires and topic codes steps. The result
                // keeps the server's query length, historical depth and time zone, but has empty
                // wire and topic lists and 0 for access level and days to expire.
                if (m_AuthResponse.AcctNumb == 0)
                {
                    ServerInfo serverinfo = new ServerInfo(m_ServerInfoResponse.QueryMaxLength,
                      m_ServerInfoResponse.HistoricalDepth,
                      m_ServerInfoResponse.ServerTimeZone,
                      new List<IWireInfo>(),
                      new List<ITopicCode>());

                    AccounttInfoInternal acctinfo = new AccounttInfoInternal(m_AuthResponse.AcctNumb,
                        0,
                        0,
                        new List<IWireInfo>());

                    // The empty error message makes IsError false, so OnCompleted attaches the
                    // authentication context.
                    LoginEventArgs le = new LoginEventArgs(serverinfo,
                      acctinfo,
                      "",
                      m_UserToken);

                    OnCompleted(le);

                    return;
                }

                CredentialRetrieval cr = new CredentialRetrieval(m_AuthResponse.AcctNumb);
                m_CurrentTask = cr;
                cr.Completed += new EventHandler<CredentialRetrievalEventArgs>(OnCredential_Completed);

                cr.Retrieve(m_msgMgr.CreateMessageContext());
            }
        }

        private void OnCredential_Completed(object sender, CredentialRetrievalEventArgs e)
        {
            lock (m_SyncLock)
            {
                if (sender != m_CurrentTask)
                {
                    return;
                }

                m_CurrentTask = null;

                if (e.IsError)
                {
                    OnCompleted(new LoginEventArgs(null, null, e.ErrMessage, m_UserToken));
                    return;
                }

                m_CredentialResponse = e;

                // Unlike the earlier steps, the wires and topic code steps also receive the
                // logger.
                WiresRetrieval wr = new WiresRetrieval(m_AuthResponse.AcctNumb, m_Logger);
                m_CurrentTask = wr;
                wr.Completed += new EventHandler<WiresRetrievalEventArgs>(OnWires_Completed);

                wr.Retrieve(m_msgMgr.CreateMessageContext());
            }
        }

        private void OnWires_Completed(object sender, WiresRetrievalEventArgs e)
        {
            lock (m_SyncLock)
            {
                if (sender != m_CurrentTask)
                {
                    return;
                }

                m_CurrentTask = null;

                if (e.IsError)
                {
                    OnCompleted(new LoginEventArgs(null, null, e.ErrMessage, m_UserToken));
                    return;
                }

                m_WiresResponse = e;

                TopicCodesRetrieval topcodesret = new TopicCodesRetrieval(m_AuthResponse.AcctNumb, m_Logger);
                m_CurrentTask = topcodesret;
                topcodesret.Completed += new EventHandler<TopicCodesRetrievalEventArgs>(OnTopiccodes_Completed);

                topcodesret.Retrieve(m_msgMgr.CreateMessageContext());
            }
         }

        private void OnTopiccodes_Completed(object sender, TopicCodesRetrievalEventArgs e)
        {
            lock (m_SyncLock)
            {
                if (sender != m_CurrentTask)
                {
                    return;
                }

                m_CurrentTask = null;

                if (e.IsError)
                {
                    OnCompleted(new LoginEventArgs(null, null, e.ErrMessage, m_UserToken));
                    return;
                }

                m_TopicCodesResponse = e;

                // Server info combines the limits from the server info step with the full wire and
                // topic code lists, while the account info gets the entitled wires from the same
                // wires response.
                ServerInfo serverinfo = new ServerInfo(m_ServerInfoResponse.QueryMaxLength,
                    m_ServerInfoResponse.HistoricalDepth,
                    m_ServerInfoResponse.ServerTimeZone,
                    m_WiresResponse.AllWires,
                    m_TopicCodesResponse.AllTopicCodes);

                AccounttInfoInternal acctinfo = new AccounttInfoInternal(m_AuthResponse.AcctNumb,
                    m_CredentialResponse.AccessLevel,
                    m_CredentialResponse.Days2Expire, 
                    m_WiresResponse.EntitledWires);

                LoginEventArgs le = new LoginEventArgs(serverinfo,
                    acctinfo,
                    "",
                    m_UserToken);

                OnCompleted(le);
            }
        }

        /// <summary>
        ///  Cancel in-progress login.
        /// </summary>
        public void Cancel()
        {
            // Only clears m_CurrentTask; the running step keeps going, but its completion event is
            // then ignored by the sender check, so Completed is never raised for the cancelled
            // login.
            lock (m_SyncLock)
            {
                m_CurrentTask = null;
            }
        }

        #endregion
        #region Member Data
        
        private MessageMgr m_msgMgr;
        private ConnectionInfo m_CxnInfo;
        private Object m_CurrentTask;

        /// <summary>
        /// Responses from completed steps, kept until the final step builds the result; values from
        /// an earlier login stay until a new login overwrites them.
        /// </summary>
        AuthenticationEventArgs m_AuthResponse;
        ServerInfoRetrievalEventArgs m_ServerInfoResponse;
        CredentialRetrievalEventArgs m_CredentialResponse;
        WiresRetrievalEventArgs m_WiresResponse;
        TopicCodesRetrievalEventArgs m_TopicCodesResponse;

        /// <summary>
        /// Serialises LoginAsync, Cancel and all step handlers over m_CurrentTask and the stored
        /// responses.
        /// </summary>
        private Object m_SyncLock = new Object();
        private Object m_UserToken;
        private IEventLogger m_Logger;
        private IMessageContext m_AuthenticateMsgContext;

        #endregion
    }
}
