/*
 * Gives concrete tasks a shared lifecycle. Start enqueues the task on the TasksManager, Stop asks
 * the manager to cancel it, and Begin stamps the start time through the base before marking the
 * task as begun. Derived classes supply URL, Name, Description and End, and use the protected
 * session, manager and logger fields.
 */
using DorraNo.IxlaNex.NewsAPI.Extension;
namespace DorraNo.News.API.SlvrdInterfaceModule
{
    /// <summary>
    /// Task Abstract Class with Completed Event supported
    /// </summary>
    internal abstract class TaskExtBase<TaskResultType> : ITaskExt<TaskResultType>
    {
        #region Constructor
        public TaskExtBase(ISessionInfo sessionInfo, TasksManager taskmgr, EventLogger logger)
            : base(logger)
        {
            m_SessionInfo = sessionInfo;
            m_TaskMgr   = taskmgr;
            m_Logger    = logger;
        }
        #endregion

        #region Public Abstract Method Overrides.
        public override void Start()
        {
            m_Logger.LogVerbose("Starting.");
            m_TaskMgr.Enqueue(this);
            m_Logger.LogVerbose("Started.");
        }
        public override void Stop()
        {
            m_Logger.LogVerbose("Stopping.");
            m_TaskMgr.Cancel(this);
            m_Logger.LogVerbose("Stopped.");
        }
        #endregion

        #region Public Virtual Method Overrides.
        public override bool Begin()
        {
            // The base call must stay first, since it records the time that End measures from.
            base.Begin();
            m_Logger.LogVerbose("Begin() is invoked.");
            Began = true;

            return true;
        }
        #endregion

        #region Members
        protected ISessionInfo  m_SessionInfo;
        protected TasksManager  m_TaskMgr;
        protected EventLogger   m_Logger;
        #endregion
    }
}
