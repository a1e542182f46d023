using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Collections;

namespace TIBCO.EMS
{
/// <summary>
/// Generic connection specific implementation.
/// Example LinkSocket, LinkTcp.
/// </summary>
internal class LinkTcp:Link
{
  // link states
  private const int INITIALIZED = 0;
  private const int CONNECTED = 1;
  private const int CLOSED = 3;

  // trace flags
  private const int TRACE_IN_MSG = 1;
  private const int TRACE_OUT_MSG = 2;

  // default socket buffer sizes in KB
  private const int SOCKETSNDBUFSIZE = 122;
  private const int SOCKETRCVBUFSIZE = 128;

  // wire protocol
  private const int MSG_MAGIC_NUMBER = -1722421590;
  private const int MSG_HEADER_SIZE = 8;
  private const int PING_MAGIC_NUMBER = 0;
  private const int INIT_SERVER_MAGIC = 2006559453;
  private const int MSG_READ_CHUNK_SIZE = 65536;

  /// <summary>
  /// Protocol data - pinger
  /// </summary>
  private static Pinger _pinger = null;
  private static Object _pingerLock = new Object();
  private static ArrayList _links	= ArrayList.Synchronized(new ArrayList());
  private static long _pingInterval = -1;
  private static Object _shutdownLock = new Object();

  // pinging for this connection. can be set in SetPing.
  // value is in milliseconds
  private LocalPinger _localPinger = null;
  private long _localPingInterval = 60000;

  /// <summary>
  /// Enables the local pinger for this connection.
  /// </summary>
  /// <param name="seconds"></param>
  public override void SetPing(int seconds)
  {
    // Zero leaves this link on the shared pinger. Each call starts a new thread without stopping
    // any earlier one.
    if (seconds == 0) return;
    _localPingInterval = seconds*1000;
    _localPinger = new LocalPinger(this);
  }

  /// <summary>
  /// Don't want some threads to see this socket being set to null
  /// while they are in the middle of doing something, so we declare it
  /// as private and provide an interface to the socket. This might help.
  /// </summary>
  internal TcpClient _Socket
  {
    get
   {
     return _socket;
   }
  }

  /// <summary>
  /// The shared pinger is created once for the whole process; the interval is read once from
  /// configuration in seconds and kept in milliseconds, and 0 or less means no global pinger. Each
  /// link is removed and added again so it appears at most once in the list.
  /// </summary>
  private void _CreatePinger()
  {
    lock(_pingerLock)
    {
      if (_pinger == null)
      {
        if (_pingInterval == -1)
          _pingInterval = Tibemsx.PingInterval * 1000;
        if (_pingInterval > 0)
          _pinger = new Pinger();
      }
      if (_pinger != null)
      {
        _links.Remove(this);
        _links.Add(this);
      }
    }
  }

  internal void SynchronizedNetStreamWrite(byte[] buffer, int offset, int count)
  {
    lock(_netStreamWriteLock)
    {
      _writeEx(buffer, offset, count);
    }
  }

  /// <summary>
  /// Socket used for data transfer
  /// </summary>
  protected TcpClient _socket = null;
  protected System.IO.Stream _netStream = null;

  // The ending of the _SendData phase and beginning of the _ReadWireMsg phase
  // does not happen atomically. Another thread can come along and write to the
  // socket while the _LinkReader thread is blocking ready to read returned
  // message.
  protected Object _netStreamWriteLock = new Object();

  // need to know how to process data
  private LinkReader _linkReader = null;

  private bool _needPing = false;

  private bool _reconnecting = false;

  internal bool _readerStarted = false;
  /// <summary>
  /// Constructor
  /// </summary>
  public LinkTcp(ILinkEventHandler linkHandler)
    :base(linkHandler)
  {
  }



  protected virtual
  void	_SendData(Object data, TIBCO.EMS.Stream msgstream, ResendMode resend_mode)
  {
    byte[]	buffer	= null;
    int		offset	= 0;
    int		length	= 0;
    TIBCO.EMS.Stream _stream	= null;
    byte[]		_byte_stream = null;
    Message		_message = null;

    if (_state == CLOSED)
      throw new EMSException(_linkHandler.getTerminatedText());

    if (_debug||(_trace & TRACE_OUT_MSG)!=0)
    {
      try
      {
        if ((_stream = data as Stream) != null)
        {
          _message = Message.CreateFromBytes(_stream.Buffer);
        }
        else if ((_byte_stream = data as byte[]) != null)
        {
          _message = Message.CreateFromBytes(_byte_stream);
        }
        else if ((_message = data as Message) == null && data != null)
        {
          System.Console.Error.WriteLine("Unrecognized object, can not print it...");
        }
        if (_message != null)
        {
          System.Console.Error.WriteLine("----------------- outgoing message --------------------");
          if (_debugPrintBrief)
            System.Console.Error.WriteLine(_message.ToString(true));
          else
            System.Console.Error.WriteLine(_message.ToString());
        }
      }
      catch (EMSException exc)
      {
          System.Console.Error.WriteLine(exc.StackTrace);
          System.Environment.Exit(0);
      }
    }

    if ((_stream = data as Stream) != null)
    {
      buffer	= _stream.Buffer;
      length	= _stream.Position;
    }
    else if ((_byte_stream = data as byte[]) != null)
    {
      buffer	= _byte_stream;
      length	= _byte_stream.Length;
    }
    else if ((_message = data as Message) != null)
    {
      if (msgstream == null)
        msgstream = new Stream();
      msgstream.StartWriting();
      try
      {
        _message.Write(msgstream, false);
        buffer = msgstream.Buffer;
        length = msgstream.Position;
      }
      catch (EMSException e)
      {
        System.Console.Error.WriteLine("TCPLink: error building message buffer");
        throw e;
      }
    }
    else
    {
      throw new EMSException("Bad object in send: class=" + data.GetType().FullName);
    }
    lock(_sendLock)
    {
    while (true) // loop until we send it or give up on it
    {
      try
      {
        if (_netStream == null || _state == CLOSED)
          throw new EMSException(_linkHandler.getTerminatedText());
        // Any send counts as traffic, so the shared pinger skips this link on its next pass.
        _needPing = false;

        this.SynchronizedNetStreamWrite(buffer, offset, length);
        _out_bytes += length;
        _out_count++;
        return;
      }
      catch (IOException e)
      {
        // random (normal) closings do this
        if (IsClosing())
          return;
        if (resend_mode == ResendMode._ResendNoReconnectIgnore)
          return;
        // A failed send waits for the reader thread to reconnect; false means no reconnect
        // happened and the original IOException is passed up.
        if (!_DoReconnect(true)) // reconnect failed
          throw e;
        if (resend_mode == ResendMode._ResendReconnectException)
          throw new EMSException("Send failed due to fault-tolerant switch");
        if (resend_mode == ResendMode._ResendReconnectIgnore)
          return;
        // loop around and retry it
      }
    }
    }
  }
  /// <summary>
  /// Two paths: a sender that hit an I/O error only waits for the reader to finish reconnecting,
  /// while the reader thread itself performs the reconnect. This keeps only one thread reconnecting
  /// at a time.
  /// </summary>
  private bool _DoReconnect(bool failedOnSend)
  {
    closeSocket();

    if (_state == CLOSED)
      return false;

    if (failedOnSend)
    {
      try
      {
        // With no reader running, nobody would ever pulse _sendLock, so waiting would hang; the
        // link is closed instead. The same applies while a reconnect is already under way.
        if (_reconnecting || !_readerStarted)
        {
          _state = CLOSED;
          return false;
        }
        // Releases _sendLock while waiting; the reader pulses it from the other branch once it
        // starts reconnecting.
        System.Threading.Monitor.Wait(_sendLock);
      }
      catch (System.Threading.ThreadInterruptedException e) { return false; }
      // Reports success only if the reconnect left the link connected; a pulse from a shutdown
      // leaves it in another state.
      return _state == CONNECTED;
    }
    else
    {
      // in this case we are using the readerThread to do the reconnect
      // this happens only when our reader gets an error. We should abort
      // any senders to have them do a normal reconnect instead.

      // This code also runs on secondary JMS instance while persistent primary server
      // is shut down.
      
      // The difference of meaning between "reconnecting" and "notified senders"
      // was not clear so I have elected to wake up both waiting senders and
      // readerthread
      System.Threading.Monitor.PulseAll(_sendLock);

      if (shouldReconnect == false) 
      {
        _state = CLOSED;
        return false;
      }
      
      // While this flag is set, isClosed reports false and Disconnect does not wait for the
      // reader, so the handler's reconnect does not deadlock against this thread.
      _reconnecting = true;
      if (_linkHandler.onEventReconnect())   // try once and let fault tolerant action take place
      {
        _reconnecting = false;

        // in case we reconnected to a FT object that is also closed
        return true;
      }
      _reconnecting = false;

      /* we can no longer reconnect so give up and shutdown */
      _state = CLOSED;

      return false;
    }
  }


  internal void _printStackTrace(System.Exception e)
  {
      if (_traceTarget != 0)
      {
          // May not have StackTrace on some platforms so we synthesize it
          String stackTrace = e.StackTrace;

          if (stackTrace == null)
          {
              System.Diagnostics.StackTrace tstrace =
                  new System.Diagnostics.StackTrace(true);
              for (int i = 0; i < tstrace.FrameCount; i++)
                  stackTrace += tstrace.GetFrame(i).ToString();
          }

          Trace.Write(_traceTarget, "StackTrace::\n{0}", stackTrace);
      }
  }

  private void _printTraceOutput(System.IO.IOException ioe)
  {
      if (_traceTarget != 0)
      {
          Trace.Write(_traceTarget, "Link Exception: underlying exception msg={0}",
              ioe.Message);
          _printStackTrace(ioe);
      }
  }



  /// <summary>
  /// returns array of bytes read from the stream
  /// </summary>
  internal virtual byte[] _ReadWireMsg()
  {
    if (_netStream == null)
      return null;
    
    int   total_bytes = 0;  // total byte expected
    int		bytes_read	= 0;  // bytes read
    int		offset	= 0;
    int		size	= 0;
    int		result;

    // read in the first 8 bytes to get the size and magic
    byte[] head_buf = new byte[8];
    size = 8;
    bytes_read = 0;
    offset = 0;
    do
    {
      // A stream read may return fewer bytes than asked for, so the header is collected in a loop;
      // a return of 0 or less means the peer closed and ends the loop early.
      if ((result = _readEx(head_buf, offset, size - bytes_read)) <= 0)
        break;

      bytes_read += result;
      offset += result;
      if (_state == CLOSED)
        return null;
    }
    while (bytes_read < size);
    if (_state == CLOSED)
      return null;

    if (bytes_read < size)
    {
      System.IO.IOException e = new System.IO.IOException("Failure during size/magic reading:: unable to read specified " +
                                  size + " bytes read only " + bytes_read + " bytes");
      _printTraceOutput(e);
      throw e;
    }

    // The first four header bytes are the total frame length including the 8-byte header, and the
    // next four are the magic; both arrive in network byte order and are converted before
    // BitConverter reads them.
    total_bytes = BitConverter.ToInt32(Utilities.NetToHost(head_buf, 0, 4), 0);
    Int32 magic = BitConverter.ToInt32(Utilities.NetToHost(head_buf, 4, 4), 0);

    _needPing = false;
    if (!Tibemsx.doNotUpdateLastActiveTime) _lastActiveTime = Utilities.GetCurrentTimeInMillis();

    // A wrong magic means the stream is out of step with the framing, and no later frame boundary
    // can be trusted, so the link is torn down rather than resynchronised.
    if (magic != MSG_MAGIC_NUMBER)
    {
        Tibemsx.Print("TCPLink Error: invalid magic in the message");
        // fix for 3292 
        // if magic number is not matched then we need to close the connection...
        // set _readstarted to false so that we don't wait for this thread...
        // as this thread should never be waiting...
        lock(_shutdownLock)
        {
            // The reader flag is cleared before Disconnect so that Disconnect, running on this
            // reader thread, does not wait on _shutdownLock for a release that only this thread
            // could give.
            _readerStarted = false;
            Monitor.PulseAll(_shutdownLock);  // should not matter since false
        }
        Disconnect(); // take care of cleaning up - for (MX on Windows)

        //Otherwise, sending thread may hang waiting for the server - fix for 3292
        notifySendersOnDisconnect();
        
        _linkHandler.onEventDisconnected(new EMSException("Detected corrupted data in the socket. Connection is terminated."), false);
        System.IO.IOException e = new System.IO.IOException("Detected corrupted data in the socket. Connection is terminated.");
        _printTraceOutput(e);
        throw e;
    }
    // A frame whose announced length is 8 or less carries no body, as the pinger's header-only
    // ping frames do; null tells the reader loop to skip it.
    if (total_bytes <= MSG_HEADER_SIZE)
        return null;
			
    // _ReadWireMsg allocates a new buffer for every next message
    // this is moderatly expensive, especially in messages are not picked up
    // by sessions quickly (on receiving side).
    // The buffer grows with the data actually received, up to the size
    // announced in the header.
    byte[] msg_bytes = new byte[Math.Min(total_bytes, MSG_READ_CHUNK_SIZE)];
    // The header is kept at the front of the returned buffer, so callers receive the whole frame,
    // not just the body.
    System.Array.Copy(head_buf, 0, msg_bytes, 0, MSG_HEADER_SIZE);
    
    size = total_bytes - MSG_HEADER_SIZE;
    bytes_read = 0;
    offset = MSG_HEADER_SIZE;
    
    do
    {
        if (offset == msg_bytes.Length)
        {
            // The long arithmetic keeps the doubling from overflowing int before it is capped at
            // total_bytes.
            byte[] grown = new byte[(int)Math.Min((long)total_bytes, (long)msg_bytes.Length * 2)];
            System.Array.Copy(msg_bytes, 0, grown, 0, offset);
            msg_bytes = grown;
        }
        // Each read is limited both by what remains of the frame and by free space in the buffer,
        // so it never consumes bytes that belong to the next frame.
        if ((result = _readEx(msg_bytes, offset, Math.Min(size - bytes_read, msg_bytes.Length - offset))) <= 0)
            break;
        
        bytes_read	+= result;
        offset	+= result;	
    }
    while (bytes_read < size);

    if (bytes_read < size)
    {
        System.IO.IOException e = new System.IO.IOException("Failure during reading msg:: unable to read specified " +
                                    size + " bytes read only " + bytes_read + " bytes");
        _printTraceOutput(e);
        throw e;
    }

    _needPing = false;
    _in_bytes += total_bytes;

    if (_debug||(_trace & TRACE_IN_MSG)!=0)
    {
      try
      {
        Message msg = Message.CreateFromBytes(msg_bytes);
        Tibemsx.Print("----------------- incoming message --------------------");
        if (_debugPrintBrief)
          Tibemsx.Print(msg.ToString(true));
        else
          Console.Error.WriteLine(msg);
      }
      catch (EMSException e)
      {
          Console.Error.WriteLine(e.StackTrace);
          System.Environment.Exit(0);
      }
    }
    return msg_bytes;
  }
  private void _SetSocketBuffers(System.Net.Sockets.TcpClient soc)
  {
    int sendbuffersize = Tibemsx.SocketSendSize != 0 ?
      Tibemsx.SocketSendSize : SOCKETSNDBUFSIZE;
    int recvbuffersize = Tibemsx.SocketReceiveSize != 0 ?
      Tibemsx.SocketReceiveSize : SOCKETRCVBUFSIZE;

    try
    {
      soc.SendBufferSize = sendbuffersize * 1024;
    }
    catch (System.IO.IOException) { }
    try
    {
      soc.ReceiveBufferSize = recvbuffersize * 1024;
    }
    catch (System.IO.IOException) { }
  }

  protected void _CreateSocket()
  {
    EMSException emsException = null;
    _state = INITIALIZED;
    _out_bytes = 0;
    _in_bytes = 0;
    _out_count = 0;
    _in_count = 0;

    String host;
    int port;
    String emsEx;
    if (_proxyHost != null)
    {
      host = _proxyHost;
      port = _proxyPort;
      emsEx = "Failed to connect to the proxy server at " + _proxyHost + ":" + _proxyPort;
    }
    else
    {
      host = _linkURL.Host;
      port = _linkURL.Port;
      emsEx = "Failed to connect to the server at " + _linkURL.Url;
    }
    try
    {
      lock(_shutdownLock)
      {
          _socket = new System.Net.Sockets.TcpClient();
          _SetSocketBuffers(_socket);
          try {
              // If connecting by name throws, the host is parsed as a literal IP address and tried
              // again; a host that is not an address makes Parse throw, and that exception is
              // reported by the outer handler.
              _socket.Connect(host, port);
          } catch (System.Net.Sockets.SocketException) {
              //convert to address in case host is already an address
              System.Net.IPEndPoint ep = new IPEndPoint(System.Net.IPAddress.Parse(host), port);
              _socket.Connect(ep);
          }
      }

    } catch (Exception e) {
      emsException = new EMSException(emsEx);
      emsException.LinkedException = e;
      throw emsException;
    }

    try
    {
    _socket.NoDelay = true;
    // Linger is disabled so Close returns at once instead of blocking to flush unsent data.
    _socket.LingerState = new LingerOption(false, 0);

    _netStream = _socket.GetStream();

    // Check to see if we need to do HTTP CONNECT
    if (_proxyHost != null)
    {
      // Through a proxy the TCP connection goes to the proxy host, so the CONNECT tunnel has to be
      // set up before any protocol bytes are sent.
      _doHttpConnect();
    }
    }
		catch (System.InvalidOperationException e)
		{
			closeSocket();
			emsException = new EMSException(emsEx);
			emsException.LinkedException = e;
			throw emsException;
		}
	}

  /// <summary>
  /// Handshake is three 32-bit ints each way: the client sends the init magic and two zeros, reads
  /// the server's magic, protocol and maximum size, then replies with the SSL flag, its version and
  /// two thirds of the server size.
  /// </summary>
  protected void _DoHandshake(bool sslMode)
  {
    EMSException emsException = null;
    byte[] wire_msg = null;
		TIBCO.EMS.Stream _stream	= null;

		try
    {
      wire_msg = new byte[12];

      _stream = new Stream(wire_msg);
      _stream.StartWriting();

      _stream.WriteInt(INIT_SERVER_MAGIC);
      _stream.WriteInt(0);
      _stream.WriteInt(0);
      this.SynchronizedNetStreamWrite(_stream.Buffer, 0, _stream.Buflen);

      _stream.StartReading();

      // A single read is assumed to return all 12 reply bytes; a short read leaves the rest of the
      // buffer holding the request values.
      _readEx(wire_msg, 0, wire_msg.Length);

      int magic = _stream.ReadInt();
      int server_protocol = _stream.ReadInt();
      int server_msg_size = _stream.ReadInt();

      PrococolVersion = server_protocol;

      /* specifies the max MB allowed to be in formatted message */
      server_msg_size = server_msg_size *2/3;

      _stream.StartWriting();
      _stream.WriteInt(sslMode ? 1 : 0);
      _stream.WriteInt(Tibemsx.IntVersion);
      _stream.WriteInt(server_msg_size);
      this.SynchronizedNetStreamWrite(_stream.Buffer, 0, _stream.Buflen);

      // The shared pinger is set up only after the handshake, so it never writes a ping into a
      // half-finished handshake.
      _CreatePinger();
      return;
    } 
		catch (System.IO.IOException e) 
		{
			closeSocket();
			emsException = new EMSException("Failed to connect to the server at " + _linkURL.Url);
			emsException.LinkedException = e;
			throw emsException;
		}
  }

  internal override void Connect(URL url)
  {
    _linkURL = url;
    _CreateSocket();
    _DoHandshake(false);
    // The link becomes CONNECTED only once socket and handshake both succeed; the pinger and
    // reader skip a link that is still INITIALIZED.
    _state = CONNECTED;
  }

  internal override bool Reconnect(URL url)
  {
    URL oldURL;
    // A reconnect never switches protocol; on failure the previous URL is restored so the link
    // still names its last server.
    if (_linkURL != null && _linkURL.Protocol != url.Protocol)
      return false;

    oldURL = _linkURL;

    try
    {
      Connect(url);
    }
    catch (EMSException e)
    {
        _linkURL = oldURL;
        return false;
    }

    return true;
  }

  internal override void closeSocket()
  {
    // The reason we assign a local variable
    // from _socket at the beginning is to avoid race conditions calling
    // close twice.
    TcpClient sock = _socket;
    if (sock != null)
    {
      if (_netStream !=null)
      {
        try {
          _netStream.Close();		
        } catch (Exception e) {}		
      }


      sock.Close();

      _socket = null; // may or may not work
    }
  }

  public override void Start()
  {
    _linkReader = new LinkReader(this);
  }

  internal override void _StopPingers()
  {
    // The local pinger is detached before it is signalled, so a second call finds null and does
    // nothing.
    LocalPinger localtemp = _localPinger;
    _localPinger = null;
    if (localtemp != null)
    {
      localtemp._closed = true;
      localtemp._t.Interrupt();
    }
    
    lock(_pingerLock)
    {
      if (_pinger != null)
      {
        _links.Remove(this);
        if (_links.Count == 0)
        {
          _pinger.Stop();
          _pinger = null;
        }
      }
    }
  }

  internal override bool isConnected()
  {
    return _state == CONNECTED;
  }

  internal override bool isClosed()
  {
    // A link in the middle of a reader-driven reconnect is not reported as closed, even though its
    // state is CLOSED for a moment.
    return _state == CLOSED && !_reconnecting;
  }
  internal override void Disconnect()
  {
    _StopPingers();

    lock(_sendLock)
    {
      // try to shutdown cleanly is requested
      if (_state != CLOSED)
      {
        try {
    // Taken so the final flush and close do not interleave with a write on another thread that is
    // partway through a frame.
    lock(_netStreamWriteLock)
    {
          _netStream.Flush();			
          _netStream.Close();		
        }
        } catch (Exception e) {}		
      }

      _state = CLOSED;
      // Closing the socket makes the reader's blocked read fail, which is how the reader thread is
      // made to leave its loop.
      closeSocket(); // will cause LinkReader to break
      // or it allows us to try creating another connection from the old one

    }
    // wait for a corresponding release, by spinning wait
    // This fixes the situation when the reader thread exits and
    // receiver thread that is still processing an incoming message
    // terminates JMS environment
    lock(_shutdownLock)
    {
      // Waits for the reader to finish handling its last message before returning. Skipped on the
      // reader's own thread, which would otherwise wait on itself, and during a reconnect.
      if (_readerStarted && !_reconnecting && Thread.CurrentThread != _linkReader._thread)
      {
        try
        {
          Monitor.Wait(_shutdownLock);
        }
        catch (ThreadInterruptedException) {}
      }
    
    }
  }

	/// <summary>
	/// A synchronous version of the Send command
	/// Used to send the Connection Factory request
	/// message and get the response from the server.
	/// Throws the appropriate exceptions if there
	/// the response is timed out or is the wrong type.
	/// </summary>
	/// <param name="data"></param>
	/// <param name="timeout"></param>
	/// <returns></returns>
  public override Message SyncSendRequest(Object data, long timeout)
  {
    try
    {
      _SendData(data, null, ResendMode._ResendReconnectResend);
    }
		catch (IOException e)
		{
      EMSException ee = new EMSException("Connect failed: " + e.Message);
			ee.LinkedException = e;			
			throw ee;
    }
    TraceAfterSent();
    try
    {
      byte[] buffer = null;
      // Header-only frames such as pings come back as null and are skipped until a real reply or
      // the end of the stream.
      while (_netStream != null)
      {
        buffer = _ReadWireMsg();
        if (buffer != null)
          break;
      }
      if (_netStream == null || buffer == null)
          throw new EMSException("Connect failed: connection terminated or no response from the server.");
  		
      return new Message(buffer, 1);
    }
    catch (IOException e)
    {
      EMSException ee = new EMSException("Connect failed: "+e.Message);
			ee.LinkedException = e;			
			throw ee;
    }
  }

  public override void Send(Object data, ResendMode resend_mode)
  {
    try
    {
      _SendData(data, null, resend_mode);
    }
		catch (IOException e)
		{
			EMSException ee = new EMSException(_linkHandler.getTerminatedText());
			ee.LinkedException = e;
			throw ee;
		}
  }
  protected virtual void TraceAfterSent()
  {
  }

  internal void notifySendersOnDisconnect()
  {
    lock(_sendLock)
    {
      Monitor.PulseAll(_sendLock);
    }
  }


  //
  // Http infrastructure
  //

  // some HTTP_STATUS codes defined in RFC 2616
  private const int HTTP_OK=200;
  private const int HTTP_PROXY_AUTH=407;

  private void _doHttpConnect()
  {
    byte[] buffer = new byte[4096];
    Stream request = new Stream(buffer);
    
    request.StartWriting();
    request.WriteBytes("CONNECT " + _linkURL.Host + ":" + _linkURL.Port + " HTTP/1.1\r\n");
    request.WriteBytes("Host: " + _linkURL.Host + ":" + _linkURL.Port + "\r\n");
    request.WriteBytes("User-Agent: TIBCOEMS/4.4.0\r\n");

    if (_proxyUsername != null)
    {
      string challenge = "Proxy-Authorization: Basic " +
        _base64Encode(_proxyUsername + ":" + _proxyPassword) +
        "\r\n";
      request.WriteBytes(challenge);
    }
    
    request.WriteBytes("\r\n");

    SynchronizedNetStreamWrite(request.Buffer, 0, request.Position);

    // The CONNECT reply is read up to the first empty line, which ends the HTTP headers; after a
    // 200 the same stream carries the tunnelled protocol.
    ArrayList response = _readLines(_netStream);

    // An empty reply leaves the list empty, and indexing it throws ArgumentOutOfRangeException,
    // which the InvalidOperationException handler in _CreateSocket does not catch.
    _HttpStatus status = _processStatusLine((string)response[0]);

    if (status._statusCode == HTTP_OK)
      return;

    if (status._statusCode == HTTP_PROXY_AUTH)
    {
      if (response.Count < 2)
        throw new EMSException("Invalid HTTP response, not enough lines in response");

      for (int i=1; i<response.Count; i++)
      {
        String line = (string)response[i];
        _processChallenge(line, status);
      }
     
      throw new EMSException("Invalid HTTP response, \"Basic\" challenge not found in response");
    }
    else
    {
      throw new EMSException("Proxy rejected connection attempt " +
        status._statusCode + " , " + status._statusString);
    }
    
  }
    
  // read the response of HTTP CONNECT request
  private static ArrayList _readLines(System.IO.Stream input)
  {
    ArrayList lines = new ArrayList();
    StreamReader reader = new StreamReader(input);
    string line = null;

    // A null line means end of stream and an empty line means end of headers; either one stops
    // reading.
    while ((line = reader.ReadLine()) != null && line.Length > 0)
    {
      // Folded header lines, which start with a space or tab, are joined onto the previous line
      // with a single space.
      if ((line[0] == ' ') || (line[0] == '\t')) // continuation line
      {
        if (lines.Count == 0)
          throw new EMSException("Invalid HTTP response, continuation line without previous line");

        string prev = (string)lines[lines.Count - 1];
        lines.RemoveAt(lines.Count - 1);
        string collapsedline = prev + " " + line.Trim();
        lines.Add(collapsedline);
      }
      else
        lines.Add(line);
    }

    return lines;
  }

  internal class _HttpStatus
  {
    internal string _HttpVersion = null;
    internal int _statusCode = 0;
    internal string _statusString = null;
  }

  // first line looks like
  // HTTP/1.0  200  statuslinestring
  private static _HttpStatus _processStatusLine(string line)
  {
    _HttpStatus status = new _HttpStatus();
      
    line = line.Trim();

    // process HTTP version
    if (!line.StartsWith("HTTP/"))
      throw new EMSException("Invalid HTTP response, line does not start with \"HTTP/\": " + line);

    int istatuscode;
    int iend = line.IndexOf(' ');
    if (iend <= 0)
      throw new EMSException("Invalid HTTP response, unable to parse HTTP version: " + line);

    status._HttpVersion = line.Substring(0, iend).ToUpper();
    istatuscode = iend;

    // process statuscode
    // skip whitespace

    while (line[istatuscode] == ' ' || line[istatuscode] == '\t')
      istatuscode++;
    
    int iStatusString = line.IndexOf(' ', istatuscode);
    if (iStatusString < 0)
      iStatusString = line.Length;

    try {
      // The status code is always the three characters after the whitespace, so "HTTP/1.1 407
      // Proxy Auth" gives 407.
      string scode = line.Substring(istatuscode, 3);
      status._statusCode = Convert.ToInt32(scode);
    }
    catch (Exception e) {
      throw new EMSException("Invalid HTTP response, unable to parse status code: " + line +
        " Error = " + e.Message);
    }

    if (iStatusString < line.Length)
      status._statusString = line.Substring(iStatusString).Trim();

    return status;
  }
  
  // response is of the form:
  // Proxy-Authenticate: Basic realm="Foobar"
  //
  // or continuation line
  //
  // Proxy-Authenticate: Basic,
  //  realm="foobar",
  //  othervalue
  //
  // most cases only Basic realm="foobar" is sent
  private static void _processChallenge(string line, _HttpStatus status)
  {
    int iend = line.IndexOf(':');
    
    if (iend > 0)
    {
      String s = line.Substring(0, iend).Trim();
      if (s.Equals("Proxy-Authenticate"))
      {
        line = line.Substring(iend+1).Trim();
        _processAuthenticate(line, status);
      }
    }
  }

  // challenge header looks like:
  // Proxy-Authenticate: Basic, Realm="foobar", KeyValue="foobar2"
  private static void _processAuthenticate(string line, _HttpStatus status)
  {
    string realm = null;
    string scheme = null;

    do {
      string challenge = null;
      int idelimiter = line.IndexOf(',');

      if (idelimiter > 0)
      {
        challenge = line.Substring(0, idelimiter).Trim();
      } 
      else
      {
        challenge = line.Trim();
        // With no comma, the delimiter is placed on the last character, so the substring after it
        // is empty and the loop ends.
        idelimiter = line.Length - 1;
      }

      int ispaceindex = challenge.IndexOf(' ');
      if (ispaceindex > 0) // scheme
      {
        scheme = challenge.Substring(0, ispaceindex);

        if (scheme.ToLower().Equals("basic"))
        {
          challenge = challenge.Substring(ispaceindex+1).Trim();

          int iequalsindex = challenge.IndexOf('=');
          realm = challenge.Substring(iequalsindex+1).Trim();

          // get rid of quotes if any
          if (realm.Length >= 2 && realm.StartsWith("\"") && realm.EndsWith("\""))
            realm = realm.Substring(1, realm.Length-2);

          // Finding a Basic challenge still ends in an exception: the connection is rejected and
          // the message carries the status and realm.
          throw new EMSException("Proxy rejected connection attempt ",
            status._statusCode + " , " + 
            status._statusString + " , " + realm);
        }
        else
        {
          line = line.Substring(idelimiter+1).Trim();
        }
      }
      else
      {
        line = line.Substring(idelimiter+1).Trim();
      }
    } while (line.Length > 0);
      
    throw new EMSException("Proxy does not allow \"basic\" authentication");
  }

  private static String _codesymbols =
    "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789+/";
  private String _base64Encode(String s)
  {
    // Each 3 input characters become 4 output characters, with the last group padded with zeros; 5
    // characters give 2 groups, 8 output characters.
    int remainder = s.Length % 3;
    int paddingLength = (remainder==0) ? 0 : 3 - remainder;
    int totalLength = s.Length + paddingLength;
    int numChar = (totalLength/3) * 4;
    int parts = s.Length/3;
    bool lastPart = remainder != 0;
    byte[] clearBytes = new byte[3];
    char[] chars = new char[numChar];
    
    for (int i = 0; i < parts; i++)
    {
      int charoffset = 4*i;
      // Each char is narrowed to one byte, so only characters up to 255 encode as their own byte.
      clearBytes[0] = (byte) s[i*3];
      clearBytes[1] = (byte) s[i*3+1];
      clearBytes[2] = (byte) s[i*3+2];

      _encode(chars, charoffset, clearBytes);
    }

    if (lastPart)
    {
      int i;
      for (i=0; i<remainder; i++)
        clearBytes[i] = (byte) s[parts*3 + i];
      for (i=remainder; i<3; i++)
        clearBytes[i] = 0;
      
      _encode(chars, parts*4, clearBytes);
    }
    string b64 = new String(chars);

    return b64;
  }
  
  private static void _encode(char[] chars, int charoffset, byte[] bytes)
  {
    int sixbit;

    sixbit = (bytes[0] >> 2) & 0x3f;
    chars[charoffset] = _codesymbols[sixbit];

    sixbit = ((bytes[0] << 4) & 0x30) | ((bytes[1] >> 4) & 0xf);
    chars[charoffset+1] = _codesymbols[sixbit];

    // Padding is decided by a zero byte rather than by position, so a real NUL character inside
    // the data also prints as '='.
    if (bytes[1] != 0)
    {
      sixbit = ((bytes[1] << 2) & 0x3c) | ((bytes[2] >> 6) & 0x3);
      chars[charoffset+2] = _codesymbols[sixbit];
    }
    else
      chars[charoffset+2] = '=';
      

    if (bytes[2] != 0)
    {
      sixbit = bytes[2] & 0x3f;
      chars[charoffset+3] = _codesymbols[sixbit];
    }
    else
      chars[charoffset+3] = '=';
  }

  private int _readEx(byte[] buffer, int offset, int size)
  {
    try
    {
      return _netStream.Read(buffer,offset,size);
    }
    catch (System.ObjectDisposedException e){
      throw new System.IO.IOException("NetStream is closed");
    }
  }

  private void _writeEx(byte[] buffer, int offset, int size)
  {
    try
    {
      _netStream.Write(buffer,offset,size);
      _netStream.Flush();
    }
    catch (System.ObjectDisposedException e){
      throw new System.IO.IOException("NetStream is closed");
    }
  }

	/// <summary>
	/// Pinger shared by all connections - there is only one global instance of it.
	/// </summary>
	private class Pinger
	{
    private System.Threading.Thread _t = null;

    internal Pinger()
		{
      _t = new Thread(new System.Threading.ThreadStart(this.Run));
      _t.IsBackground = true;
      _t.Start();
		}

		public void Stop()
		{
      if (_t != null)
      {
        _t.Interrupt();
      }
		}

		public void Run()
		{
			Thread.SetData(Thread.GetNamedDataSlot("name"), "EMS Connections Pinger");

			while (true)
			{
				try
				{
					Thread.Sleep((int) _pingInterval);

					// Work is done on a copy because links are removed from the shared list while
					// iterating.
					ArrayList list = (ArrayList) _links.Clone(); // we will change _links
					foreach (LinkTcp link in list)
					{
            System.IO.Stream stream = link._netStream;
						if ((stream == null) || link._state == CLOSED)
						{
							_links.Remove(link);
							continue;
						}
						
						if (link._state == INITIALIZED /* connecting */)
							continue;
            // A link that has its own pinger is dropped from the shared list and pinged only by
            // that pinger.
            if (link._localPinger != null)
            {
              _links.Remove(link);
              continue; // on to the next one
						}
            // The flag is set on one pass and cleared by any traffic, so a ping is sent only after
            // a full interval with no reads or writes.
            if (link._needPing)
            {
							Stream msg = new Stream(16);
							msg.WriteRvHeader(PING_MAGIC_NUMBER, MSG_HEADER_SIZE);
							try
							{
                // Writes go through the link's write lock so a ping never splits a frame being
                // written by a sender.
                link.SynchronizedNetStreamWrite(msg.buffer, 0, MSG_HEADER_SIZE);
							}
							catch (IOException)
							{
								_links.Remove(link);
								continue;
							}
            }
            else
            {
              link._needPing = true;
            }
          }
				}
				catch (ThreadInterruptedException)
				{
					return;
				}
			} // forever
		}
	}

	protected class LinkReader
	{
    private LinkTcp linkThis = null;

    internal Thread _thread = null;

    // if this Thread is stopped remotely it will only change the state
    // and it will stay in running state. We need our own running status
    private bool		running = false;

    internal LinkReader(LinkTcp linkInstance)
    {
      linkThis = linkInstance;

      _thread = new Thread(new ThreadStart(this.Run));
      try {
        _thread.IsBackground = true; }
      catch (ThreadStateException) { }

      // Sometimes while in the process of closing, the _socket is set to null
      // by another thread which causes us to get exceptions because we then
      // try to Read or Write on it.  Since we did not start a reader yet and
      // we are being shut back down, let's protect ourselves against that.

      lock(_shutdownLock)
      {
        // The check and the flag set share _shutdownLock with Disconnect, so Disconnect sees
        // either no reader at all or a reader it must wait for.
        if (linkThis.State == CLOSED)
          return;
        linkThis._readerStarted = true;
        _thread.Start();
      }
    }


    internal System.Threading.ThreadState ThreadState
    {
	    get
	    {
				// we need to fudge the state since thread might
	      // have exited and we would not know about it.
				if (running)
					return _thread.ThreadState;
				else
					return System.Threading.ThreadState.Stopped;
      }
    }

    internal bool IsBackground
    {
      set
      {
        _thread.IsBackground = value;
      }
      get
      {
        return _thread.IsBackground;
      }
    }

    public virtual void Run()
    {
      Thread.SetData(Thread.GetNamedDataSlot("name"), "EMS TCPLink Reader (" + linkThis._linkId.ToString() + ")");
      Work();
       
      // sender may still send messages and callback sent complete
      lock(_shutdownLock)
      {
        // Wakes any Disconnect that is waiting for the reader to finish.
        linkThis._readerStarted = false;
        Monitor.PulseAll(_shutdownLock);  // should be absolutely safe
      }
    }
    private void Work()
    {
      running = true;
      while (true) // reading messages
      {
        if (linkThis.State == CLOSED)
          break;
        byte[] buffer;
        try
        {
          // Stop and abort requests are checked both before and after the blocking read, so a
          // thread asked to stop processes no further frames.
          if ((Thread.CurrentThread.ThreadState & 
               (System.Threading.ThreadState.StopRequested | 
                System.Threading.ThreadState.Stopped | 
                System.Threading.ThreadState.AbortRequested | 
                System.Threading.ThreadState.Aborted))!=0)
             break;
          buffer = linkThis._ReadWireMsg();
          if (linkThis.State == CLOSED)
            break; //will not process it, may be we did close reading on purpose
          if ((Thread.CurrentThread.ThreadState & 
               (System.Threading.ThreadState.StopRequested | 
                System.Threading.ThreadState.Stopped | 
                System.Threading.ThreadState.AbortRequested | 
                System.Threading.ThreadState.Aborted))!=0)
             break;
          if (linkThis._netStream == null) // socket closed due to some error?
            break;
          if (buffer == null)
            continue; // ping message

          linkThis._In_count++;
          linkThis._linkHandler.onEventProcessMessage(buffer);

          if (linkThis.State == CLOSED)
            break;

          buffer = null;

        }
        catch (System.IO.IOException e)
        {
          if (linkThis.IsClosing())
          {
            // The state change is made under _sendLock so senders waiting in _DoReconnect see
            // CLOSED consistently.
            lock(linkThis._sendLock)
            {
              linkThis.State = CLOSED;
            }
            linkThis._linkHandler.onEventDisconnected(e, true);
          }
          else if (linkThis.State == CONNECTED) // still think we're connected?
          {
            // clean shutdown can signal us with an exception, so we check the state
            // to make sure it's a problem
            lock(linkThis._sendLock)
            {
              // Checked again under the lock because Disconnect may have closed the link after the
              // first check.
              if (linkThis.State == CONNECTED) // still think we're connected?
              {
              if (linkThis._DoReconnect(false))
              {
                // The reconnect put a new stream in place, so the reader goes on reading from it.
                continue;
              }
              }
            }

            // This is done outside the lock on _sendLock, otherwise
            // we could get into a deadlock when shutting down.
            linkThis.State = CLOSED;
            lock(_shutdownLock)
            {
              linkThis._readerStarted = false;
              Monitor.PulseAll(_shutdownLock);  // should be absolutely safe
            }
            if (linkThis.TraceTarget != 0)
              linkThis._printStackTrace(e);
            
            /* let the handler post to alert monitor or release from pending requests */
            linkThis._linkHandler.onEventDisconnected(e, false);
          }
          break;
        }
        catch (EMSException ex)
        {
          // clean shutdown can signal us with an exception, so we check the state
          // to make sure it's a problem
          /* these are the i/o exceptions generated by going into terminating state */
          Tibemsx.Print("TCPLink: aborting connection due to errors.");

          /* make sure the user sees this exception */
          Tibemsx.Print("TCPLink: last exception follows:");
          Tibemsx.Print(ex.StackTrace);
          
          if (linkThis.State == CONNECTED) // still think we're connected?
          {
            // The flag is cleared before Disconnect for the same reason as on a bad magic:
            // Disconnect runs on this thread and must not wait for it.
            lock(_shutdownLock)
            {
              linkThis._readerStarted = false;
              Monitor.PulseAll(_shutdownLock);  // should be absolutely safe
            }
            linkThis.Disconnect();
            linkThis.notifySendersOnDisconnect();
            
            linkThis._linkHandler.onEventDisconnected(ex, false);
          }
          
          break;
        }
        catch (System.NullReferenceException e)
        {
          if (linkThis.TraceTarget != 0)
            linkThis._printStackTrace(e);
          if (linkThis._Socket == null) // happens because of shutting down security window
            break;
          Tibemsx.Print(e.StackTrace);
        }
        catch (System.ObjectDisposedException e)
        {
          if (linkThis.TraceTarget != 0)
            linkThis._printStackTrace(e);
          // No need to do anything, close is closing
          continue;
        }
        catch (System.InvalidOperationException e) // secure
        {
          if (linkThis.TraceTarget != 0)
            linkThis._printStackTrace(e);
          // This is HIGHLY improbable, we are verifying cert before runninf reader
          break;
        }
        catch (System.Exception e)
        {
          Tibemsx.Print("Unexpected exception " + e.Message);
          if (linkThis.TraceTarget != 0)
            linkThis._printStackTrace(e);
           break;
        }
        
      } // end while (true)
      
      running = false;
    } // end Work()

	} // end of LinkReader

	// Periodically sends a ping message through the link.
	// One instance of this class runs per link.
	private class LocalPinger
	{
    private LinkTcp linkThis = null;
    internal Thread _t = null;
    internal bool _closed = false;

    // if this Thread is stopped remotely it will only change the state
    // and it will stay in running state. We need our own running status
    internal bool		_running = false;
    internal LocalPinger(LinkTcp linkInstance)
    {
      linkThis = linkInstance;

      _t = new Thread(new System.Threading.ThreadStart(this.Run));
      _t.IsBackground = true;
      _t.Start();
    }

    private bool SendPing()
    {
      // A ping is a header-only frame carrying the ping magic and a length of 8; the reader's
      // length check makes the receiving side drop it.
      Stream msg = new Stream(16);
      msg.WriteRvHeader(PING_MAGIC_NUMBER, MSG_HEADER_SIZE);
      try
      {
        linkThis.SynchronizedNetStreamWrite(msg.buffer, 0, MSG_HEADER_SIZE);
      }
      catch (Exception)
      {
        return false;
      }
      return true;
    }
    public void Run()
    {
      Thread.SetData(Thread.GetNamedDataSlot("name"), "EMS Connections Local Pinger");
      _running = true;
      while (true)
      {
        try
        {
          Thread.Sleep((int)(linkThis._localPingInterval));
          // Checked after sleeping because _StopPingers may set the flag while this thread is
          // asleep; the interrupt it sends wakes the thread early.
          if (_closed)
            break;
          // A failed write ends this pinger for good; the reader is left to detect and handle the
          // broken link.
          if (!SendPing())
            break;
        }
        catch (ThreadInterruptedException)
        {
          return;
        }
      }
      _running = false;
    }
  }
}
}
