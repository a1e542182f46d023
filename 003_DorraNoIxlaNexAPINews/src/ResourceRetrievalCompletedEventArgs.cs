using System;

namespace DorraNo.IxlaNex.API.News
{
    /// <summary>
    /// Represents the data associated with the
    /// completion or cancellation of an asynchronous
    /// file retrieval.
    /// </summary>
    public class ResourceRetrievalCompletedEventArgs : EventArgs
    {
        #region Members

        Exception m_Error;
        bool m_Cancelled;
        string m_Content;
        string m_ResourceName;
        object m_UserToken;

        #endregion

        #region Methods

        /// <summary>
        /// Error and Cancelled are stored as given; Content is whatever the caller passes, whether
        /// or not the operation succeeded.
        /// </summary>
        internal ResourceRetrievalCompletedEventArgs(
            Exception error, bool cancelled, string content, string resourcename, object usertoken)
        {
            m_Error = error;
            m_Cancelled = cancelled;
            m_Content = content;
            m_ResourceName = resourcename;
            m_UserToken = usertoken;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets a value indicating which, if any, error occurred
        /// during the asynchronous resource retrieval operation.
        /// </summary>
        /// <seealso cref="Exception"/>
        public Exception Error
        {
            get
            {
                return m_Error;
            }
        }

        /// <summary>
        /// Gets a value indicating whether an asynchronous resource
        /// retrieval operation was canceled.
        /// </summary>
        public bool Cancelled
        {
            get
            {
                return m_Cancelled;
            }
        }

        /// <summary>
        /// Gets the content of the resource
        /// returned by an asynchronous retrieval operation.
        /// </summary>
        public string Content
        {
            get
            {
                return m_Content;
            }
        }

        /// <summary>
        /// Name of the retrieved resource, as passed by the code that raised the event.
        /// </summary>
        public string ResourceName
        {
            get
            {
                return m_ResourceName;
            }
        }

        /// <summary>
        /// Gets the unique identifier for the asynchronous
        /// retrieval operation.
        /// </summary>
        public object UserToken
        {
            get
            {
                return m_UserToken;
            }
        }

        #endregion
    }
}
