/*
 * Carries what a PingService failure handler receives: the error text, the user token that was
 * passed to Start, and the InternalSyncObject that was given to the service's constructor. This
 * returns the caller's own context to the handler together with the reason the pinging stopped.
 */
using System;

namespace DorraNo.News.API.SlvrdInterfaceModule
{
    internal class PingFailedEventArgs : System.EventArgs
    {
        private string              m_ErrorMessage;
        private object              m_UserToken;
        private InternalSyncObject  m_InternalSyncObject;

        public PingFailedEventArgs(string errmsg, object userToken, InternalSyncObject internalSyncObject)
        {
            m_ErrorMessage = errmsg;
            m_UserToken = userToken;
            m_InternalSyncObject = internalSyncObject;
        }

        public string  ErrorMessage
        {
            get
            {
                return m_ErrorMessage;
            }
        }

        public object  UserToken
        {
            get
            {
                return m_UserToken;
            }
        }

        public InternalSyncObject SyncObject
        {
            get
            {
                return m_InternalSyncObject;
            }
        }
    }
}
