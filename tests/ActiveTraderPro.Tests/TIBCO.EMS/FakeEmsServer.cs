/*
 * Plays the EMS server side of one client connection on a loopback port. The constructor starts
 * listening and starts a background thread running Serve. Serve accepts a single client, answers
 * the 12-byte handshake, then reads length-prefixed frames and passes each to Handle. Handle
 * records the request under its type code, wakes any WaitFor caller and writes a reply when the
 * frame has a request id. Push writes a delivery frame from the test thread on the same stream;
 * both writers lock the instance so their frames do not interleave. Dispose ends the thread by
 * closing the listener and the stream.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using TIBCO.EMS;

namespace ActiveTraderPro.Tests.Ems
{
    /// <summary>
    /// Test stand-in for the EMS server on 127.0.0.1: does the connect handshake, answers every
    /// request with a success reply (adding the ids the client needs), records the requests and can
    /// push a message to a consumer. Frames are read and built with the client's own encoding
    /// (Tibems.CreateFromBytes / GetAsBytes).
    /// </summary>
    internal sealed class FakeEmsServer : IDisposable
    {
        /// <summary>
        /// The ids handed out in the session and consumer create replies; tests compare against
        /// them.
        /// </summary>
        internal const long SessionId = 3;
        internal const long ConsumerId = 5;

        private readonly TcpListener _listener = new TcpListener(IPAddress.Loopback, 0);
        /// <summary>
        /// Every request in arrival order with its type code; guarded by locking the list, which is
        /// also the monitor WaitFor waits on.
        /// </summary>
        private readonly List<KeyValuePair<int, Message>> _requests = new List<KeyValuePair<int, Message>>();
        /// <summary>
        /// Set by Serve once a client connects; Push and Handle both write to it.
        /// </summary>
        private NetworkStream _client;

        internal FakeEmsServer()
        {
            _listener.Start();
            // Background, so a thread still blocked in Accept or Read does not keep the test
            // process alive.
            new Thread(Serve) { IsBackground = true }.Start();
        }

        internal int Port { get { return ((IPEndPoint)_listener.LocalEndpoint).Port; } }

        internal string Url { get { return "tcp://127.0.0.1:" + Port; } }

        /// <summary>Waits for a request of the given protocol type (Message.Type codes).</summary>
        internal Message WaitFor(int type, Func<Message, bool> match = null)
        {
            // One deadline covers the whole wait, so wake-ups for non-matching requests do not
            // extend it.
            DateTime until = DateTime.UtcNow.AddSeconds(10);
            lock (_requests)
            {
                while (true)
                {
                    // Scans from the start on every wake-up, so the oldest matching request is
                    // returned and repeated calls with the same arguments return the same message.
                    foreach (var r in _requests)
                        if (r.Key == type && (match == null || match(r.Value)))
                            return r.Value;
                    TimeSpan left = until - DateTime.UtcNow;
                    if (left <= TimeSpan.Zero)
                        throw new TimeoutException("no request of type " + type);
                    // Releases the lock while waiting, which lets Handle add a request and pulse.
                    Monitor.Wait(_requests, left);
                }
            }
        }

        internal bool Received(int type)
        {
            lock (_requests)
                return _requests.Exists(r => r.Key == type);
        }

        /// <summary>Pushes a data message to the test consumer, with the given sequence id.</summary>
        internal void Push(Message message, long sequenceId)
        {
            // The frame is the encoded message followed by a sequence and consumer trailer;
            // sequenceId must fit in one byte, since the cast keeps only its low eight bits.
            var frame = new MemoryStream();
            byte[] encoded = Tibems.GetAsBytes(message);
            frame.Write(encoded, 0, encoded.Length);
            frame.WriteByte(26);                          // sequence id (small varlong)
            frame.WriteByte((byte)sequenceId);
            frame.WriteByte(25);                          // receiving consumers: count, ids
            frame.WriteByte(0);
            frame.WriteByte(2);
            frame.WriteByte(1);
            frame.WriteByte((byte)ConsumerId);
            byte[] bytes = frame.ToArray();
            // Overwrites the first four bytes with the big-endian length of the whole frame,
            // trailer included, which is the layout Serve expects of incoming frames.
            PutInt(bytes, 0, bytes.Length);
            // The lock on the instance keeps this write from interleaving with a reply that Handle
            // writes on the server thread.
            lock (this)
                _client.Write(bytes, 0, bytes.Length);
        }

        private void Serve()
        {
            try
            {
                // Accepts only one client; a second connection would not be served.
                TcpClient tcp = _listener.AcceptTcpClient();
                _client = tcp.GetStream();
                byte[] hello = ReadExactly(12);
                var reply = new byte[12];
                // The reply echoes the first four bytes of the client's hello.
                Array.Copy(hello, reply, 4);
                PutInt(reply, 4, 3);                      // protocol version
                PutInt(reply, 8, 1024);                   // message size limit
                _client.Write(reply, 0, 12);
                // Reads and discards the client's next 12 bytes before framed traffic starts.
                ReadExactly(12);

                while (true)
                {
                    byte[] head = ReadExactly(8);
                    // The first four header bytes hold the frame's total length, header included.
                    int total = GetInt(head, 0);
                    if (total <= 8)
                        continue;                         // ping
                    byte[] frame = new byte[total];
                    Array.Copy(head, frame, 8);
                    // The body is appended after the eight header bytes already read, so the
                    // decoder sees the whole frame.
                    Array.Copy(ReadExactly(total - 8), 0, frame, 8, total - 8);
                    Handle(frame);
                }
            }
            catch (Exception)
            {
                // connection closed or listener stopped
            }
        }

        private void Handle(byte[] frame)
        {
            // Byte 8 holds the request type and bytes 9 to 12 hold the request id, big-endian.
            int type = frame[8];
            int rid = GetInt(frame, 9);
            Message request = Tibems.CreateFromBytes(frame);
            // Recording and pulsing happen before any reply, so a waiting test sees the request
            // even when no reply follows.
            lock (_requests)
            {
                _requests.Add(new KeyValuePair<int, Message>(type, request));
                Monitor.PulseAll(_requests);
            }
            // A zero request id marks a frame that gets no answer.
            if (rid == 0)
                return;

            // Types not listed below get a success reply with no properties.
            var answer = new Message((Session)null);
            switch (type)
            {
                case 12:                                  // connection init
                    answer.SetLongProperty("conid", 1);
                    answer.SetStringProperty("server", "fake");
                    break;
                case 16:                                  // session create
                    answer.SetLongProperty("sessid", SessionId);
                    answer.SetStringProperty("msgid", "fake");
                    break;
                case 21:                                  // consumer create
                    answer.SetLongProperty("consid", ConsumerId);
                    answer.SetBooleanProperty("nopre", false);
                    break;
            }
            byte[] bytes = Tibems.GetAsBytes(answer);
            bytes[8] = 10;                                // success reply
            // The reply carries the request's id so the client can match it to the call waiting
            // for it.
            PutInt(bytes, 9, rid);
            lock (this)
                _client.Write(bytes, 0, bytes.Length);
        }

        /// <summary>
        /// Loops because one Read may return fewer bytes than asked for; end of stream throws,
        /// which ends Serve.
        /// </summary>
        private byte[] ReadExactly(int count)
        {
            var buffer = new byte[count];
            int read = 0;
            while (read < count)
            {
                int n = _client.Read(buffer, read, count - read);
                if (n <= 0)
                    throw new EndOfStreamException();
                read += n;
            }
            return buffer;
        }

        /// <summary>
        /// Reads four bytes as a big-endian int; for example 00 00 01 00 gives 256.
        /// </summary>
        private static int GetInt(byte[] b, int at)
        {
            return (b[at] << 24) | (b[at + 1] << 16) | (b[at + 2] << 8) | b[at + 3];
        }

        /// <summary>
        /// Writes the value big-endian, the inverse of GetInt.
        /// </summary>
        private static void PutInt(byte[] b, int at, int value)
        {
            b[at] = (byte)(value >> 24);
            b[at + 1] = (byte)(value >> 16);
            b[at + 2] = (byte)(value >> 8);
            b[at + 3] = (byte)value;
        }

        /// <summary>
        /// Stopping the listener and closing the stream make a blocked Accept or Read throw, which
        /// Serve catches to end its thread.
        /// </summary>
        public void Dispose()
        {
            _listener.Stop();
            if (_client != null)
                _client.Close();
        }
    }
}
