/*
 * Opens a plain TCP connection to a named server asynchronously and reports the outcome through
 * the Completed event. ConnectAsyn runs on a MyThreadPool work item. Under m_SyncObject it
 * resolves the host name, takes the first address returned, creates a socket of that address
 * family and starts BeginConnect. Cancel and the connect callback take the same lock. The callback
 * compares its socket with m_Socket so that a cancelled attempt is not reported twice. Every
 * result, whether Error, Canceled or Connected, goes through OnCompleted with the caller's token.
 */
using System;
using System.Net;
using System.Net.Sockets;

namespace DorraNo.IxlaNex.API.News
{
    internal class DirectConnector : INetworkConnector
    {
        internal DirectConnector(string server, int port, IEventLogger logger)
        {
            m_Server = server;
            m_Port = port;
            m_Logger = logger;
        }

        #region INetworkConnector Members

        public void ConnectAsyn(object userToken)
        {
            MyThreadPool.LongLiveThreadExecute(state => 
            {
                lock (m_SyncObject)
                {
                    // Clearing the socket first means a Cancel that gets the lock before the new
                    // socket exists finds nothing to close and reports nothing.
                    m_Socket = null;
                    m_UserToken = userToken;

                    try
                    {
                        //First, we need to get the IP
                        m_Logger.LogInfo(ModuleLogID.NetworkConnector, "Get host:" + m_Server);
                        IPHostEntry ipObj = Dns.GetHostEntry(m_Server);
                        if (ipObj.AddressList.Length != 0)
                        {
                            m_Logger.LogInfo(ModuleLogID.NetworkConnector, "Found host with IP:" + ipObj.AddressList[0].ToString());
                            // The first address is used whatever its family. The socket below is
                            // created with that same family, so an IPv6 result still gets a
                            // matching socket.
                            m_EndPoint = new IPEndPoint(ipObj.AddressList[0], m_Port);
                        }
                    }
                    catch (Exception)
                    {/* Failed to find the host */}

                    // Lookup exceptions are swallowed above and come out here as a single Error
                    // completion that names the server.
                    if (m_EndPoint == null)
                    {
                        //We failed to find anything
                        string msg = string.Format("Failed to find [{0}].", m_Server);

                        m_Logger.LogError(ModuleLogID.Error, msg);
                        m_Logger.LogInfo(ModuleLogID.NetworkConnector, msg);

                        OnCompleted(new NetworkConnectorCompletionEventArgs(NetworkConnectionStatus.Error, msg, null, userToken));
                        return;
                    }


                    try
                    {
                        //Create our socket
                        m_Socket = new Socket(m_EndPoint.AddressFamily, SocketType.Stream, ProtocolType.Tcp);
                        // The socket itself is passed as the async state, which OnConnectCompleted
                        // checks against m_Socket.
                        m_Socket.BeginConnect(m_EndPoint, OnConnectCompleted, m_Socket);
                    }
                    catch (Exception)
                    {
                        string msg = string.Format("Failed to connect to [{0}:{1}].", m_EndPoint.Address.ToString(), m_Port);

                        m_Logger.LogError(ModuleLogID.Error, msg);
                        m_Logger.LogInfo(ModuleLogID.NetworkConnector, msg);

                        OnCompleted(new NetworkConnectorCompletionEventArgs(NetworkConnectionStatus.Error, msg, null, userToken));
                        return;
                    }
                }
            });
        }

        /// <summary>
        /// Closes and drops whatever socket is held, including one already reported as Connected,
        /// and raises Canceled with the stored token. If no socket is held it does nothing.
        /// </summary>
        public void Cancel()
        {
            lock (m_SyncObject)
            {
                if ((m_Socket != null))
                {
                    //Time to close it
                    m_Logger.LogInfo(ModuleLogID.NetworkConnector, "Cancelled.");

                    m_Socket.Close();
                    m_Socket = null;

                    OnCompleted(new NetworkConnectorCompletionEventArgs(NetworkConnectionStatus.Canceled, "Canceled.", null, m_UserToken));
                }
            }
        }

        public event EventHandler<NetworkConnectorCompletionEventArgs> Completed;
        private void OnCompleted(NetworkConnectorCompletionEventArgs e)
        {
            // Copying the delegate first keeps a handler that unsubscribes after the null check
            // from causing a null call. Handlers are then started through MyThreadPool instead of
            // inline under the caller's lock.
            EventHandler<NetworkConnectorCompletionEventArgs> copy = Completed;
            if (copy != null)
                MyThreadPool.LongLiveThreadExecute(s => copy(this, e));
        }

        #endregion

        private void OnConnectCompleted(IAsyncResult ar)
        {
            lock (m_SyncObject)
            {
                //The receiver can had been closed right after the receive is posted.
                //The async state is used to check if the connection has been closed already.

                if (ar.AsyncState != m_Socket)
                {
                    // After Cancel, m_Socket is null, and after a new ConnectAsyn it is a
                    // different socket; either way this completion is dropped without an event.
                    m_Logger.LogInfo(ModuleLogID.NetworkConnector, "Connect completed, but cancelled");
                    return;
                }

                try
                {
                    // EndConnect rethrows the connect failure. A SocketException adds its
                    // SocketErrorCode to the message, and other exceptions get the plain text.
                    m_Socket.EndConnect(ar);
                }
                catch (Exception e)
                {
                    string msg;

                    if (e is SocketException)
                        msg = string.Format("Failed to connect to [{0}:{1}] - {2}.", m_EndPoint.Address.ToString(), m_Port, ((SocketException)e).SocketErrorCode);
                    else
                        msg = string.Format("Failed to connect to [{0}:{1}].", m_EndPoint.Address.ToString(), m_Port);

                    m_Logger.LogError(ModuleLogID.Error, msg);
                    m_Logger.LogInfo(ModuleLogID.NetworkConnector, msg);

                    m_Socket = null;
                    OnCompleted(new NetworkConnectorCompletionEventArgs(NetworkConnectionStatus.Error, msg, null, m_UserToken));
                    return;
                }

                m_Logger.LogInfo(ModuleLogID.NetworkConnector, string.Format("Conencted to [{0}:{1}].", m_EndPoint.Address.ToString(), m_Port));
                OnCompleted(new NetworkConnectorCompletionEventArgs(NetworkConnectionStatus.Connected, "Connected.", m_Socket, m_UserToken));
            }
        }

        private object m_SyncObject = new Object();
        private string m_Server;
        private int m_Port;
        private object m_UserToken;
        private IEventLogger m_Logger;
        private Socket m_Socket;
        private IPEndPoint m_EndPoint;
    }
}
