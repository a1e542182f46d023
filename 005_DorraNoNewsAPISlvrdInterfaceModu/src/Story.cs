/*
 * Story sends a read request for one resource to the server's slvrd read endpoint and reports the
 * outcome through the StoryCompleted event. ReadStoryAsync builds the POST body and URL from the
 * session info and the ResourceID, StyleSheet and ShowChain settings, then starts a single
 * ReadStoryTask. When that task completes, OnReadTaskCompleted turns its completion type into
 * StoryCompletedEventArgs and clears the running task under m_SyncObject. It then raises the
 * event. Only one read can be pending at a time.
 */
using System;
using System.Linq;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using DorraNo.IxlaNex.NewsAPI.Extension;

namespace DorraNo.News.API.SlvrdInterfaceModule
{
    public class Story :  IStory, IDisposable
    {
        private ISessionInfo m_SessionInfo;
        private TasksManager m_TaskMgr;
        protected EventLogger m_Logger;
        private bool m_Disposed = false;
        private string m_ResourceID = string.Empty;
        private string m_StyleSheet = "XMLNEWS";
        private bool m_ShowChain = false;
        private ReadStoryTask m_ReadTask = null;
        public event EventHandler<StoryCompletedEventArgs> StoryCompleted;
        private object m_Tag = null;

        /// <summary>
        /// Guards m_ReadTask; every read and write of it happens inside this lock.
        /// </summary>
        private object m_SyncObject = new object();

        internal Story(ISessionInfo sessionInfo, TasksManager taskmgr, EventLogger logger)
        {
            m_SessionInfo = sessionInfo;
            m_TaskMgr = taskmgr;
            m_Logger = logger;

            m_Logger.LogVerbose("Object is created.");
        }
        ~Story()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        /// <summary>
        /// Only sets the flag; no resources are released and later calls do nothing.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!m_Disposed)
            {
                m_Disposed = true;
            }
        }
        public string ResourceID
        {
            get
            {
                return m_ResourceID;
            }
            set
            {
                m_ResourceID = value;
            }
        }
        public string StyleSheet
        {
            get
            {
                return m_StyleSheet;
            }
            set
            {
                m_StyleSheet = value;
            }
        }
        public bool ShowChain
        {
            get
            {
                return m_ShowChain;
            }
            set
            {
                m_ShowChain = value;
            }
        }

        /// <summary>
        /// ResourceID is overwritten even when the read is refused because another one is still
        /// pending.
        /// </summary>
        public bool ReadStoryAsync(string rid, object userToken)
        {
            ResourceID = rid;

            return ReadStoryAsync(userToken);
        }
        public bool ReadStoryAsync(object userToken)
        {
            lock(m_SyncObject)
            {
                // A pending task makes this return false without starting anything; the caller
                // must wait for completion or call CancelRead first.
                if(m_ReadTask != null)
                {
                    return false;
                }

                StringBuilder sb = new StringBuilder();

                // ReadURL clears sb and refills it with the POST body, then returns the endpoint
                // URL.
                string url = ReadURL(sb);

                m_ReadTask = new ReadStoryTask(m_SessionInfo, m_TaskMgr, m_Logger, url, sb.ToString());

                m_ReadTask.Completed += OnReadTaskCompleted;
                // The user token rides on the task and is handed back in the event args.
                m_ReadTask.Tag = userToken;

                m_ReadTask.Start();
            }

            return true;
        }
        private void OnReadTaskCompleted(Object sender, TaskCompletedEventArgs<string> e)
        {
            StoryCompletedEventArgs sce = null;

            lock(m_SyncObject)
            {
                // A completion from a task that is no longer current is dropped here. This covers
                // a task removed by CancelRead, because m_ReadTask is then null or another task.
                if (!sender.Equals(m_ReadTask))
                {
                    return;
                }

                // On success the result text is passed on. On cancellation the cancelled flag is
                // set and "Cancelled" is used as the result. Any other outcome sets the error flag
                // and carries the task's error message.
                if (e.ComplettionType == CompletionType.Success)
                {
                    sce = new StoryCompletedEventArgs(false, false, "", e.Result, m_ReadTask.Tag);
                }
                else if (e.ComplettionType == CompletionType.Cancelled)
                {
                    sce = new StoryCompletedEventArgs(true, false, "", "Cancelled", m_ReadTask.Tag);
                }
                else
                {
                    sce = new StoryCompletedEventArgs(false, true, e.ErrorMessage, "", m_ReadTask.Tag);
                }

                m_ReadTask.Completed -= OnReadTaskCompleted;
                // Clearing the field lets the next ReadStoryAsync start a new task.
                m_ReadTask = null;
            }

            // The event is raised after the lock is released, so handlers do not run while holding
            // m_SyncObject.
            OnStoryCompleted(sce);

        }
        private void OnStoryCompleted(StoryCompletedEventArgs e)
        {
            if (StoryCompleted != null)
            {
                StoryCompleted(this, e);
            }
        }
        /// <summary>
        /// Only forgets the task; it is not stopped here. Its later completion is ignored, so no
        /// StoryCompleted event is raised for it.
        /// </summary>
        public void CancelRead()
        {
            lock(m_SyncObject)
            {
                m_ReadTask = null;
            }
        }

        public object Tag
        {
            get
            {
                return m_Tag;
            }
            set
            {
                m_Tag = value;
            }
        }

        private string ReadURL(StringBuilder postData)
        {
            postData.Length = 0;
            postData.Append("sid=" + m_SessionInfo.SessionID);
            // The current tick count makes each request body different.
            postData.Append("&tick=" + DateTime.Now.Ticks.ToString());
            postData.Append("&rid=" + ResourceID);
            postData.Append("&style=" + StyleSheet);
            postData.Append((ShowChain ? "&schain=1" : "&schain=0"));

            StringBuilder url = new StringBuilder();

            url.Append(m_SessionInfo.RequestProtocol + "://");
            url.Append(m_SessionInfo.ServerHostName);

            if (m_SessionInfo.ServerPort != null && String.IsNullOrEmpty(m_SessionInfo.ServerPort) == false)
            {
                url.Append(":" + m_SessionInfo.ServerPort);
            }

            url.Append("/slvrd/read");

            return url.ToString();
        }
    }
}
