/*
 * Pairs an owner with the socket an async connect was started on, so the callback can detect a
 * replaced or cancelled socket.
 */
using System.Net.Sockets;

namespace DorraNo.IxlaNex.API.News
{
    internal class AsyncContext
    {
        public AsyncContext(object owner, Socket socket)
        {
            m_Owner = owner;
            m_Socket = socket;
        }

        public object Owner { get { return m_Owner; } }
        public Socket OperatingSocket { get { return m_Socket; } }

        private object m_Owner;
        private Socket m_Socket;
    }
}
