/*
 * Sends one request to a URL and body the caller supplies, and turns the raw reply into a string
 * result for completion listeners. End receives a completion type and the raw text. On success it
 * splits the text into a status and a body, and it reports Success only for status 200.
 */
using System;
using System.Xml.Serialization;
using System.Web;
using DorraNo.IxlaNex.NewsAPI.Extension;

namespace DorraNo.News.API.SlvrdInterfaceModule
{
    internal class TopStoriesRetrievalTask: TaskExtBase<string>
    {
        private string m_URL;
        private string m_PostData;

        public TopStoriesRetrievalTask(ISessionInfo sessionInfo, TasksManager taskmgr, EventLogger logger, string url, string postData):base(sessionInfo, taskmgr, logger)
        {
            m_URL = url;
            m_PostData = postData;
            m_Logger.LogVerbose("Object is created.");
        }

        public override void End(CompletionType type, string typedata)
        {
            base.End(type, typedata);
            m_Logger.LogVerbose("End() is invoked.");
            m_Logger.LogVerbose("Completed with: " + type.ToString());

            TaskCompletedEventArgs<string> args;

            if (type == CompletionType.Success)
            {
                m_Logger.LogVerbose("Completed successfully.");

                try
                {
                    m_Logger.LogVerbose("Parsing response.");
                    // The reply is expected as a three-character status, one separator character,
                    // then the body: "200 <xml>" gives status "200" and body "<xml>". Text shorter
                    // than three characters makes Substring throw, and the catch below turns that
                    // into a TaskError.
                    string status = typedata.Substring(0, 3);
                    string response = typedata.Substring(4);
                    m_Logger.LogVerbose("Responded status: " + status);

                    if (status.Equals("200"))
                    {
                        args = new TaskCompletedEventArgs<string>(CompletionType.Success, response, "");
                        m_Logger.LogInfo("Response parsed successfully.");
                    }
                    else
                    {
                        m_Logger.LogError("Completed with: " + status);
                        // For a non-200 status the body becomes the error message and the result
                        // is null.
                        args = new TaskCompletedEventArgs<string>(CompletionType.TaskError, null, response);
                    }
                }
                catch (Exception)
                {
                    String errmsg = "Failed to parse search response.";
                    m_Logger.LogError(errmsg);
                    args = new TaskCompletedEventArgs<string>(CompletionType.TaskError, null, errmsg);
                }
            }
            else
            {
                m_Logger.LogError("Completed with: " + type.ToString());
                // Transport-level outcomes keep their own completion type, with the raw text
                // passed on as the message.
                args = new TaskCompletedEventArgs<string>(type, null, typedata);
            }

            OnComplete(args);
        }

        public override void Cancel()
        {
            m_Logger.LogVerbose("Cancel() is invoked.");
            TaskCompletedEventArgs<string> args = new TaskCompletedEventArgs<string>(CompletionType.Cancelled, null, "Cancelled.");
            OnComplete(args);
        }

        public override string URL
        {
            get 
            {
                return m_URL;
            }
        }

        public override string PostData
        {
            get
            {
                return m_PostData;
            }
        }
        public override String Name
        {
            get
            {
                return "TopStoriesRetrievalTask-" + UIDString;
            }
        }

        public override String Description
        {
            get
            {
                return this.URL;
            }
        }
    }
}
