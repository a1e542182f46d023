using System;
using System.Threading;
using DorraNo.IxlaNex.NewsAPI;
using DorraNo.IxlaNex.NewsAPI.Extension;

namespace DorraNo.News.API.SlvrdInterfaceModule
{
    //**
    // *  This object represents a login context.
    // *  
    // *  This object will perform the login process for async login.
    // *  The login information retrieval must complete within the given timeout.
    // */
    internal class Login
    {
        #region "Private Members."
        //**
        // *  Declare the connection information.
        // */
        private IConnectionInfo m_ConnectionInfo;

        //**
        // *  Declare the task processor.
        // */
        private TasksManager m_TaskMgr;

        //**
        // *  Declare the event logger.
        // */
        private EventLogger m_Logger;
        #endregion
        #region "Properties."
        private string Name
        {
            get { return "Login"; }
        }
        #endregion
        #region "Events."
        //**
        // *  Declare the login process completed event.
        // */
        internal event EventHandler<LoginCompletedEventArgs> Completed;
        #endregion

        #region "Ctor."
        public Login(IConnectionInfo cxnInfo, TasksManager taskmgr, EventLogger logger)
        {
            // Set the properties.
            m_ConnectionInfo = cxnInfo;
            m_TaskMgr = taskmgr;
            m_Logger = logger;

            // Log it 
            m_Logger.LogVerbose("Object is created.");
        }
        #endregion

        #region "Methods."
        //**
        // *  Asynchronously login.
        // */
        private object m_UserToken;
        /// <summary>
        /// These hold state for one attempt at a time. Calling AsyncLogin again before Completed
        /// fires overwrites them.
        /// </summary>
        private TimeSpan m_TimeOut;
        private DateTime m_StartedTime;
        /// <summary>
        /// The same timeout is applied twice: once to authentication and again, in full, to info
        /// retrieval. The total time can therefore approach twice the timeout.
        /// </summary>
        public void AsyncLogin(TimeSpan timeout, object userToken)
        {
            // Log the information.
            m_Logger.LogVerbose("Starting.");

            // Preserve the time-out.
            m_TimeOut = timeout;

            // Preserve the user token.
            m_UserToken = userToken;

            // Record the start time.
            m_StartedTime = DateTime.Now;


            // Create the authenticator.
            Authenticator authenticator = new Authenticator(m_ConnectionInfo, m_Logger);
            // Register the completion event handler.
            authenticator.Completed += new EventHandler<AuthenticatorCompletedEventArgs>(OnAuthenticatorCompleted);

            // Start the auhtentication.
            authenticator.Start(m_TimeOut, m_UserToken);

            // Log the information.
            m_Logger.LogVerbose("Authentication is started.");

            // Log the information.
            m_Logger.LogVerbose("Started.");
        }
        #endregion

        #region "Event Handling Methods."
        //**
        // *  Respond to the authenticator completion.
        // */
        private void OnAuthenticatorCompleted(object sender, AuthenticatorCompletedEventArgs e)
        {
            // Log the information.
            m_Logger.LogVerbose("Authentication is completed.");

            // Authentication failed?
            if (e.IsError)
            {
                // Log it
                m_Logger.LogError("Completed with failure.");
                // 401 and 404 are treated as failures that retrying will not fix. Any other
                // completion code advises a retry.
                bool retry = (e.CompletionCode != 401 && e.CompletionCode != 404) ? true : false;
                // Notify that the login is completed.
                OnCompleted(new LoginCompletedEventArgs(retry, e.ErrorMessage, m_UserToken));
                // Without this return, a failed login would also go on to start info retrieval.
                return;
            }
            // Log the information.
            m_Logger.LogVerbose("Completed successfully.");

            // Do the login processing on another thread.
            AppThreadPool.Execute(new WaitCallback(DoLoginInfoRetrieval), e.SessionInfo);

            // Log the information.
            m_Logger.LogVerbose("LoginInfoRetrieval is delegated to another thread.");
        }
        #endregion

        #region "Helper Methods."
        //**
        // *  A private completion context for login info retrieval.
        // */
        private class LoginInfoCompletionContext
        {
            public ManualResetEvent completedEvent;
            public LoginInfoRetrievalCompletedEventArgs result;
        }

        /// <summary>
        /// <para>Retrieve the login info and wait up to the login time-out for it to complete.</para>
        /// </summary>
        /// <param name="state"></param>
        private void DoLoginInfoRetrieval(object state)
        {
            // The state is the session info passed from OnAuthenticatorCompleted. It is also
            // stored in the success result.
            ISessionInfo info = (ISessionInfo)state;
            LoginInfoRetrieval iRetrieval = new LoginInfoRetrieval(info, m_TaskMgr, m_Logger);

            // Register the completion event handler.
            iRetrieval.Completed += new EventHandler<LoginInfoRetrievalCompletedEventArgs>(OnLoginInfoRetrievalCompleted);

            // Create the completion notification context.
            LoginInfoCompletionContext comp_ctx = new LoginInfoCompletionContext();

            // Create a completion event now.
            comp_ctx.completedEvent = new ManualResetEvent(false);
            // result is set by the retrieval's Completed handler before the event is signalled. It
            // is read only after WaitOne returns true, so it is never null there.
            comp_ctx.result = null;

            // Asynchronously retrieve the login informatioin.
            iRetrieval.AsyncRetrieve(comp_ctx);

            // Has been completed?
            if (comp_ctx.completedEvent.WaitOne(m_TimeOut))
            {
                // Log it 
                m_Logger.LogVerbose("Completed.");
                // Has error?
                if (comp_ctx.result.IsError)
                {
                    // Log it 
                    m_Logger.LogVerbose("Completed with failure.");
                    // Any retrieval error is reported as retryable, whatever its cause.
                    OnCompleted(new LoginCompletedEventArgs(true, comp_ctx.result.ErrorMessage, m_UserToken));
                    return;
                }
                // Log it 
                m_Logger.LogVerbose("Completed successfully.");
                // Preserve the login information in the session object.
                OnCompleted(new LoginCompletedEventArgs(
                        info,
                        comp_ctx.result.ServerInfo,
                        comp_ctx.result.WireSources,
                        comp_ctx.result.TopicCodes,
                        comp_ctx.result.ProfilesAllowed,
                        m_UserToken));
                // This return keeps the timeout report below from also firing after a success.
                return;
            }
            // Log it          
            m_Logger.LogError("Timed out.");
            // Notify that the login is completed.
            OnCompleted(new LoginCompletedEventArgs(true, "Timed out", m_UserToken));
        }
        #endregion
        #region "Event Handling Methods."
        //**
        // *  Respond to the completion of the login information retrieval for current profile.
        // */
        private void OnLoginInfoRetrievalCompleted(object sender, LoginInfoRetrievalCompletedEventArgs e)
        {
            // Wake up the other thread and inform the infomration retrieval result.
            LoginInfoCompletionContext ctx = (LoginInfoCompletionContext)e.UserToken;
            // The retrieval passes back the context it was started with as its user token. Storing
            // the result before Set lets the waiting thread see it.
            ctx.result = e;
            ctx.completedEvent.Set();
        }
        #endregion

        #region "Methods."
        /// <summary>
        /// Completed can fire on the authenticator's thread or on a pool thread, so handlers must
        /// not assume a particular thread. The time logged is measured from the AsyncLogin call.
        /// </summary>
        private void OnCompleted(LoginCompletedEventArgs e)
        {
            // Log the time it took to login.
            m_Logger.LogInfo(string.Format("Login took {0} ms to complete.", DateTime.Now.Subtract(m_StartedTime).TotalMilliseconds));

            // With no subscriber the result is only logged and then lost.
            if (Completed != null)
            {
                // Propagate the completion to the upper level object.
                Completed(this, e);
            }
        }
        #endregion
    }
}
