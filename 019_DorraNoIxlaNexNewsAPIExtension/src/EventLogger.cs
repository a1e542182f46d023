using System;
using System.Diagnostics;
using System.Threading;

namespace DorraNo.IxlaNex.NewsAPI.Extension
{
    /// <summary>
    /// Forwards log messages to an optional listener; nothing happens when disabled or without a
    /// listener.
    /// </summary>
    public class EventLogger
    {
        private EventListener m_Listener;
        private bool m_Enabled = true;

        public EventListener Listener
        {
            get
            {
                return m_Listener;
            }

            set
            {
                m_Listener = value;
            }
        }

        public bool Enabled
        {
            get
            {
                return m_Enabled;
            }

            set
            {
                m_Enabled = value;
            }
        }

        private void Log(EventType type, string msg)
        {
            if (Enabled && m_Listener != null)
            {
                // Skips two frames to reach the code that called the LogXxx method. This depends
                // on the exact call depth through Log and the LogXxx method, so adding a wrapper layer
                // shifts the reported caller.
                StackFrame callerFrame = new System.Diagnostics.StackFrame(2);
                // Listener failures are swallowed so logging never throws into the caller.
                try
                {
                    m_Listener.WriteLine(type, msg, callerFrame, Thread.CurrentThread.Name, Thread.CurrentThread.ManagedThreadId);
                }
                catch (Exception)
                {
                    //do nothing
                }
            }
        }

        public void LogError(string msg)
        {
            Log(EventType.Error, msg);
        }

        public void LogWarning(string msg)
        {
            Log(EventType.Warning, msg);
        }

        public void LogInfo(string msg)
        {
            Log(EventType.Info, msg);
        }

        public void LogVerbose(string msg)
        {
            Log(EventType.Verbose, msg);
        }
    }
}
