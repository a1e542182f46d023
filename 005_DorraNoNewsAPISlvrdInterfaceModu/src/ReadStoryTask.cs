/*
 * Runs one request with a URL and post body supplied by the caller. TaskExtBase enqueues the task,
 * and End turns the raw completion text into a TaskCompletedEventArgs<string>. A successful
 * completion is split into a three-character status and a body, and only status 200 counts as
 * success. Other statuses, parse failures and non-success completions become errors that carry
 * text. Cancel reports Cancelled to the same listeners.
 */
using System;
using System.Runtime;
using DorraNo.IxlaNex.NewsAPI.Extension;



namespace DorraNo.News.API.SlvrdInterfaceModule
{
    #region ReadStoryTask Class

    internal class ReadStoryTask : TaskExtBase<string>
    {
        #region Constructor

        public ReadStoryTask(ISessionInfo sessionInfo, TasksManager taskmgr, EventLogger logger, string url, string postData)
            : base(sessionInfo, taskmgr, logger)
        {
            m_URL = url;
            m_PostData = postData;

            m_Logger.LogVerbose("Object is created.");
        }

        #endregion

        #region Public Methods.


        public override void End(CompletionType type, string typedata)
        {
            base.End(type, typedata);
            m_Logger.LogVerbose("End() is invoked.");
            m_Logger.LogVerbose("Completed with: " + type.ToString());


            TaskCompletedEventArgs<string> e;
            if (type == CompletionType.Success)
            {
                m_Logger.LogVerbose("Completed successfully.");
                try
                {
                    m_Logger.LogVerbose("Parsing response.");

                    // The expected form is a status, one separator character, then the body: '200
                    // <data>' gives status '200' and body '<data>'. Null text, or text shorter
                    // than four characters, throws here and lands in the catch below.
                    string statusCode = typedata.Substring(0, 3);
                    string responseData = typedata.Substring(4);

                    m_Logger.LogInfo("Responded status: " + statusCode);
                    if (statusCode.Equals("200"))
                    {
                        e = new TaskCompletedEventArgs<string>(CompletionType.Success, responseData, "");

                        m_Logger.LogInfo("Response parsed successfully.");
                    }
                    else
                    {
                        m_Logger.LogError("Completed with: " + statusCode);
                        // A status other than 200 becomes TaskError, with the body as the error
                        // text. For example, '404 Not found' gives 'Not found'.
                        e = new TaskCompletedEventArgs<string>(CompletionType.TaskError, null, responseData);
                    }
                }
                catch (Exception)
                {
                    string err = "Failed to parse story response.";
                    m_Logger.LogError(err);

                    e = new TaskCompletedEventArgs<string>(CompletionType.TaskError, null, err);
                }
            }
            else
            {
                m_Logger.LogError("Completed with: " + type.ToString());
                // Any completion type other than Success keeps its type, with a null result and
                // typedata as the error text.
                e = new TaskCompletedEventArgs<string>(type, null, typedata);
            }

            OnComplete(e);
        }

        /// <summary>
        /// This does not call the base Cancel, so the AsyncStart callback stays attached and
        /// receives the Cancelled result, as Completed subscribers do.
        /// </summary>
        public override void Cancel()
        {
            m_Logger.LogVerbose("Cancel() is invoked.");
            TaskCompletedEventArgs<string> e = new TaskCompletedEventArgs<string>(CompletionType.Cancelled, null, "Cancelled.");
            OnComplete(e);
        }

        #endregion

        #region Public Properties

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
                return "ReadStoryTask-" + UIDString;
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

        #region Private (Hidden)Members

        private string m_URL = null;
        private string m_PostData;
             #endregion
    }

    #endregion
}
