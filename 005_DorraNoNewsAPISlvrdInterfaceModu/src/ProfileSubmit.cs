using System;
using DorraNo.IxlaNex.NewsAPI.Extension;

namespace DorraNo.News.API.SlvrdInterfaceModule
{
    /// <summary>
    /// Posts a streaming profile definition (new or changed) and turns the reply, a 3-character
    /// status, one separator and a message, into a task result.
    /// </summary>
    internal class ProfileSubmit : TaskExtBase<string>
    {
        private string m_URL;
        private string m_PostData;

        public ProfileSubmit(ISessionInfo sessionInfo, TasksManager taskmgr, EventLogger logger, string url, string postData)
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
            TaskCompletedEventArgs<string> args;

            if (type == CompletionType.Success)
            {
                try
                {
                    string status = typedata.Substring(0, 3);
                    string message = typedata.Substring(4);
                    m_Logger.LogVerbose("Responded status: " + status);
                    if (status.Equals("200"))
                    {
                        args = new TaskCompletedEventArgs<string>(type, message, "");
                    }
                    else
                    {
                        args = new TaskCompletedEventArgs<string>(CompletionType.TaskError, null, message);
                    }
                }
                catch (Exception)
                {
                    string str = "Failed to parse streaming profile response.";
                    m_Logger.LogError(str);
                    args = new TaskCompletedEventArgs<string>(CompletionType.TaskError, null, str);
                }
            }
            else
            {
                m_Logger.LogError("Completed with failure.");
                args = new TaskCompletedEventArgs<string>(type, null, typedata);
            }

            OnComplete(args);
        }

        public override void Cancel()
        {
            m_Logger.LogVerbose("Cancel() is invoked.");
            OnComplete(new TaskCompletedEventArgs<string>(CompletionType.Cancelled, null, "Cancelled."));
        }

        public override string URL { get { return m_URL; } }

        public override string PostData { get { return m_PostData; } }

        public override string Name { get { return "ProfileSubmit-" + UIDString; } }

        public override string Description { get { return URL; } }
    }
}
