using System;
using DorraNo.IxlaNex.NewsAPI.Extension;

namespace DorraNo.News.API.SlvrdInterfaceModule
{
    /// <summary>
    /// Request task that posts a body to a slvrd command and reports the reply after its status
    /// prefix: the raw headline lines of a search (first or next page), or the message of a
    /// streaming profile submit or update.
    /// </summary>
    internal class SearchTask : TaskExtBase<string>
    {
        private string m_URL;
        private string m_PostData;

        public SearchTask(ISessionInfo sessionInfo, TasksManager taskmgr, EventLogger logger, string url, string postData)
            : base(sessionInfo, taskmgr, logger)
        {
            m_URL = url;
            m_PostData = postData;

            m_Logger.LogVerbose("Object is created.");
        }

        public override void End(CompletionType type, string typedata)
        {
            base.End(type, typedata);
            m_Logger.LogVerbose("End() is invoked.");

            TaskCompletedEventArgs<string> e;

            if (type == CompletionType.Success)
            {
                try
                {
                    // Same reply layout as the other tasks: "200 <headline lines>".
                    string status = typedata.Substring(0, 3);
                    string resp = typedata.Substring(4);

                    m_Logger.LogVerbose("Responded status: " + status);

                    if (status.Equals("200"))
                    {
                        e = new TaskCompletedEventArgs<string>(CompletionType.Success, resp, "");
                    }
                    else
                    {
                        e = new TaskCompletedEventArgs<string>(CompletionType.TaskError, null, resp);
                    }
                }
                catch (Exception)
                {
                    string msg = "Failed to parse the response.";
                    m_Logger.LogError(msg);
                    e = new TaskCompletedEventArgs<string>(CompletionType.TaskError, null, msg);
                }
            }
            else
            {
                e = new TaskCompletedEventArgs<string>(type, null, typedata);
            }

            OnComplete(e);
        }

        public override void Cancel()
        {
            m_Logger.LogVerbose("Cancel() is invoked.");
            OnComplete(new TaskCompletedEventArgs<string>(CompletionType.Cancelled, null, "Cancelled."));
        }

        public override string URL { get { return m_URL; } }

        public override string PostData { get { return m_PostData; } }

        public override string Name { get { return "SearchTask-" + UIDString; } }

        public override string Description { get { return URL; } }
    }
}
