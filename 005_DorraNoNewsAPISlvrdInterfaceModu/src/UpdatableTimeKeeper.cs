/*
 * Remembers when Update was last called, starting from construction time, and returns that time
 * through LastUpdated. Reads and writes take the same lock, so every thread sees a consistent
 * value.
 */
using System;

namespace DorraNo.News.API.SlvrdInterfaceModule
{
    internal class UpdatableTimeKeeper
    {
        private Object m_Lock = new Object();
        private DateTime m_LastUpdatedTime = DateTime.Now;

        internal void Update()
        {
            lock (m_Lock)
            {
                m_LastUpdatedTime = DateTime.Now;
            }
        }

        internal DateTime LastUpdated
        {
            get
            {
                lock (m_Lock)
                {
                    return m_LastUpdatedTime;
                }
            }
        }
    }
}
