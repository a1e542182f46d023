using System;
using System.ComponentModel;
using DorraNo.IxlaNex.NewsAPI.Extension;

namespace DorraNo.News.API.SlvrdInterfaceModule
{
    /// <summary>
    /// Runs a profile-delete request and turns the raw reply, a 3-character status followed by a
    /// separator and a message, into a task result.
    /// </summary>
    internal class ProfilesDelete : TaskExtBase<string>
    {
        #region Internal Fields

        /// <summary>
        /// The URL for the delete streaming.
        /// </summary>
        private string m_URL;

        #endregion

        #region Constructor

        /// <summary>
        /// The constructor for this class.
        /// </summary>
        /// <param name="sessionInfo">
        /// The struct/class storing the session information.
        /// </param>
        /// <param name="taskmgr">
        /// The tasks manager used to create Streaming object for processing delete request.
        /// </param>
        /// <param name="logger">
        /// The log facility.
        /// </param>
        /// <param name="url">
        /// The url for the receiving result action of the streaming delete request.
        /// </param>
        public ProfilesDelete(
                ISessionInfo sessionInfo,
                TasksManager taskmgr,
                EventLogger logger,
                string url)
            : base(sessionInfo, taskmgr, logger)
        {
            m_URL = url;
            m_Logger.LogVerbose("Object is created.");
        }

        #endregion

        #region TaskExtBase methods

        /// <summary>
        /// Complete the async task by firing OnComplete event handler.
        /// </summary>
        /// <param name="type">
        /// The completion type specifying if the call completed with success/failed/cancelled.
        /// </param>
        /// <param name="typedata">
        /// The completion data. 
        /// Can be null as not defined for all type.
        /// Check the overriden code to see the specific usage.
        /// </param>
        public override void End(
                        CompletionType type,
                        string typedata)
        {
            // The base End runs first, and OnComplete is raised only after the reply has been
            // interpreted.
            base.End(type, typedata);
            m_Logger.LogVerbose("End() is invoked.");
            TaskCompletedEventArgs<string> args;

            if (type == CompletionType.Success)
            {
                m_Logger.LogVerbose("Completed successfully.");
                //
                // Completed successfully
                try
                {
                    m_Logger.LogVerbose("Parsing response.");
                    // The reply is expected as "200 message": the first three characters are the
                    // status, and the text starts at index 4. Text shorter than 4 characters or a
                    // null reply throws, and that is reported below as a parse failure.
                    string status = typedata.Substring(0, 3);
                    string message = typedata.Substring(4);
                    m_Logger.LogVerbose("Responded status: " + status);
                    // Only "200" counts as success. Any other status becomes a TaskError carrying
                    // the server's message.
                    if (status.Equals("200") == true)
                    {
                        args = new TaskCompletedEventArgs<string>(
                            type, message, "");
                    }
                    else
                    {
                        args = new TaskCompletedEventArgs<string>(
                            CompletionType.TaskError, null, message);
                    }
                }
                catch (Exception)
                {
                    String error = "Failed to parse streaming delete response.";
                    m_Logger.LogError(error);
                    args = new TaskCompletedEventArgs<string>(
                        CompletionType.TaskError, null, error);
                }
            }
            else
            {
                m_Logger.LogError("Completed with failure.");
                // Failure and cancel results pass through with their original completion type and
                // data as the error text.
                args = new TaskCompletedEventArgs<string>(type, null, typedata);
            }

            OnComplete(args);
        }

        /// <summary>
        /// Abort the request invoked when cancelled.
        /// </summary>
        public override void Cancel()
        {
            m_Logger.LogVerbose("Cancel() is invoked.");
            TaskCompletedEventArgs<string> args = new TaskCompletedEventArgs<string>(
                                                        CompletionType.Cancelled, null, "Cancelled.");
            // Cancel reports completion directly and does not go through End.
            OnComplete(args);
        }

        /// <summary>
        /// Retrieve the request URL.
        /// </summary>
        public override string URL
        {
            get
            {
                return m_URL;
            }
        }

        /// <summary>
        /// Retrieve this async task's name.
        /// </summary>
        /// <remarks>
        /// This is useful to identify which async task is running in the list.
        /// </remarks>
        public override string Name
        {
            get
            {
                // UIDString comes from the base class and distinguishes concurrent delete tasks in
                // the task list.
                return "ProfilesDelete-" + UIDString;
            }
        }

        /// <summary>
        /// Retrieve this async task's description.
        /// </summary>
        /// <remarks>
        /// This is useful to identify which async task is running in the list.
        /// </remarks>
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
