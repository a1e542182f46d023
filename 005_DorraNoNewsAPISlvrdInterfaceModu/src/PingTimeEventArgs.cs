/*
 * Carries how long one ping round took, from creating the Ping to handling its outcome, to
 * PingCompleted subscribers.
 */
using System;

namespace DorraNo.News.API.SlvrdInterfaceModule
{
    internal class PingTimeEventArgs : System.EventArgs
    {
        System.TimeSpan m_Elapsed;

        internal PingTimeEventArgs(System.TimeSpan elapsed)
        {
            m_Elapsed = elapsed;
        }

        internal System.TimeSpan Elapsed
        {
            get
            {
                return m_Elapsed;
            }
        }
    }
}
