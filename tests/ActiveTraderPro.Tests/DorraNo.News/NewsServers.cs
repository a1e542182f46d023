/*
 * Two loopback servers for news tests. One speaks the binary QUIP protocol over TCP, with a
 * 25-byte header whose bytes 5..20 are AES-encrypted with a day key; the other answers slvrd
 * commands over HTTP. Each runs an accept loop on a background thread and answers through a
 * replaceable Answer delegate. Each records every request under a lock, so a test can call
 * ReceivedSoFar while server threads add more. Dispose stops the listener, and the blocked accept
 * then throws into a catch that ends the loop.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using DorraNo.IxlaNex.API.News;

namespace ActiveTraderPro.Tests.News
{
    /// <summary>
    /// Test double of the streaming news server on 127.0.0.1: reads QUIP requests (header bytes
    /// 5..20 encrypted with the day key, as the protocol does) and answers each on its channel with
    /// a plain header and the payload Answer returns (none for null; a leading "ERR " marks an
    /// error reply). CloseAfterLogin drops every connection once the login request arrives. A reply
    /// holding ChunkBreak goes out as one message per piece, the first marked as the begin and the
    /// last as the end, a moment apart.
    /// </summary>
    internal sealed class FakeQuipServer : IDisposable
    {
        /// <summary>
        /// Port 0 lets the system choose a free port, which Port reads back once the listener has
        /// started.
        /// </summary>
        private readonly TcpListener m_Listener = new TcpListener(IPAddress.Loopback, 0);
        /// <summary>
        /// Filled from every connection's thread, so it is only touched under a lock on itself.
        /// </summary>
        public readonly List<string> Received = new List<string>();

        public string[] ReceivedSoFar()
        {
            lock (Received) return Received.ToArray();
        }

        /// <summary>
        /// Read once per request, so a test may swap it at any time; it gets the decoded request
        /// text and returns the reply in DefaultAnswer's form.
        /// </summary>
        public Func<string, string> Answer;
        public bool CloseAfterLogin;
        /// <summary>
        /// A reply containing this character is split at it; a reply without it goes out as one
        /// unmarked message.
        /// </summary>
        public const char ChunkBreak = '\u0001';

        public FakeQuipServer()
        {
            // Set before the accept thread starts, so the first request never meets a null
            // delegate.
            Answer = DefaultAnswer;
            m_Listener.Start();
            new Thread(AcceptLoop) { IsBackground = true }.Start();
        }

        public int Port { get { return ((IPEndPoint)m_Listener.LocalEndpoint).Port; } }

        public static string DefaultAnswer(string request)
        {
            // Requests are matched by their leading command letter and space. Unmatched requests
            // return null, which Serve takes as no reply.
            if (request.StartsWith("U ")) return "1234 OK";
            if (request.StartsWith("V ")) return "MAXPROFILES=3199|TZ=Eastern Standard Time|MAXDISKDAYS=90";
            if (request.StartsWith("i ")) return "30|2";
            if (request.StartsWith("y ")) return "h|h|h|h|h|MAXWIRES=5|1,1,1:AB:PROVIDERSERVICE1 Alpha Wire";
            if (request.StartsWith("F client/TopicCodeList.xml"))
                return TopicCodes;
            if (request == "!1024") return "MAXALERTS=5";
            if (request.StartsWith("&")) return Headlines;
            long ticks;
            // For example, a request "12345" parses as a long and is sent back unchanged.
            if (long.TryParse(request, out ticks)) return request;   // ping echo
            return null;
        }

        public const string TopicCodes =
            "<?xml version=\"1.0\"?>\n<TopicCodeList>\n  <TopicCode><CodeName>FI</CodeName><Description>Fixed Income</Description></TopicCode>\n</TopicCodeList>";

        public const string Headlines =
            "1202401021030PROVIDERSERVICE1.1||IBM beats estimates^^Quarter up|IBM.NaE|FI\n" +
            "1202401021015PROVIDERSERVICE1.2||IBM opens lower|IBM.NaE|FI";

        private void AcceptLoop()
        {
            try
            {
                while (true)
                {
                    // Blocks until a client connects; each client gets its own background thread,
                    // so an open connection does not hold up the next accept.
                    TcpClient client = m_Listener.AcceptTcpClient();
                    new Thread(() => Serve(client)) { IsBackground = true }.Start();
                }
            }
            catch (Exception)
            {
            }
        }

        private void Serve(TcpClient client)
        {
            using (client)
            {
                NetworkStream stream = client.GetStream();
                try
                {
                    while (true)
                    {
                        // The header is decrypted first, because the channel and length fields lie
                        // inside the encrypted bytes 5..20.
                        byte[] header = Plain(ReadExactly(stream, 25));
                        // The channel is the top 13 bits of bytes 12 and 13: bytes 0x00 0x08 give
                        // 8 >> 3 = 1.
                        int channel = ((header[12] << 8) | header[13]) >> 3;
                        // The payload length is big-endian in bytes 17..20: bytes 00 00 01 00 give
                        // 256.
                        int length = (header[17] << 24) | (header[18] << 16) | (header[19] << 8) | header[20];
                        string request = Encoding.UTF8.GetString(ReadExactly(stream, length));
                        lock (Received) Received.Add(request);
                        // Returning here disposes the client through the using, so the connection
                        // closes before any reply.
                        if (CloseAfterLogin && request.StartsWith("U ")) return;
                        string reply = Answer(request);
                        // A null answer sends nothing, and the loop waits for the next request on
                        // the same connection.
                        if (reply == null) continue;
                        bool error = reply.StartsWith("ERR ");
                        // The ERR prefix is dropped from the payload and carried instead as 0xFF
                        // in the header's status argument, for every chunk of the reply.
                        string[] chunks = (error ? reply.Substring(4) : reply).Split(ChunkBreak);
                        for (int i = 0; i < chunks.Length; i++)
                        {
                            // Each piece after the first waits 200 ms.
                            if (i > 0) Thread.Sleep(200);
                            byte[] payload = Encoding.UTF8.GetBytes(chunks[i]);
                            // Plain applies the day-key decryption to bytes 5..20 of the built
                            // header, as it does for a received one, and those bytes are what gets
                            // written.
                            byte[] replyHeader = Plain(QuipHeader.CreateQuipHeaderBuffer((ushort)channel, false, (uint)payload.Length, error ? (byte)0xFF : (byte)0, 0));
                            // Only replies of several pieces get flags: three pieces are marked
                            // begin, none and end.
                            if (chunks.Length > 1) Mark(replyHeader, i == 0, i == chunks.Length - 1);
                            stream.Write(replyHeader, 0, 25);
                            stream.Write(payload, 0, payload.Length);
                        }
                    }
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// Stream.Read may return fewer bytes than asked, so this loops until count bytes are in. A
        /// read of zero means the peer closed, and the EndOfStreamException ends Serve's loop
        /// through its catch.
        /// </summary>
        private static byte[] ReadExactly(Stream stream, int count)
        {
            byte[] buffer = new byte[count];
            int read = 0;
            while (read < count)
            {
                int n = stream.Read(buffer, read, count - read);
                if (n == 0) throw new EndOfStreamException();
                read += n;
            }
            return buffer;
        }

        /// <summary>
        /// Sets the begin (0x10) and end (0x08) flags of a plain header and its checksum again.
        /// </summary>
        private static void Mark(byte[] header, bool begin, bool end)
        {
            // Clears bits 0x18 of byte 5, then sets 0x10 on the first piece and 0x08 on the last;
            // a two-piece reply gets 0x10, then 0x08.
            header[5] = (byte)((header[5] & ~0x18) | (begin ? 0x10 : 0) | (end ? 0x08 : 0));
            // The checksum is the bitwise complement of the 32-bit sum of bytes 0..20, stored
            // big-endian in bytes 21..24. It is recomputed because byte 5 has changed.
            uint sum = 0;
            for (int i = 0; i < 21; i++) sum += header[i];
            sum = ~sum;
            header[21] = (byte)(sum >> 24);
            header[22] = (byte)(sum >> 16);
            header[23] = (byte)(sum >> 8);
            header[24] = (byte)sum;
        }

        /// <summary>
        /// Undoes the header encryption: bytes 5..20 are AES-ECB with the "**ddyyyyMMddyy**" key.
        /// </summary>
        public static byte[] Plain(byte[] header)
        {
            // The local date in that format between two pairs of asterisks makes 16 UTF-8 bytes,
            // an AES-128 key that changes at local midnight.
            byte[] key = Encoding.UTF8.GetBytes("**" + DateTime.Now.ToString("ddyyyyMMddyy", CultureInfo.InvariantCulture) + "**");
            using (Rijndael aes = Rijndael.Create())
            {
                aes.Key = key;
                aes.Mode = CipherMode.ECB;
                // With no padding and exactly one 16-byte block, TransformFinalBlock decrypts
                // bytes 5..20 as a single ECB block.
                aes.Padding = PaddingMode.None;
                byte[] plain = new byte[25];
                // Bytes outside 5..20 are copied unchanged, and the input array is left as it was.
                Array.Copy(header, plain, 25);
                Array.Copy(aes.CreateDecryptor().TransformFinalBlock(header, 5, 16), 0, plain, 5, 16);
                return plain;
            }
        }

        public void Dispose()
        {
            m_Listener.Stop();
        }
    }

    /// <summary>
    /// Test double of the polling (slvrd) news server: an HttpListener on 127.0.0.1 answering each
    /// /slvrd command with "status message" text as the module expects.
    /// </summary>
    internal sealed class FakeSlvrdServer : IDisposable
    {
        private readonly HttpListener m_Listener = new HttpListener();
        public readonly List<string> Received = new List<string>();

        public string[] ReceivedSoFar()
        {
            lock (Received) return Received.ToArray();
        }

        public Func<string, string, string> Answer;
        public string LoginCookie;
        public readonly int Port;

        public FakeSlvrdServer()
        {
            // Binds to port 0 only to learn a free port, then releases it, because an HttpListener
            // prefix needs a fixed port.
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            Port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            Answer = DefaultAnswer;
            m_Listener.Prefixes.Add("http://127.0.0.1:" + Port + "/");
            m_Listener.Start();
            new Thread(Loop) { IsBackground = true }.Start();
        }

        public string DefaultAnswer(string path, string body)
        {
            switch (path)
            {
                case "/slvrd/login":
                    // The login reply gives this server's own port in its host field.
                    return "200 session-id=S1\nhost=127.0.0.1:" + Port + "\nprofiles-allowed=5\nping-interval=30\nrequest-protocol=http";
                case "/slvrd/quip":
                    // A quip body with cmd=V gets the settings line; any other quip body gets the
                    // topic code list.
                    if (body.Contains("cmd=V")) return "200 MAXDISKDAYS=90|TZ=EST|MAXPROFILELEN=512";
                    return "200 " + FakeQuipServer.TopicCodes;
                case "/slvrd/wires":
                    return "200 h|h|h|h|h|MAXWIRES=5|1,1:AB:PROVIDERSERVICE1 Alpha Wire";
                case "/slvrd/search":
                    return "200 " + FakeQuipServer.Headlines;
                case "/slvrd/read":
                    return "200 <story>IBM beats estimates.NaE</story>";
                case "/slvrd/ping":
                    // Echoes the body's data field. When that field is absent, Field returns null
                    // and the reply is just "200 ".
                    return "200 " + Field(body, "data");
                default:
                    return "200 ";
            }
        }

        /// <summary>
        /// Splits the body at '&amp;' and returns the unescaped value of the first pair with that
        /// name: "a=1&amp;data=x%20y" with "data" gives "x y".
        /// </summary>
        public static string Field(string body, string name)
        {
            foreach (string pair in body.Split('&'))
                if (pair.StartsWith(name + "="))
                    return Uri.UnescapeDataString(pair.Substring(name.Length + 1));
            return null;
        }

        private void Loop()
        {
            try
            {
                while (true)
                {
                    HttpListenerContext context = m_Listener.GetContext();
                    string body;
                    using (StreamReader reader = new StreamReader(context.Request.InputStream))
                        body = reader.ReadToEnd();
                    // With an empty body, as in a GET, the query string without its '?' is used as
                    // the body, so Answer and Received see both request forms alike.
                    if (body.Length == 0) body = context.Request.Url.Query.TrimStart('?');
                    string path = context.Request.Url.AbsolutePath;
                    // Keeps the Cookie header of the latest login request, which is null when that
                    // request had none.
                    if (path == "/slvrd/login") LoginCookie = context.Request.Headers["Cookie"];
                    lock (Received) Received.Add(path + "?" + body);
                    string reply = Answer(path, body);
                    // A null answer becomes a 404 with no body.
                    if (reply == null)
                    {
                        context.Response.StatusCode = 404;
                        context.Response.Close();
                        continue;
                    }
                    byte[] bytes = Encoding.UTF8.GetBytes(reply);
                    // ContentLength64 has to be set before anything is written to the output
                    // stream.
                    context.Response.ContentLength64 = bytes.Length;
                    context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                    context.Response.Close();
                }
            }
            catch (Exception)
            {
            }
        }

        public bool WasAsked(string path)
        {
            // Entries are path + "?" + body, so matching path + "?" keeps a path from matching a
            // longer path that starts the same way.
            lock (Received) return Received.Exists(r => r.StartsWith(path + "?"));
        }

        public void Dispose()
        {
            // Close stops the listener, so the blocked GetContext throws and Loop ends.
            m_Listener.Close();
        }
    }
}
