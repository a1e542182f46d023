/*
 * Holds session values fixed at construction: the session id, server host and port, profile
 * allowance, ping interval and request protocol. It also records the local time at which the
 * object was created. Nothing changes any of these afterwards.
 */
using System;

namespace DorraNo.News.API.SlvrdInterfaceModule
{
    /// <summary>
    /// Data which is set during the session initializaion and is immutable
    /// </summary>
    internal class SessionInfo : ISessionInfo
    {

        #region Constructors

        /// <summary>
        /// port may be null or empty, and Ping then leaves the port out of the URL it builds.
        /// StartedTime is read from the local clock at this moment.
        /// </summary>
        public SessionInfo(string sid, string host, string port, uint profilesAllowed, System.TimeSpan pinginterval, string requestprotocol)
        {
            m_SessionID         = sid;
            m_HostName          = host;
            m_HostPort          = port;
            m_ProfilesAllowed   = profilesAllowed;
            m_PingInterval      = pinginterval;
            m_RequestProtocol   = requestprotocol;
            m_StartedTime       = System.DateTime.Now;
        }

#endregion

        #region Members
        private string          m_SessionID;
        private string          m_HostName;
        private string          m_HostPort;
        private System.DateTime m_StartedTime;
        private uint            m_ProfilesAllowed;
        private System.TimeSpan m_PingInterval;

        private string          m_RequestProtocol;


#endregion

        #region Properties

        public string  SessionID
        {
            get
            {
                return m_SessionID;
            }
        }

        public string  ServerHostName
        {
            get
            {
                return m_HostName;
            }
        }

        public string  ServerPort
        {
            get
            {
                return m_HostPort;
            }
        }

        public uint ProfilesAllowed
        {
            get
            {
                return m_ProfilesAllowed;
            }
        }


        public System.TimeSpan PingInterval
        {
            get
            {
                return m_PingInterval;
            }
        }


        /// <summary>
        /// Returns the stored ping interval, so the expected heartbeat spacing always equals the
        /// ping spacing.
        /// </summary>
        public System.TimeSpan StreamingHeartBeatExpectedInterval
        {
            get
            {
                return m_PingInterval;
            }
        }

        public string RequestProtocol
        {
            get
            {
                return m_RequestProtocol;
            }
        }

        public System.DateTime StartedTime
        {
            get
            {
                return m_StartedTime;
            }
        }

        #endregion
    }
}
