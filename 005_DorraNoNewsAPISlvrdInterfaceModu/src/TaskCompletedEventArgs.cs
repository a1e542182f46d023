/*
 * Defines small event-argument carriers and one process-wide counter. The generic completion
 * record pairs a completion kind with a typed result and error text. The connection-error record
 * carries a message and a caller token. TaskUIDMgr hands out sequence numbers under a lock.
 */
#region Using Directives

using System;

#endregion

namespace DorraNo.News.API.SlvrdInterfaceModule
{
    /// <summary>
    /// Read-only after construction. WireSourcesRetrieval builds it with a parsed list and an empty
    /// message on success, and with a null result and error text on failure or cancellation.
    /// </summary>
    internal class TaskCompletedEventArgs<TaskResultType> : EventArgs
    {
        // Fields
        #region Fields

        private CompletionType m_CType;
        private TaskResultType m_Result;
        private string m_ErrMsg;

        #endregion

        // Constructors and Destructor
        public TaskCompletedEventArgs(CompletionType type, TaskResultType result, string errmsg)
        {
            m_CType = type;
            m_Result = result;
            m_ErrMsg = errmsg;
        }

        // Properties
        #region Properties

        public CompletionType ComplettionType
        {
            get { return m_CType; }
        }

        public TaskResultType Result
        {
            get { return m_Result; }
        }

        public string ErrorMessage
        {
            get { return m_ErrMsg; }
        }

        #endregion
    }

    internal class TaskUIDMgr
    {
        // Fields
        #region Fields
        private static uint m_GlobalUID = 0;

        private static object m_GlobalUIDSync = new object();
        #endregion

        // Properties
        #region Properties

        internal static uint GetUID
        {
            get
            {
                uint uid;

                // The post-increment runs under the lock, so two concurrent readers never get the
                // same number. The first read returns 0. In the default unchecked context, the
                // value after 4294967295 wraps to 0.
                lock (m_GlobalUIDSync)
                {
                    uid = m_GlobalUID++;
                }

                return uid;
            }
        }

        #endregion
    }

    internal class ConnectErrorEventArgs : EventArgs
    {
        // Fields
        #region Fields

        private string m_ErrorMessage = string.Empty;

        /// <summary>
        /// TasksManager passes null here when it raises its ConnectionError event.
        /// </summary>
        private object m_UserToken;

        #endregion

        // Constructors and Destructor
        public ConnectErrorEventArgs(string errmsg, object userToken)
        {
            m_ErrorMessage = errmsg;
            m_UserToken = userToken;
        }

        // Properties
        #region Properties
        public string ErrorMessage
        {
            get { return m_ErrorMessage; }
        }

        public object UserToken
        {
            get { return m_UserToken; }
        }
        #endregion
    }
}
