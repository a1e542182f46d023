/*
 * Filters log events and hands those that pass to an optional listener as LogInfo entries stamped
 * with the session ID and the calling thread. Logging starts enabled at LogLevel.Error, and
 * Enabled, LogLvl and Listener can be changed at any time. The four level helpers only fix the
 * level before calling Log.
 */
using System;
using System.Threading;
using System.Runtime.CompilerServices;


namespace DorraNo.IxlaNex.API.News
{
    /// <summary>
    /// An object that log events for purpose of debugging.
    /// </summary>
    /// <remarks>
    /// A logger could have a listener, and a client could control what events are enabled.
    /// </remarks>
    internal class EventLogger : IEventLoggerConfig, IEventLogger
    {
        /// <summary>
        /// A constructor.
        /// </summary>
        /// <param name="sessionID">a session ID to identifier this logger</param>
        internal EventLogger(int sessionID)
        {
            // The session ID is copied into every entry this logger produces.
            m_SessionID = sessionID;
        }

        /// <summary>
        /// Hook up a listener to accept events and log them
        /// </summary>
        public IEventListener Listener
        {
            get { return m_Listener; }
            // Leaving this null makes Log drop every event.
            set { m_Listener = value; }
        }
        /// <summary>
        /// Check if this logger is enabled
        /// </summary>
        public bool Enabled
        {
            get { return m_Enabled; }
            // Turning this off drops every event regardless of its level.
            set { m_Enabled = value; }
        }

        /// <summary>
        /// The level of logging process to do
        /// </summary>
        /// <remarks>
        /// The level is defined based on the scale.
        /// Error(even) > Warning > Info > Verbose
        /// Default is LogLevel.Error;
        /// </remarks>
        public LogLevel LogLvl
        {
            get { return m_LogLevel; }
            // Log compares this value numerically with each event's level, so the numeric order of
            // LogLevel decides which levels pass.
            set { m_LogLevel = value; }
        }

        /// <summary>
        /// log an event with specified log level
        /// </summary>
        /// <param name="moduleID">The ID of the module that caller want to log with.</param>
        /// <param name="level">The LogLevel this event stand for.</param>
        /// <param name="msg">The message that is to be log.</param>
        public void Log(ModuleLogID moduleID, LogLevel level, string msg)
        {
            // log the events if we can.
            if ((Enabled == true)
                && (m_LogLevel >= level)
                && (m_Listener != null))
            {
                // An event is written only if logging is enabled, a listener is set and the
                // configured level's value is at least the event's. Listener exceptions are
                // swallowed, so a failing listener never makes Log throw.
                try
                {
                    // The thread ID is taken here, on the caller's thread, before the listener
                    // runs.
                    m_Listener.WriteLine(new LogInfo(moduleID, level, Thread.CurrentThread.ManagedThreadId, msg, m_SessionID));
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// log an Error event
        /// </summary>
        /// <param name="moduleID">The ID of the module that caller want to log with.</param>
        /// <param name="msg">The message that is to be log.</param>
        public void LogError(ModuleLogID moduleID, string msg)
        {
            Log(moduleID, LogLevel.Error, msg);
        }

        /// <summary>
        /// log an warning event
        /// </summary>
        /// <param name="moduleID">The ID of the module that caller want to log with.</param>
        /// <param name="msg">The message that is to be log.</param>
        public void LogWarning(ModuleLogID moduleID, string msg)
        {
            Log(moduleID, LogLevel.Warning, msg);
        }

        /// <summary>
        /// log an Info event
        /// </summary>
        /// <param name="moduleID">The ID of the module that caller want to log with.</param>
        /// <param name="msg">The message that is to be log.</param>
        public void LogInfo(ModuleLogID moduleID, string msg)
        {
            Log(moduleID, LogLevel.Info, msg);
        }

        /// <summary>
        /// log an Verbose event
        /// </summary>
        /// <param name="moduleID">The ID of the module that caller want to log with.</param>
        /// <param name="msg">The message that is to be log.</param>
        public void LogVerbose(ModuleLogID moduleID, string msg)
        {
            Log(moduleID, LogLevel.Verbose, msg);
        }

        #region Private/Protected Fields
        private IEventListener m_Listener;
        private int m_SessionID;

        private bool m_Enabled = true;
        private LogLevel m_LogLevel = LogLevel.Error;
        #endregion

    }
}
