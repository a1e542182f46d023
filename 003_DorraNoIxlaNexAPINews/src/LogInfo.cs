/*
 * Holds one immutable log entry: the module, level, calling thread, message and session ID that
 * EventLogger passes in, plus a local timestamp taken at construction. The constructor is
 * internal, so entries are created only inside this assembly, and every property is read-only.
 */
using System;


namespace DorraNo.IxlaNex.API.News
{
    /// <summary>
    /// An object for log entry.
    /// </summary>
    public class LogInfo
    {
        /// <summary>
        /// A constructor.
        /// </summary>
        /// <param name="moduleID">The ID of the module that make this log entry.</param>
        /// <param name="level">The log level.</param>
        /// <param name="threadID">The thread id that call the log.</param>
        /// <param name="msg">The message of the log.</param>
        /// <param name="sessionID">The session id specified for the EventLogger.</param>
        internal LogInfo(ModuleLogID moduleID, LogLevel level, int threadID, string msg, int sessionID)
        {
            // DateTime.Now gives local time at the moment EventLogger built the entry, before the
            // listener writes it, so a slow listener does not shift the timestamp.
            m_DateTime = DateTime.Now;

            m_ModuleID = moduleID;
            m_LogLvl = level;
            // Supplied by EventLogger from the thread that called Log, not read here.
            m_ThreadID = threadID;
            m_Msg = msg;
            m_SessionID = sessionID;
        }

        /// <summary>
        /// The ModuleID for this event.
        /// </summary>
        public ModuleLogID ModuleID
        {
            get { return m_ModuleID; }
        }

        /// <summary>
        /// The log level for this event.
        /// </summary>
        public LogLevel LogLvl
        {
            get { return m_LogLvl; }
        }

        /// <summary>
        /// The thread ID for this event.
        /// </summary>
        public int ThreadID
        {
            get { return m_ThreadID; }
        }

        /// <summary>
        /// The message for this event.
        /// </summary>
        public string Message
        {
            get { return m_Msg; }
        }

        /// <summary>
        /// The timestamp of this log event.
        /// </summary>
        public DateTime TimeStamp
        {
            get { return m_DateTime; }
        }

        /// <summary>
        /// The session ID of the EventLogger.
        /// </summary>
        public int SessionID
        {
            get { return m_SessionID; }
        }

        private ModuleLogID m_ModuleID;
        private LogLevel m_LogLvl;
        private int m_ThreadID;
        private string m_Msg;
        private DateTime m_DateTime;
        private int m_SessionID;
    }
}
