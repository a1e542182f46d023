/*
 * Forwards polling-library log events to the shared EventLogger, choosing the logger method by
 * event type.
 */
using System.Diagnostics;
namespace DorraNo.IxlaNex.NewsAPI.Extension
{
    internal class PollingEventListener : EventListener
    {
        private EventLogger m_Logger;

        /// <summary>
        /// The events and timestamp arguments configure the base EventListener, while m_Logger
        /// receives the messages.
        /// </summary>
        public PollingEventListener(EventType events, bool timestamp, EventLogger logger) 
            : base(events, timestamp) 
        {
            m_Logger = logger;
        }

        /// <summary>
        /// Formatted lines are not used: the typed overload below hands every event to the logger.
        /// </summary>
        protected override void WriteLine(string eventmsg)
        {
            m_Logger.LogInfo(eventmsg);
        }

        /// <summary>
        /// Error, Warning, Info and Verbose map to the logger method of the same name; any other
        /// type is dropped. The stack frame, thread name and id are not logged.
        /// </summary>
        public override void WriteLine(EventType type, string msg, System.Diagnostics.StackFrame sf, string threadname, int threadid)
        {
            if (EventType.Error == type)
            {
                m_Logger.LogError(msg);
            }
            else if (EventType.Warning == type)
            {
                m_Logger.LogWarning(msg);
            }
            else if (EventType.Info == type)
            {
                m_Logger.LogInfo(msg);
            }
            else if (EventType.Verbose == type)
            {
                m_Logger.LogVerbose(msg);
            }
        }
    }
}
