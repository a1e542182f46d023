/*
 * Runs one request as a task that carries a URL and post data, and turns its completion into a
 * TaskCompletedEventArgs<string> passed to OnComplete. End gets the raw result. On a successful
 * completion it splits off a three-character status code and treats the rest as the body. Failed
 * completions are passed on with their own type and text, and Cancel reports a Cancelled
 * completion with a fixed message.
 */
using System;

using DorraNo.IxlaNex.NewsAPI.Extension;

namespace DorraNo.News.API.SlvrdInterfaceModule
{
    class MultiSymbolSearchTask : TaskExtBase<string>
    {
        string m_URL;
        string m_PostData;

        public MultiSymbolSearchTask(ISessionInfo sessionInfo, TasksManager taskmgr, EventLogger logger, string url, string postdata)
            : base(sessionInfo, taskmgr, logger)
        {
            m_URL = url;
            m_PostData = postdata;

            m_Logger.LogVerbose("Object is created.");
        }

        #region Task Implementation

        public override void End(CompletionType type, string typedata)
        {
            base.End(type, typedata);
            m_Logger.LogVerbose("End() is invoked.");

            TaskCompletedEventArgs<string> e;

            if (type == CompletionType.Success)
            {
                m_Logger.LogVerbose("Completed successfully.");

                try
                {
                    m_Logger.LogVerbose("Parsing response.");
                    // The result is expected as a three-character status, one separator character,
                    // then the body: "200 xyz" gives status "200" and body "xyz". A string shorter
                    // than four characters, or null, throws here and ends in the catch below.
                    string status = typedata.Substring(0, 3);
                    string resp = typedata.Substring(4);

                    m_Logger.LogVerbose("Responded status: " + status);

                    if (status.Equals("200"))
                    {
                        e = new TaskCompletedEventArgs<string>(CompletionType.Success, resp, "");
                    }
                    else
                    {
                        // Any status other than exactly "200" is reported as a task error, with
                        // the body as the error text.
                        e = new TaskCompletedEventArgs<string>(CompletionType.TaskError, null, resp);
                    }
                }
                catch (Exception)
                {
                    string msg = "Failed to parse multi symbol search response.";
                    m_Logger.LogError(msg);
                    e = new TaskCompletedEventArgs<string>(CompletionType.TaskError, null, msg);
                }
            }
            else
            {
                m_Logger.LogVerbose("Completed with failure.");
                e = new TaskCompletedEventArgs<string>(type, null, typedata);
            }

            OnComplete(e);
        }

        /// <summary>
        /// Cancel does not call base.End; it only raises the Cancelled completion.
        /// </summary>
        public override void Cancel()
        {
            m_Logger.LogVerbose("Cancel() is invoked.");

            var e = new TaskCompletedEventArgs<string>(CompletionType.Cancelled, null, "Cancelled.");
            OnComplete(e);
        }
        #endregion

        #region Properties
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

        public override string Name
        {
            get
            {
                return "MultiSymbolSearchTask-" + UIDString;
            }
        }

        public override string Description
        {
            get
            {
                return URL;
            }
        }
        #endregion
    }
}
