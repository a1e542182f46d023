/*
 * Defines log severities and a base listener that filters messages by severity and formats them as
 * tab-separated lines. Subclasses supply the actual output through the protected
 * WriteLine(string).
 */
using System;
using System.Diagnostics;

namespace DorraNo.IxlaNex.NewsAPI.Extension
{
    [Flags]
    public enum EventType
    {
        Error = 1,
        Warning = 2,
        Info = 4,
        Verbose = 8
    }

    public abstract class EventListener
    {
        protected EventType EventType
        {
            get;
            private set;
        }

        protected bool IncludeTimestamp
        {
            get;
            private set;
        }

        protected abstract void WriteLine(string eventmsg);

        public EventListener(EventType events, bool timestamp)
        {
            EventType = events;
            IncludeTimestamp = timestamp;
        }

        public virtual void WriteLine(EventType type, string msg, StackFrame sf, string threadname, int threadid)
        {
            // Compares numeric values, not flag bits. A listener built with Info (4) passes Error
            // (1), Warning (2) and Info (4) but drops Verbose (8). The columns are the timestamp
            // if enabled, the caller's declaring type name, the severity, the thread id, the
            // message and the method name, all read from the given stack frame.
            if (this.EventType >= type)
            {
                if (IncludeTimestamp)
                {
                    WriteLine(String.Format("{0}\t{1}\t{2}\t{3}\t{4}\t{5}", DateTime.Now.ToString("yyyy-MM-dd hh:mm:ss.FFF"),
                        sf.GetMethod().ReflectedType.UnderlyingSystemType.Name,
                        type, threadid, msg, sf.GetMethod().Name));
                }
                else
                {
                    WriteLine(String.Format("{0}\t{1}\t{2}\t{3}\t{4}",
                        sf.GetMethod().ReflectedType.UnderlyingSystemType.Name,
                        type, threadid, msg, sf.GetMethod().Name));
                }
            }
            
            return;
        }
    }
}
