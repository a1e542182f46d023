/*
 * Fetches login information in three dependent steps (server info, then wire sources, then topic
 * codes) and reports the combined result through one Completed event. AsyncRetrieve starts only
 * the first task; each completion handler stores its result and starts the next task, so the steps
 * run in that order and one at a time. The field holding the running task also acts as the
 * cancellation flag: CancelRetrieve stops and clears it, and a handler that later finds it null
 * drops its result. A failure in the first two steps ends the chain with an error event, while a
 * topic-code TaskError still yields a success event.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.Web;
using DorraNo.IxlaNex.NewsAPI.Extension;

namespace DorraNo.News.API.SlvrdInterfaceModule
{
    /// <summary>
    /// Carries either the collected login data or an error message. Which constructor was used
    /// decides IsError, and the caller's token is handed back in both cases.
    /// </summary>
    internal class LoginInfoRetrievalCompletedEventArgs : EventArgs
    {
        private string m_ErrMessage = string.Empty;
        IServerInfo m_ServerInfo;
        List<IWireInfo> m_WireSources;
        List<ITopicCode> m_TopicCodes;
        uint m_ProfilesAllowed;
        bool m_IsError = false;
        object m_UserToken;

        internal LoginInfoRetrievalCompletedEventArgs(IServerInfo serverinfo, List<IWireInfo> wires, List<ITopicCode> topics, uint profilesallowed, object userToken)
        {
            m_ServerInfo = serverinfo;
            m_WireSources = wires;
            m_TopicCodes = topics;
            m_ProfilesAllowed = profilesallowed;
            m_UserToken = userToken;
        }

        /// <summary>
        /// In the error form, server info, wires and topics stay null and ProfilesAllowed stays 0,
        /// so read IsError before using them.
        /// </summary>
        internal LoginInfoRetrievalCompletedEventArgs(string errmsg, object userToken)
        {

            m_IsError = true;
            m_ErrMessage = errmsg;
            m_UserToken = userToken;
        }

        internal bool IsError
        {
            get
            {
                return m_IsError;
            }
        }

        internal string ErrorMessage
        {
            get
            {
                return m_ErrMessage;
            }
        }

        internal IServerInfo ServerInfo
        {
            get
            {
                return m_ServerInfo;
            }
        }

        internal List<IWireInfo> WireSources
        {
            get
            {
                return m_WireSources;
            }
        }

        internal List<ITopicCode> TopicCodes
        {
            get
            {
                return m_TopicCodes;
            }
        }

        internal uint ProfilesAllowed
        {
            get
            {
                return m_ProfilesAllowed;
            }
        }

        internal object UserToken
        {
            get
            {
                return m_UserToken;
            }
        }
    }
    internal class LoginInfoRetrieval
    {
        private ISessionInfo m_SessionInfo;
        private TasksManager m_TaskMgr;
        private EventLogger m_Logger;
        /// <summary>
        /// Holds the task now running, or null when idle or cancelled. Each completion handler
        /// checks it under the lock to tell a live result from one that arrives after
        /// CancelRetrieve.
        /// </summary>
        private ITask m_CurrentTask;
        private IServerInfo m_ServerInfo;
        private List<IWireInfo> m_WireSources;
        private List<ITopicCode> m_TopicCodes;
        private uint m_ProfilesAllowed;
        private object m_UserToken;

        private String Name
        {
            get
            {
                return "LoginInfoRetrieval";
            }
        }

        internal LoginInfoRetrieval(ISessionInfo sessionInfo, TasksManager taskmgr, EventLogger logger)
        {
            m_SessionInfo = sessionInfo;
            m_TaskMgr = taskmgr;
            m_Logger = logger;
            m_Logger.LogVerbose("Object is created.");
        }

        /// <summary>
        /// Only the first step starts here, and the result arrives later through Completed. The
        /// token is stored so that both success and error events return it unchanged.
        /// </summary>
        internal void AsyncRetrieve(Object userToken)
        {
            m_Logger.LogVerbose("Starting.");
            m_UserToken = userToken;

            m_Logger.LogVerbose("Start ServerInfoRetrieval process.");
            ServerInfoRetrieval task = new ServerInfoRetrieval(m_SessionInfo, m_TaskMgr, m_Logger);
            task.Completed += new EventHandler<TaskCompletedEventArgs<IServerInfo>>(OnServerInfoCompleted);
            m_CurrentTask = task;
            task.Start();

            m_Logger.LogVerbose("Started.");
        }

        /// <summary>
        /// The task is cleared under the same lock the handlers take, so a completion that arrives
        /// after this block finds no task and is ignored.
        /// </summary>
        internal void CancelRetrieve()
        {
            m_Logger.LogVerbose("CancelRetrieve() is invoked.");

            lock (this)
            {
                if (null != m_CurrentTask)
                {
                    m_CurrentTask.Stop();
                }

                m_CurrentTask = null;
            }
        }

        private void OnServerInfoCompleted(object sender, TaskCompletedEventArgs<IServerInfo> e)
        {
            m_Logger.LogVerbose("ServerInfoRetrieval completed.");

            lock (this)
            {
                // A null task here means CancelRetrieve ran first, so this late result is
                // discarded and the chain stops.
                if (null == m_CurrentTask)
                {
                    m_Logger.LogVerbose("ServerInfoRetrieval completion is ignored.");
                    return;
                }

                // The task is cleared before the next step is chosen so that, on failure, the
                // object is left idle with nothing for CancelRetrieve to stop.
                m_CurrentTask = null;

                if (e.ComplettionType == CompletionType.Success)
                {
                    m_Logger.LogVerbose("ServerInfoRetrieval completed successfully.");
                    m_ServerInfo = e.Result;

                    m_Logger.LogVerbose("Start WireSourcesRetrieval process.");
                    WireSourcesRetrieval task = new WireSourcesRetrieval(m_SessionInfo, m_TaskMgr, m_Logger);
                    task.Completed += new EventHandler<TaskCompletedEventArgs<List<IWireInfo>>>(OnWireSourcesCompleted);
                    // The new task is recorded before Start so that a completion raised on this
                    // thread from inside Start still finds a task and is not treated as cancelled.
                    m_CurrentTask = task;
                    task.Start();
                }
                else
                {
                    m_Logger.LogVerbose("ServerInfoRetrieval completed with failure.");
                    OnError(e.ErrorMessage);
                }
            }
        }

        private void OnWireSourcesCompleted(object sender, TaskCompletedEventArgs<List<IWireInfo>> e)
        {
            m_Logger.LogVerbose("WireSourcesRetrieval completed.");

            lock (this)
            {
                if (null == m_CurrentTask)
                {
                    m_Logger.LogVerbose("WireSourcesRetrieval completion is ignored.");
                    return;
                }

                m_CurrentTask = null;

                if (e.ComplettionType == CompletionType.Success)
                {
                    m_Logger.LogVerbose("WireSourcesRetrieval completed successfully.");
                    m_WireSources = e.Result;

                    m_Logger.LogVerbose("Start TopicCodesRetrieval process.");
                    TopicCodesRetrieval task = new TopicCodesRetrieval(m_SessionInfo, m_TaskMgr, m_Logger);
                    task.Completed += new EventHandler<TaskCompletedEventArgs<List<ITopicCode>>>(TopicCodesCompleted);
                    m_CurrentTask = task;
                    task.Start();
                }
                else
                {
                    m_Logger.LogVerbose("WireSourcesRetrieval completed with failure.");
                    OnError(e.ErrorMessage);
                }
            }
        }

        private void TopicCodesCompleted(object sender, TaskCompletedEventArgs<List<ITopicCode>> e)
        {
            m_Logger.LogVerbose("TopicCodesRetrieval is completed.");

            lock (this)
            {
                if (null == m_CurrentTask)
                {
                    m_Logger.LogVerbose("TopicCodesRetrieval completion is ignored.");
                    return;
                }

                m_CurrentTask = null;
                // Unlike the earlier steps, a TaskError here (a non-200 status or an unparsable
                // topic list) is not fatal. Login still succeeds, and TopicCodes keeps whatever
                // the field already held, which is null on a first run. Other completion types,
                // such as Cancelled, end with an error.
                if (e.ComplettionType == CompletionType.Success || e.ComplettionType == CompletionType.TaskError)
                {
                    if (e.ComplettionType == CompletionType.Success)
                    {
                        m_Logger.LogVerbose("TopicCodesRetrieval completed successfully.");
                        m_TopicCodes = e.Result;
                    }
                    else
                    {
                        m_Logger.LogVerbose("TopicCodesRetrieval completed with an error: " + e.ErrorMessage);
                    }

                    OnLoginInfoCompleted();
                }
                else
                {
                    m_Logger.LogVerbose("TopicCodesRetrieval completed with failure.");
                    OnError(e.ErrorMessage);
                }
            }
        }

        private void OnLoginInfoCompleted()
        {
            m_Logger.LogVerbose("Login info retrieval completed successfully.");
            // Combines the results stored by each step into one success event.
            LoginInfoRetrievalCompletedEventArgs args = new LoginInfoRetrievalCompletedEventArgs(m_ServerInfo, m_WireSources, m_TopicCodes, m_ProfilesAllowed, m_UserToken);
            OnCompleted(args);
        }

        /// <summary>
        /// Subscribers run on whichever thread delivered the final task completion, and when called
        /// from a handler the lock on this object is still held.
        /// </summary>
        private void OnCompleted(LoginInfoRetrievalCompletedEventArgs e)
        {
            if (null != Completed)
            {
                Completed(this, e);
            }
        }

        public event EventHandler<LoginInfoRetrievalCompletedEventArgs> Completed;

        /// <summary>
        /// Wraps the failing step's message in the error form of the event args and keeps the
        /// caller's token.
        /// </summary>
        private void OnError(string errmsg)
        {
            m_Logger.LogVerbose("Login info retrieved completed with failure."); 
            OnCompleted(new LoginInfoRetrievalCompletedEventArgs(errmsg, m_UserToken));
        }
    }
}
