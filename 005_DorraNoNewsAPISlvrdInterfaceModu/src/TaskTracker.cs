/*
 * Holds the records TasksManager uses to move queued tasks through their lifecycle.
 * ConnectErrorExtEventArgs adds an InternalSyncObject to a connection-error record. The
 * non-generic TaskCompletedEventArgs carries a task, its outcome and its raw text to the task's
 * End. TaskTracker pairs a queued task with whatever request object is in flight for it.
 * InternalSyncObject is a one-shot flag.
 */
#region Using Directives

using System;

#endregion

namespace DorraNo.News.API.SlvrdInterfaceModule
{
    internal class ConnectErrorExtEventArgs : ConnectErrorEventArgs
    {
        // Fields
        #region Fields

        private InternalSyncObject m_InternalSyncObject;

        #endregion

        // Constructors and Destructor
        public ConnectErrorExtEventArgs(string errmsg, object userToken, InternalSyncObject internalSyncObject)
            : base(errmsg, userToken)
        {
            m_InternalSyncObject = internalSyncObject;
        }

        /// <summary>
        /// Copies the message and token from existing args, so a plain connection error can be
        /// re-raised with a sync object attached.
        /// </summary>
        public ConnectErrorExtEventArgs(ConnectErrorEventArgs e, InternalSyncObject internalSyncObject)
            : base(e.ErrorMessage, e.UserToken)
        {
            m_InternalSyncObject = internalSyncObject;
        }

        // Properties
        #region Properties
        public InternalSyncObject SyncObject
        {
            get { return m_InternalSyncObject; }
        }

        #endregion            
    }

    internal class TaskCompletedEventArgs : EventArgs
    {
        // Fields
        #region Fields
        private ITask m_Task;

        private CompletionType m_Type;

        private string m_Data;

        #endregion

        // Constructors and Destructor
        internal TaskCompletedEventArgs(ITask task, CompletionType type, string data)
        {
            m_Task = task;
            m_Type = type;
            m_Data = data;
        }

        // Properties
        #region Properties

        internal ITask Task
        {
            get { return m_Task; }
        }

        internal CompletionType Type
        {
            get { return m_Type; }
        }

        /// <summary>
        /// On success this is the whole response body, which WireSourcesRetrieval expects to start
        /// with a three-character status. On failure it is the error text built by TasksManager.
        /// </summary>
        internal string Data        //each task handles its own parsing
        {
            get { return m_Data; }
        }
        #endregion           
    }

    internal class TaskTracker
    {
        // Fields
        #region Fields

        private ITask m_Task;

        /// <summary>
        /// DoTask stores the HttpWebRequest here. StartPostData and OnTaskCompleted cast it back,
        /// so it must hold that request before either runs.
        /// </summary>
        private object m_Tag;

        #endregion

        // Constructors and Destructor
        internal TaskTracker(ITask task)
        {
            m_Task = task;
        }

        // Properties
        #region Properties

        internal ITask Task
        {
            get { return m_Task; }
            set { m_Task = value; }
        }

        internal object Tag
        {
            get { return m_Tag; }
            set { m_Tag = value; }
        }

        #endregion
    }

    /// <summary>
    /// This class is going to be used internally within ITaskManager implementation.
    /// </summary>
    internal class InternalSyncObject
    {
        private bool m_Processed;

        internal bool Processed
        {
            // The getter is a test-and-set: it returns the previous value and then marks the flag.
            // The first read gives false and every later read gives true, so only the first caller
            // sees an unprocessed object.
            get
            {
                bool prev = m_Processed;
                m_Processed = true;
                return prev;
            }
        }
    }
}
