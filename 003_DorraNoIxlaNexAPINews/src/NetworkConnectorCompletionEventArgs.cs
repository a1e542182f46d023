/*
 * Carries one outcome of a network connector to Completed handlers: its status, log text, the
 * caller's token and the socket.
 */
using System;
using System.Net.Sockets;

namespace DorraNo.IxlaNex.API.News
{
    internal class NetworkConnectorCompletionEventArgs : EventArgs
    {
        internal NetworkConnectorCompletionEventArgs(NetworkConnectionStatus status, string msg, Socket socket, object usertoken)
        {
            m_Status = status;
            m_Msg = msg;
            m_Socket = socket;
            m_UserToken = usertoken;
        }

        internal NetworkConnectionStatus Status { get { return m_Status; } }
        internal string Message { get { return m_Msg; } }
        internal object UserToken { get { return m_UserToken; } }
        /// <summary>
        /// In DirectConnector and HttpProxyConnector this socket is non-null only with status
        /// Connected; Error and Canceled pass null.
        /// </summary>
        internal Socket Connector { get { return m_Socket; } }

        private NetworkConnectionStatus m_Status;
        private string m_Msg;
        private object m_UserToken;
        private Socket m_Socket;
    }
}
