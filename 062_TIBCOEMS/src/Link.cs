using System;
using System.Collections;
using System.Threading;

namespace TIBCO.EMS
{
	internal abstract class Link
	{
		public const int _TYPE_UNKNOWN = - 1;
		
		public const int _TYPE_SERVER = 0;
		public const int _TYPE_MULTICAST_DAEMON = 1;
		
		public const int _STATE_NOT_CONNECTED = 0;
		public const int _STATE_CONNECTED = 1;
		public const int _STATE_CLOSING = 2;
		public const int _STATE_CLOSED = 3;
		
		
		/// <summary>
		/// Chooses how Send treats a request that is in flight when the connection switches
		/// servers; SendRequest uses only ReconnectResend or ReconnectException.
		/// </summary>
		internal enum ResendMode : int
		{
			_ResendNoReconnectIgnore = 1,
			_ResendReconnectResend = 2,
			_ResendReconnectException = 3,
			_ResendReconnectIgnore = 4,
			// no reconnect here: a failed send waits for the reader's reconnect and is sent again
			_ResendNoReconnectKeepMsg = 5
		}

		/// <summary>
		/// Link states as named values of _state.
		/// </summary>
		internal static class LinkState
		{
			internal const int Connected = _STATE_CONNECTED;
		}

		internal interface ILinkEventHandler
		{
			void onEventDisconnected(System.Exception ex, bool duringClose);
			
			/// <summary> handle an explicit connect requested by the consumer - retry limits are
			/// ignored, hence the different method
			/// </summary>
			bool onEventReconnect();
			
			void onEventProcessMessage(byte[] bytes);
			
			/// <summary> get the terminating text, if any is available, for the failover event</summary>
			string getTerminatedText();
		}
		
		// 1.21 made public
		public static string GetProtocolName(int protocol)
		{
			switch (protocol)
			{
				case 1: 
					return "TCP";
				
				case 3: 
					return "HTTP";
				
				case 4: 
					return "HTTPS";
				
				default: 
					return "Invalid";
				
			}
		}
		
		protected const int TRACE_INCOMING = 0x0001;
		protected const int TRACE_OUTGOING = 0x0002;
		protected const int TRACE_BOTH = 0x0004;

		protected internal URL _linkURL = null;
		
		// 1.30 time the reader thread was last active
		internal long _lastActiveTime = 0;
		
		protected Hashtable _responses = new Hashtable () ;		// pending send requests as a map from response ID (an object) to Response
		
		public int _state = _STATE_NOT_CONNECTED;             
		
		protected object _lock = new System.Object();
		protected object _sendLock = new System.Object();    // need this to serialize request sending
		
		protected bool _debug = false;
		protected bool _debugPrintBrief = false;
		
		protected int _trace = 0;
		
		// traffic stats
		protected long _in_bytes = 0;
		protected long _out_bytes = 0;
		protected long _out_count = 0;
		protected long _in_count = 0;
		
		// props defined in constructor
		protected int _protocolVersion = - 1;
		protected string _userName = null;
		protected string _password = null;

		protected string _proxyHost = null;
		protected int _proxyPort = 0;
		protected string _proxyUsername = null;
		protected string _proxyPassword = null;

		protected string _linkId = null;

		// 1.4 added this
		protected bool _shouldReconnect = false;

		protected Hashtable _properties = null;
		
		// client would try to reconnect after close due to threads still running; need to know when closing has
		// begun
		protected object _closingLock = new System.Object();
		protected bool _closing = false;
		
		protected ILinkEventHandler _linkHandler = null;
		
		// 1.31 allow message-specific tracing
		protected short _traceTarget = 0;

		internal int _type = _TYPE_UNKNOWN;

		private IntKey _responseKey = new IntKey();
		
		
		/// <summary> Creates a link that reports to the given event handler.</summary>
		protected Link(ILinkEventHandler linkHandler)
		{
			_linkHandler = linkHandler;
			_lastActiveTime = Utilities.GetCurrentTimeInMillis();
		}
		
		
		/// <summary> Factory method.</summary>
		public static Link Create(ILinkEventHandler linkHandler, URL url)
		{
			// A null URL falls back to the local server on the default port.
			if (url == null)
			{
				// defult connection to localhost
				url = URL.Parse("tcp://localhost:7222");
			}

			// Protocol 1 selects TCP and 2 selects SSL; every other value, including those that
			// GetProtocolName can name, is rejected here.
			switch (url.Protocol)
			{
				
				case 1: 
					return new LinkTcp(linkHandler);
				
				case 2:
					return new LinkSSL(linkHandler);

				default:
					throw new EMSException("Protocol not supported");

			}
		}

		public virtual void SetPing(int second)
		{
		}

		
		internal abstract void Connect(URL url);

		internal abstract bool Reconnect(URL url);

		public abstract void Start();

		internal abstract bool isConnected();

		internal abstract bool isClosed();

		internal abstract void closeSocket();

		// 1.4 added this since exception handling code will no longer disconnect a link
		internal abstract void Disconnect();

		public int State
		{
			get { return _state;  }

			set { _state = value; }
		}
		
		
		/// <summary> synchronous request/reply sending; the client must write the
		/// request to this Link
		/// </summary>
		public abstract Message SyncSendRequest(Object data, long timeout);
		
		/// <summary> asynchronous sending of request - use SyncSendRequest() for synchronous request/reply.</summary>
		public abstract void Send(System.Object data, ResendMode resend_mode);
		
		// needed by session to get at the count for create producer request/response that have now been transferred
		// to syncSendRequest()
		internal long _In_count
		{
			get { return _in_count; }
			set { _in_count = value; }
		}
		
		// needed by session to stop session heartbeat pinging thread
		internal virtual void _StopPingers()
		{
		}

		public Message SendRequestMsg( Message msg, long timeout)
		{
			return SendRequest( msg, msg.ResponseID, timeout, null, true);
		}

		public Message SendRequestMsg( Message msg, long timeout, IResponseCallback callback)
		{
			return SendRequest( msg, msg.ResponseID, timeout, callback, true);
		}

		/// <summary>
		/// Blocks until the reply with responseID arrives and returns it; a reply left null by
		/// PushConnectionRequests comes back as null.
		/// </summary>
		public virtual Message SendRequest( /* and response ID */ Object request, int responseID, long timeout, IResponseCallback callback, bool resend)
		{
			IntKey reqKey = null;
			Response response = null;

			ResendMode resendMode = 0;
			if ( resend)
				resendMode = ResendMode._ResendReconnectResend;
			else
				resendMode = ResendMode._ResendReconnectException;

			while (true)
			{
				// 1.7 we need to create a response key for each request to distinguish different connections
				reqKey = new IntKey( responseID);
			
				response = new Response();
				response.Callback = callback;
			
				// bugid644 - synch on _sendLock to prevent a session close from proceeding while we are sending
				lock ( _sendLock)
				{
					lock ( _lock)
					{
						if (_state != _STATE_CONNECTED)
						{
							throw new EMSException( "Connection is closed");
						}
						try
						{
							// Registering before Send means a reply that comes back quickly always
							// finds its entry; on a duplicate ID the older entry is replaced, and
							// its waiter will only wake by timeout or a push.
							_responses.Add(reqKey, response); // 1.7 Use request key - before, was the response ID
						}
						catch ( ArgumentException )
						{
							// 1.24 behavior change - replace the existing entry
							_responses.Remove( reqKey);
							_responses.Add( reqKey, response);
						}
					}
					try
					{
						Send(request, resendMode);
					}
					catch (EMSException e)
					{
						lock ( _lock)
						{
							// A failed send must not leave an entry that nothing will ever answer.
							_responses.Remove( reqKey);
						}
						throw e;
					}
				}
				// wait for the response:
				// -> timeout below -1: wait -timeout msec
				// -> otherwise: wait forever
				EMSException error = null;
					
				// A reply that arrives before this lock is taken has already set Status and
				// pulsed, so checking for ZERO first keeps the wait from blocking on a pulse that
				// was missed.
				lock (response)
				{
					if (response.Status == Response.ZERO)
					{
						try
						{
							if (timeout < - 1)
							{
								// Only a timeout below -1 is bounded, as -timeout milliseconds;
								// for example -5000 waits at most 5000 ms, while -1, 0 and any
								// positive value wait until pulsed.
								System.Threading.Monitor.Wait(response, ( int) (-timeout));
							}
							else
							{
								System.Threading.Monitor.Wait(response);
							}
						}
						catch (System.Threading.ThreadInterruptedException e)
						{
							error = Tibemsx.BuildException("InterruptedException has occurred while waiting for server response", null, e);
						}
					}
				}
					
				// The entry is removed whatever the outcome, so a timed-out or interrupted wait
				// leaves nothing behind for a late reply to find.
				lock ( _lock)
				{
					_responses.Remove( reqKey);
				}

				// Status 4 marks a request pushed out by a switchover; with resend the loop builds
				// a fresh key and Response and sends again, otherwise it fails.
				if ( response.Status == 4)
				{
					if ( !resend)
					{
						error = Tibemsx.BuildException( "Send failed due to fault-tolerant switch", null, null);
					}
					else
					{
						continue;
					}
				}

				if (error != null)
				{
					throw error;
				}
				break;
			} // while (true)

			return response.Reply;
		} 
		
		
		// This must be overloaded if a server response and 
		// a message delegate are not to be sent.
		public virtual void ProcessResponse(Message message, long responseID)
		{
			Response response = null;
			
			// _responseKey is one shared instance reused for lookups; it is filled in only under
			// _lock, as in PushConnectionRequests, so no other thread can overwrite it meanwhile.
			lock (_lock)
			{
				_responseKey.Key = ( int) responseID;
				// A reply with no pending entry, such as one that arrives after the caller gave up
				// waiting, is dropped without any error.
				response = (Response) _responses[_responseKey];
				_responses.Remove( _responseKey);
			}
			
			if (response == null)
			{
				return ;
			}
			
			lock (response)
			{
				response.Reply = message;
				response.Status = 1;
				
				if (response.Callback != null)
				{
					// The callback runs while the response lock is held and before the waiting
					// thread is woken.
					response.Callback.OnResponse( message);
				}
				System.Threading.Monitor.Pulse(response);
			}
		}
		
		public virtual void PushRequests(byte pushMode)
		{
			ICollection values;
			
			lock (_lock)
			{
				values = _responses.Values;
				// Every waiter is woken with pushMode as its status, then the table is emptied so
				// later replies for those IDs are ignored.
				foreach (Response response in values)
				{
					if (response != null)
					{
						lock (response)
						{
							response.Status = pushMode;
							System.Threading.Monitor.Pulse(response);
						}
					}
				}
				// 1.10 we must clear the list of responses as we send them error response messages
				_responses.Clear();
			}
		}
		
		// 1.24 only wrap connection requests, not all requests
		// only used by ConnectionFactory - push only connection requests, leave other pending requests hopefully to complete properly
		internal void PushConnectionRequests(byte pushMode, Hashtable connectionRequests)
		{
			Response response = null;
			IEnumerator it;
			int i;
			
			lock (_lock)
			{
				it = connectionRequests.Keys.GetEnumerator();
				while (it.MoveNext())
				{
					// Keys of connectionRequests must be boxed ints, or this cast throws.
					i = ( int) it.Current;
					_responseKey.Key = i;
					response = (Response) _responses[_responseKey];
					if (response != null)
					{
						lock (response)
						{
							response.Status = pushMode;
							response.Reply = null;
							System.Threading.Monitor.Pulse(response);
						}
					}
				}
			}
		}
		
		public void setUserNamePassword(string name, string password)
		{
			// force empty to null
			if (name != null && name.Length == 0)
				_userName = null;
			else
				_userName = name;
			if (password != null && password.Length == 0)
				_password = null;
			else
				_password = password;
		}

		// 1.21
		public string UserName
		{
			get { return _userName; }
		}

		// 1.21
		public string Password
		{
			get { return _password; }
		}

		public void setProxyInfo( string host, int port, string username, string password)
		{
			_proxyHost = host;
			_proxyPort = port;
			_proxyPassword = password;
			_proxyUsername = username;
		}
		
		public int PrococolVersion
		{
      get { return _protocolVersion;  }
		  set { _protocolVersion = value; }
		}

		public string LinkId
		{
			set { _linkId = value;  }
		}

		public int Type
		{
			set {_type = value; }
		}

		public bool shouldReconnect
		{
			get { return _shouldReconnect; }

			set { _shouldReconnect = value; }
		}

		public Hashtable Properties
		{
			get { return _properties; }
			set { _properties = value; }
		}

		// 1.4 moved here from LinkTCP
		// close stops ping sending thread, sending of close msg to server, and closing of socket.
		public void SetClosing()
		{
			lock(_closingLock)
			{
				_closing = true;
			}
		}

		// close stops ping sending thread, sending of close msg to server, and closing of socket.
		public bool IsClosing()
		{
			lock (_closingLock)
			{
				return _closing;
			}
		}
		
		public short TraceTarget
		{
			get { return _traceTarget; }
			set { _traceTarget = value; }
		}
	}
}
