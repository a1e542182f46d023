/*
 * Opens a TCP connection to the server through an HTTP proxy and reports the outcome through
 * Completed. ConnectAsyn resolves the proxy host on a MyThreadPool work item and starts
 * BeginConnect to it. OnConnectCompleted then, still holding m_SyncObject, calls SendMessage,
 * which writes a CONNECT request and passes on to ReceiveMessage to read the proxy's reply with
 * blocking reads. Only a status line containing 200 leads to a Connected completion that carries
 * the socket, which from then on carries the tunnelled stream to ServerName:ServerPort. An
 * AsyncContext holding the socket lets a late callback see that its socket was replaced.
 */
using System;
using System.Linq;
using System.Text;
using System.Net;
using System.Net.Sockets;
using System.IO;


namespace DorraNo.IxlaNex.API.News
{
    internal class HttpProxyConnector : INetworkConnector
    {
        internal HttpProxyConnector(ConnectionInfo cxnInfo, IEventLogger logger)
        {
            m_CxnInfo = cxnInfo;
            m_Logger = logger;
        }

        #region INetworkConnector Members

        public void ConnectAsyn(object userToken)
        {
            MyThreadPool.LongLiveThreadExecute(state => 
            {
                lock (m_SyncObject)
                {
                    //First, we need to get the IP (through HTTP Proxy)
                    m_Logger.LogInfo(ModuleLogID.NetworkConnector, "Get host:" + m_CxnInfo.ProxyServerName);

                    try
                    {
                        // Only the proxy host is resolved here; the target ServerName travels
                        // inside the CONNECT request for the proxy to reach.
                        IPHostEntry ipObj = Dns.GetHostEntry(m_CxnInfo.ProxyServerName);
                        // The first IPv4 address is used, because the socket is IPv4 only.
                        IPAddress ipv4 = ipObj.AddressList.FirstOrDefault(a => a.AddressFamily == AddressFamily.InterNetwork);
                        if (ipv4 != null)
                        {
                            m_Logger.LogInfo(ModuleLogID.NetworkConnector, "Found host with IP:" + ipv4.ToString());
                            // Int32.Parse of ProxyServerPort sits inside the try, so a non-numeric
                            // port throws here and this call assigns no endpoint.
                            m_ProxyEndPoint = new IPEndPoint(ipv4, Int32.Parse(m_CxnInfo.ProxyServerPort));
                        }
                    }
                    catch (Exception)
                    {/*Failed to find*/}

                    if (m_ProxyEndPoint == null)
                    {
                        //We failed to find anything
                        string msg = string.Format("Failed to find [{0}].", m_CxnInfo.ProxyServerName);

                        m_Logger.LogInfo(ModuleLogID.NetworkConnector, msg);
                        m_Logger.LogError(ModuleLogID.Error, msg);

                        OnCompleted(new NetworkConnectorCompletionEventArgs(NetworkConnectionStatus.Error, msg, null, userToken));
                        return;
                    }

                    //Create our socket
                    m_Socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                    // The token is stored only once a socket exists; the earlier error path passes
                    // the argument directly.
                    m_UserToken = userToken;
                    // The AsyncContext records this socket so that OnConnectCompleted can compare
                    // it with m_Socket when the callback runs.
                    m_Socket.BeginConnect(m_ProxyEndPoint, OnConnectCompleted, new AsyncContext(this, m_Socket));
                }
            });
        }

        /// <summary>
        /// Closes and drops the held socket at whatever stage it is, then raises Canceled.
        /// OnConnectCompleted keeps the lock through the whole proxy exchange, so a Cancel issued
        /// during it waits until the exchange ends.
        /// </summary>
        public void Cancel()
        {
            lock (m_SyncObject)
            {
                if (m_Socket != null)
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
            EventHandler<NetworkConnectorCompletionEventArgs> copy = Completed;
            // The copy keeps a handler removed after the null check from causing a null call.
            // Handlers are started through MyThreadPool instead of inline.
            if (copy != null)
                MyThreadPool.LongLiveThreadExecute(s => copy(this, e));
        }

        /// <summary>
        /// Returns the current socket without taking the lock; it is null after Cancel or after any
        /// failure path.
        /// </summary>
        public Socket Connector { get { return m_Socket; } }

        #endregion

        /// <summary>
        /// Builds an HTTP/1.0 CONNECT request naming ServerName:ServerPort, with fixed headers, a
        /// Host header, an optional Basic Proxy-Authorization line and a closing blank line. For
        /// host h and port p the first line is "CONNECT h:p HTTP/1.0". ASCII encoding turns any
        /// non-ASCII character into '?'.
        /// </summary>
        private byte[] HTTPProxyRequestMessage()
        {
            StringBuilder request = new StringBuilder(256);

            request.Append("CONNECT ");
            request.Append(m_CxnInfo.ServerName + ":" + m_CxnInfo.ServerPort);
            request.Append(" HTTP/1.0\r\n");
            request.Append("Accept: */*\r\n");
            request.Append("Accept-Language: en-us\r\n");
            request.Append(string.Format("User-Agent: {0}\r\n", APIInfo.Name));
            request.Append("Host: ");
            request.Append(m_CxnInfo.ServerName);
            request.Append("\r\n");
            request.Append("Pragma: No-Cache\r\n");
            request.Append("Proxy-Connection: Keep-Alive\r\n");

            string userpass;
            if (UserPassBase64(out userpass))
            {
                request.Append("Proxy-Authorization: Basic ");
                request.Append(userpass);
                request.Append("\r\n");
            }

            // The empty line ends the header block, and the proxy waits for it before answering.
            request.Append("\r\n");

            return Encoding.ASCII.GetBytes(request.ToString());
        }

        /// <summary>
        /// Returns false only when both the proxy name and the password are null or empty. If just
        /// one is set, the header is still sent; for example, user "a" with password "b" gives
        /// "a:b", which is "YTpi" in Base64.
        /// </summary>
        private bool UserPassBase64(out string userpass)
        {
            userpass = string.Empty;

            if (string.IsNullOrEmpty(m_CxnInfo.ProxyUserName) && string.IsNullOrEmpty(m_CxnInfo.ProxyPassword))
                return false;

            byte[] b = Encoding.ASCII.GetBytes(m_CxnInfo.ProxyUserName + ":" + m_CxnInfo.ProxyPassword);
            userpass = Convert.ToBase64String(b);

            return true;
        }

        private void SendMessage()
        {
            try
            {
                byte[] message = HTTPProxyRequestMessage();

                m_Logger.LogInfo(ModuleLogID.NetworkConnector, "Sending: CONNECT " + m_CxnInfo.ServerName + ":" + m_CxnInfo.ServerPort);

                // A blocking send on the worker thread; any exception from building or sending the
                // request ends in the catch below as an Error completion.
                m_Socket.Send(message);

                m_Logger.LogInfo(ModuleLogID.NetworkConnector, string.Format("Proxy connect message sent."));

                ReceiveMessage();
            }
            catch(Exception)
            {
                string msg = string.Format("Failed to connect to [{0}:{1}].", m_CxnInfo.ServerName, m_CxnInfo.ServerPort);

                m_Logger.LogError(ModuleLogID.Error, msg);
                m_Logger.LogInfo(ModuleLogID.NetworkConnector, msg);

                m_Socket = null;
                OnCompleted(new NetworkConnectorCompletionEventArgs(NetworkConnectionStatus.Error, msg, null, m_UserToken));
            }
        }

        private void ReceiveMessage()
        {
            try
            {
                // Passing false keeps the stream from owning the socket that is later handed out
                // in the Connected result.
                NetworkStream inputstream = new NetworkStream(m_Socket, false);
                // Reading byte by byte leaves any bytes after the proxy headers unread in the
                // socket, for whoever uses the tunnel next.
                string responseline = ReadLineUnbuffered(inputstream);

                m_Logger.LogInfo(ModuleLogID.NetworkConnector, "Response:" + responseline);

                if (responseline == null)
                {
                    string msg = "Proxy tunnelling responded with no answer.";

                    m_Logger.LogError(ModuleLogID.Error, msg);
                    m_Logger.LogInfo(ModuleLogID.NetworkConnector, msg);

                    m_Socket = null;
                    OnCompleted(new NetworkConnectorCompletionEventArgs(NetworkConnectionStatus.Error, "Proxy tunnelling responded with no answer.", null, m_UserToken));
                    return;
                }

                // The checks are substring matches on the whole status line, in this order. A line
                // containing 407 is an authentication failure. Otherwise any line containing 200,
                // such as "HTTP/1.0 200 Connection established", counts as success.
                if (responseline.Contains("407"))
                {
                    string msg = "Proxy tunnelling requires authentication:" + responseline;

                    m_Logger.LogError(ModuleLogID.Error, msg);
                    m_Logger.LogInfo(ModuleLogID.NetworkConnector, msg);

                    m_Socket = null;
                    OnCompleted(new NetworkConnectorCompletionEventArgs(NetworkConnectionStatus.Error, "Proxy tunnelling requires authentication.", null, m_UserToken));
                    return;
                }

                if (!responseline.Contains("200"))
                {
                    string msg = string.Format("Failed to connect to [{0}:{1}].", m_CxnInfo.ServerName, m_CxnInfo.ServerPort);

                    m_Logger.LogError(ModuleLogID.Error, msg);
                    m_Logger.LogInfo(ModuleLogID.NetworkConnector, msg);

                    m_Socket = null;
                    OnCompleted(new NetworkConnectorCompletionEventArgs(NetworkConnectionStatus.Error, msg, null, m_UserToken));
                    return;
                }

                //send is accepted, trash the rest of the messages
                do
                {
                    // Skips the remaining header lines up to the empty line, or up to end of
                    // stream, where ReadLineUnbuffered returns null.
                    responseline = ReadLineUnbuffered(inputstream);
                }
                while (!string.IsNullOrEmpty(responseline));

                m_Logger.LogInfo(ModuleLogID.NetworkConnector, string.Format("Conencted to [{0}:{1}] through [{2}:{3}].",
                                    m_CxnInfo.ServerName, m_CxnInfo.ServerPort,
                                    m_ProxyEndPoint.Address, m_ProxyEndPoint.Port));

                // Only here is the socket handed out; every failure path above clears m_Socket and
                // passes null.
                OnCompleted(new NetworkConnectorCompletionEventArgs(NetworkConnectionStatus.Connected, "Connected.", m_Socket, m_UserToken));
            }
            catch (Exception)
            {
                m_Socket = null;
                OnCompleted(new NetworkConnectorCompletionEventArgs(NetworkConnectionStatus.Error, string.Format("Failed to connect to [{0}:{1}] through [{2}:{3}].",
                                    m_CxnInfo.ServerName, m_CxnInfo.ServerPort,
                                    m_ProxyEndPoint.Address, m_ProxyEndPoint.Port), null, m_UserToken));
            }
        }

        /// <summary>
        /// Returns each byte up to a newline as one character, without the newline and any trailing
        /// '\r'. "HTTP/1.0 200 OK\r\n" gives "HTTP/1.0 200 OK", and "\r\n" gives an empty string.
        /// At end of stream it returns the partial line, or null if no byte was read.
        /// </summary>
        private static string ReadLineUnbuffered(Stream stream)
        {
            StringBuilder line = new StringBuilder();
            int b;
            while ((b = stream.ReadByte()) != -1)
            {
                if (b == '\n')
                    return line.ToString().TrimEnd('\r');
                line.Append((char)b);
            }
            return line.Length == 0 ? null : line.ToString();
        }

        private void OnConnectCompleted(IAsyncResult ar)
        {
            lock (m_SyncObject)
            {
                //The receiver can had been closed right after the receive is posted.
                //The async context is used to check if the connection has been closed already.
                AsyncContext context = (AsyncContext)ar.AsyncState;
                // A socket that differs from m_Socket was cancelled or replaced, so its completion
                // is dropped without an event.
                if (context.OperatingSocket != m_Socket)
                {
                    return;
                }

                try
                {
                    // EndConnect rethrows a failed TCP connect to the proxy, and the message then
                    // includes the SocketErrorCode when there is one.
                    m_Socket.EndConnect(ar);
                }
                catch (Exception e)
                {
                    string msg;

                    if (e is SocketException)
                        msg = string.Format("Failed to connect to [{0}:{1}] through [{2}:{3}] - {4}.",
                            m_CxnInfo.ServerName, m_CxnInfo.ServerPort,
                            m_ProxyEndPoint.Address, m_ProxyEndPoint.Port,
                            ((SocketException)e).SocketErrorCode);
                    else
                        msg = string.Format("Failed to connect to [{0}:{1}] through [{2}:{3}].",
                            m_CxnInfo.ServerName, m_CxnInfo.ServerPort,
                            m_ProxyEndPoint.Address, m_ProxyEndPoint.Port);

                    m_Logger.LogError(ModuleLogID.Error, msg);
                    m_Logger.LogInfo(ModuleLogID.NetworkConnector, msg);

                    m_Socket = null;
                    OnCompleted(new NetworkConnectorCompletionEventArgs(NetworkConnectionStatus.Error, msg, null, m_UserToken));
                    return;
                }

                m_Logger.LogInfo(ModuleLogID.NetworkConnector, string.Format("Conencted to [{0}:{1}] through [{2}:{3}].",
                                    m_CxnInfo.ServerName, m_CxnInfo.ServerPort, 
                                    m_ProxyEndPoint.Address, m_ProxyEndPoint.Port));

                // Runs the whole CONNECT exchange synchronously while m_SyncObject is still held,
                // so no Cancel can interleave with it.
                SendMessage();
            }
        }

        private object m_SyncObject = new Object();
        private IEventLogger m_Logger;
        private Socket m_Socket;
        private ConnectionInfo m_CxnInfo;
        private IPEndPoint m_ProxyEndPoint;
        private object m_UserToken;
    }
}
