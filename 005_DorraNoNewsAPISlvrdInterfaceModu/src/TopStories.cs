/*
 * Fetches a list of top-story headlines asynchronously from the session's server and reports them
 * through the RetrieveCompleted event. RetrieveAsync builds the request URL and POST body from the
 * session info, then starts a TopStoriesRetrievalTask and keeps a reference to it. When the task
 * finishes, the completion handler checks that it is still the remembered task, turns the raw
 * response into headlines line by line, clears the reference and raises the event. CancelAsync
 * only forgets the task, so its later completion is ignored. At most one retrieval is pending at a
 * time, guarded by locking on the instance.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;

using DorraNo.News.API.SlvrdInterfaceModule;
using DorraNo.IxlaNex.NewsAPI.Extension;

namespace DorraNo.News.API.SlvrdInterfaceModule
{
    public class TopStories : ITopStories, IDisposable
    {
        private ISessionInfo m_SessionInfo = null;
        private TasksManager m_TaskMgr = null;

        protected EventLogger m_Logger = null;
        private List<IWireInfo> m_EntitledWires = null;

        private bool m_Disposed = false;
        /// <summary>
        /// Non-null while a retrieval is pending. RetrieveAsync refuses to start another while it
        /// is set, and the completion handler compares against it to recognize its own task.
        /// </summary>
        private TopStoriesRetrievalTask m_TopStoriesRetrieval = null;
        private object m_Tag = null;

        internal TopStories(ISessionInfo sessionInfo, TasksManager taskmgr, EventLogger logger, List<IWireInfo> entitledWires)
        {
            m_SessionInfo = sessionInfo;
            m_TaskMgr = taskmgr;
            m_Logger = logger;
            m_EntitledWires = entitledWires;

            m_Logger.LogVerbose("Object is created.");
        }
        ~TopStories()
        {
            this.Dispose(false);
        }
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        /// <summary>
        /// Only marks the object as disposed; a pending retrieval and the event subscribers are
        /// left as they are.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!m_Disposed)
            {
                m_Disposed = true;
            }
        }

        public bool RetrieveAsync(object userToken)
        {
            lock (this)
            {
                // When a retrieval is already pending, this returns false without starting
                // anything, and the caller's token is not kept.
                if (m_TopStoriesRetrieval != null)
                    return false;

                StringBuilder sbPostDataString = new StringBuilder();
                string url = TopStoriesURL(sbPostDataString);

                // The post data is filled by TopStoriesURL through the passed builder, so that
                // call must come before the builder is read here.
                m_TopStoriesRetrieval = new TopStoriesRetrievalTask(m_SessionInfo, m_TaskMgr, m_Logger, url, sbPostDataString.ToString());
                m_TopStoriesRetrieval.Completed += new EventHandler<TaskCompletedEventArgs<string>>(this.OnTopStoriesRetrievalCompleted);
                m_TopStoriesRetrieval.Tag = userToken;
                m_TopStoriesRetrieval.Start();
            }

            return true;
        }

        private void OnTopStoriesRetrievalCompleted(object sender, TaskCompletedEventArgs<string> e)
        {
            TopStoriesEventArgs tsArgs = null;

            lock (this)
            {
                // After CancelAsync or a newer RetrieveAsync, the sender no longer matches, so the
                // result is dropped and no event is raised.
                if(!sender.Equals(m_TopStoriesRetrieval))
                    return;

                // On success the response is parsed into headlines. Cancellation sets the second
                // flag with an empty list. Any other completion type sets the first flag, also
                // with an empty list.
                if (e.ComplettionType == CompletionType.Success)
                {
                    List<IHeadline> hlList = this.ProcessResponse(e.Result);
                    tsArgs = new TopStoriesEventArgs(hlList, false, false, "", this.m_TopStoriesRetrieval.Tag);
                }
                else if (e.ComplettionType == CompletionType.Cancelled)
                {
                    tsArgs = new TopStoriesEventArgs(new List<IHeadline>(), false, true, "Cancelled.", this.m_TopStoriesRetrieval.Tag);
                }
                else
                {
                    tsArgs = new TopStoriesEventArgs(new List<IHeadline>(), true, false, "Unable to retrieve top stories.", this.m_TopStoriesRetrieval.Tag);
                }

                // Clearing the reference is what lets RetrieveAsync start a new retrieval.
                m_TopStoriesRetrieval = null;
            }

            // Raised after leaving the lock, so subscriber handlers do not run while the instance
            // lock is held.
            this.OnRetrieveCompleted(tsArgs);
        }

        public void CancelAsync()
        {
            lock (this)
            {
                // Cancelling just drops it reference to the retrieval object. Once cancel, the event won't be fired.
                //
                // User should dispose TopStories object if they no longer need it.
                //
                m_TopStoriesRetrieval = null;
            }
        }

        public object Tag
        {
            get { return m_Tag; }
            set { m_Tag = value; }
        }

        private void OnRetrieveCompleted(TopStoriesEventArgs e)
        {
            if (m_RetrieveCompleted != null)
                m_RetrieveCompleted(this, e);
        }
        private EventHandler<TopStoriesEventArgs> m_RetrieveCompleted;
        public event EventHandler<TopStoriesEventArgs> RetrieveCompleted
        {
            add { m_RetrieveCompleted += value; }
            remove { m_RetrieveCompleted -= value; }
        }

        private string TopStoriesURL(StringBuilder postData)
        {
            postData.Length = 0;
            postData.Append("sid=" + m_SessionInfo.SessionID);
            // The tick count changes between calls, so repeated requests carry different bodies.
            postData.Append("&tick=" + DateTime.Now.Ticks.ToString());

            string cmdTopStories = "F top_stories/FI_TOP_INVESTING";
            postData.Append("&cmd=" + Uri.EscapeDataString(cmdTopStories));

            StringBuilder url = new StringBuilder();

            url.Append(this.m_SessionInfo.RequestProtocol + "://");
            url.Append(this.m_SessionInfo.ServerHostName);
            if (!string.IsNullOrEmpty(this.m_SessionInfo.ServerPort))
            {
                url.Append(":" + this.m_SessionInfo.ServerPort);
            }

            url.Append("/" + "slvrd/quip");

            return url.ToString();
        }

        private List<IHeadline> ProcessResponse(string headlinesRaw)
        {
            List<IHeadline> hlList = new List<IHeadline>();

            StringReader reader = new StringReader(headlinesRaw);
            string headlineString = reader.ReadLine();
            while (headlineString != null)
            {
                // Lines that Headline.Parse rejects with null are logged and skipped instead of
                // failing the whole result. An empty response yields an empty list.
                IHeadline hl = Headline.Parse(headlineString, this.m_EntitledWires);
                if (hl == null)
                {
                    this.m_Logger.LogError("Headline parsing error: " + headlineString);
                }
                else
                {
                    hlList.Add(hl);
                }

                headlineString = reader.ReadLine();
            }

            return hlList;
        }
    }
}
