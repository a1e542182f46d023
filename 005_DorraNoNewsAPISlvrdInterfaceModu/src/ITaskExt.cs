/*
 * Base for asynchronous tasks that report a typed result. A caller passes a completion callback to
 * AsyncStart, and the derived Start hands the task off to be run. The derived End builds a
 * TaskCompletedEventArgs and passes it to OnComplete, which calls the stored callback first and
 * then any Completed subscribers. Begin stamps the start time that End uses when it logs the
 * duration, so Begin is expected to run before End. Each instance takes its UID from TaskUIDMgr in
 * the constructor, and the UID setter keeps UIDString in step.
 */
using System;
using DorraNo.IxlaNex.NewsAPI.Extension;

namespace DorraNo.News.API.SlvrdInterfaceModule
{
    /// <summary>
    /// Task Abstract Class with Completed Event supported
    /// </summary>
    internal abstract class ITaskExt<TaskResultType> : ITask 
    {
        #region Constructor

        /// <summary>
        /// The UID is assigned through the property setter, so UIDString is filled at the same
        /// moment; the Name properties of Ping and ReadStoryTask are built from UIDString.
        /// </summary>
        public ITaskExt(EventLogger logger)
        {
            m_Logger    = logger;
            this.UID    = TaskUIDMgr.GetUID;
        }

        #endregion

        #region Abstract Methods

        public abstract void Start();
        public abstract void Stop();

        #endregion
        #region Abstract Properties

        public abstract string URL { get; }
        public abstract string Name { get; }
        public abstract string Description { get; }

        #endregion

        #region Public Methods.

        /// <summary>
        /// The handler is stored before Start runs, so a completion that arrives at once still
        /// finds it. A second call replaces the first handler instead of adding to it.
        /// </summary>
        public void AsyncStart(EventHandler<TaskCompletedEventArgs<TaskResultType>> completionhandler)
        {
            m_CompletionHandler = completionhandler;
            this.Start();
        }

        #endregion

        #region Public Events

        public event EventHandler<TaskCompletedEventArgs<TaskResultType>> Completed;

        #endregion

        #region Public Virtual Methods.

        public virtual bool Begin()
        {
            m_StartedTime = System.DateTime.Now;

            return true;
        }
        /// <summary>
        /// If End runs without a prior Begin, m_StartedTime is still default(DateTime), and the
        /// logged duration is counted from year 1.
        /// </summary>
        public virtual void End(CompletionType type, string typedata)
        {
            m_Logger.LogInfo(string.Format("{0} took {1} ms to complete.", Name, (System.DateTime.Now - m_StartedTime).TotalMilliseconds));
        }

        /// <summary>
        /// This only detaches the AsyncStart callback; subscribers to Completed still receive a
        /// later OnComplete. Ping and ReadStoryTask override this without calling it, so their
        /// callback stays attached.
        /// </summary>
        public virtual void Cancel()
        {
            if (m_CompletionHandler != null)
            {
                m_CompletionHandler = null;
            }
        }

        #endregion

        #region Public Virtual Properties

        public virtual string PostData
        {
            get
            {
                return String.Empty;
            }
        }
    
        #endregion

        #region Public Properties

        public object Tag
        {
            get
            {
                return m_Tag;
            }
            set
            {
                m_Tag = value;
            }
        }

        public bool Began
        {
            get
            {
                return m_Began;
            }
            protected set
            {
                m_Began = value;
            }
        }
        #endregion

        #region Public ITask Properities

        public uint UID
        {
            get
            {
                return m_UID;
            }
            // Setting the UID also caches its text form, so Name and log lines read UIDString
            // without formatting the number again.
            set
            {
                m_UID = value;
                m_UIDString = value.ToString();
            }
        }

        public string UIDString
        {
            get
            {
                return m_UIDString;
            }
        }
        #endregion

        #region Protected (Hidden) Virtual Methods.
        /// <summary>
        /// It informs the Task's creator that the Complettion event has been occured
        /// </summary>
        protected virtual void OnComplete(TaskCompletedEventArgs<TaskResultType> e)
        {
            
            if (m_CompletionHandler != null)
            {
                // The AsyncStart callback is invoked before the public Completed event, so a
                // single-shot caller sees the result first.
                m_CompletionHandler(this, e);
            }

            if (Completed != null)
            {
                Completed(this, e);
            }
        }
        #endregion

        #region Members
        private UInt32                      m_UID;
        private string                      m_UIDString;
        private object                      m_Tag;
        private bool                        m_Began;
        private EventHandler<TaskCompletedEventArgs<TaskResultType>>  m_CompletionHandler;
        private System.DateTime             m_StartedTime;


        private EventLogger                 m_Logger;

        #endregion
    }
}
