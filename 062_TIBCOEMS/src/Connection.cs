/*
 * Maintains one client connection to a messaging server and, optionally, a second link to a
 * multicast daemon. _Create reads the attempt, timeout and multicast settings, parses the URL
 * list, and tries each URL in turn with an init request/reply handshake. Incoming bytes from
 * either link come back through the link event handler classes into _ProcessMessage, which routes
 * data messages to consumers found in the connection's session and consumer tables. When a link
 * drops, the handler either runs a fault tolerant reconnect that walks the URL list, or runs
 * disconnect handling that closes everything and calls the exception callbacks. Static state is
 * shared by all connections: the _connections list, one heartbeat Checker thread and one DOT
 * thread for dups-ok acknowledgements.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Threading;
using System.IO;
using System.Net;

namespace TIBCO.EMS
{
    /// <summary>
    /// The Connection class
    /// </summary>
    public class Connection
    {    

    /// <summary>
    /// Clock skew in milliseconds under which the server/client UTC difference is ignored:
    /// _DoInitMsg turns a measured offset of 80 into 0, but keeps 150.
    /// </summary>
    internal const int _UTC_OFFSET_MIN = 100; 
/// <summary>The close reason while the connection closed by user.</summary>
    private const int _CLOSED_USER = 1;
/// <summary>The close reason while the connection closed by server.</summary>
    private const int _CLOSED_SERVER = 2;
/// <summary>The close reason while the connection closed by timeout.</summary>
    private const int _CLOSED_TIMEOUT = 3;
/// <summary>Exception handler.</summary>
    private event EMSExceptionHandler _handleException
    {
        // These accessors lock on the instance, while the public ExceptionHandler event locks
        // _lock, so the two paths do not exclude each other.
        [MethodImpl(MethodImplOptions.Synchronized)]
        add
        {
            _exceptionHandler += value;
        }
        [MethodImpl(MethodImplOptions.Synchronized)]
        remove
        {
            _exceptionHandler -= value;
        }
    }
/// <summary>
    /// Get the text describing why the connection was closed.
    /// </summary>
    internal string _getTerminatedText()
    {
        // _closedReason is set to _CLOSED_USER by a user close and to _CLOSED_TIMEOUT by the
        // Checker. Any other value, including the initial 0 and _CLOSED_SERVER, gets the generic
        // text.
        switch(_closedReason) {
        case _CLOSED_USER: 
                return "Connection closed by user";
            case _CLOSED_TIMEOUT: 
                return "Connection has been terminated due to missing server heartbeats";
            default:  
                return "Connection has been terminated";
        }
    }

/// <summary>
    /// Create checker thread
    /// </summary>
    private void _createChecker()
    {
        // _checker is static, so locking the static _checkerLock keeps the process to a single
        // checker thread, however many connections call this.
        lock(_checkerLock)
        {
            if(_checker != null)
            	return;

            // The thread is created only after an init reply has supplied both heartbeat values
            // (shbc and ctms). A later connection or reconnect that does receive them creates it
            // then.
            if(_serverHeartbeatClient <= 0 || _clientTimeoutServer <= 0)
            	return;

            _checker = new Checker(this);
        }
    }
/// <summary>
    /// Reset server heartbeats configuration.
    /// </summary>
    // forget server heartbeats information 
    private void _resetServerHeartbeats()
    {
        // Called at the start of a reconnect, so the old server's heartbeat limits do not apply.
        // The Checker skips this connection until a new init reply sets both values again.
        _serverHeartbeatClient = 0;
        _clientTimeoutServer = 0;
    }
/// <summary>
    /// The urls configure to connection.
    /// </summary>
    internal string Urls
    {
        get
        {
            // Both the list and the index are read into locals once. The walk then runs on that
            // snapshot, even if a reconnect changes the fields meanwhile.
            ArrayList urls = _urls;
            int index = _urlIndex;
            string S = "";
            
            if (urls == null || urls.Count == 0)
	    	return null;

            // Builds a circular walk that starts at the current index and wraps to 0. With URLs
            // u1,u2,u3 and index 1 the result is "u2,u3,u1", so the active URL comes first.
            int i = _urlIndex;
            bool first = true;
            while(true)
            {
                URL url = (URL)urls[i];
		if(!first) 
		    S += ",";
		first= false;

		S += url.Url;

                i++;
                if (i == urls.Count)
                {
                    i = 0;
                }
                if (i == index)
                {
                    break;
                }
            }
            
            return S;
        }
    }
/// <summary> 
    /// The connect's url count.
    /// </summary>
    internal int UrlCount
    {
        get
        {
           // Returns 0 before _Create has parsed any URLs.
           ArrayList urls = _urls;
           if(urls == null)
           	return 0;

           return urls.Count;
        }
    }
/// <summary>EMS server version.</summary>
    internal short ServerVersionMajor
    {
        get
        {
            return _server_version_major;
        }
    }
/// <summary> EMS server update version. </summary>
    internal short ServerVersionMinor
    {
        get
        {
            return _server_version_minor;
        }
    } 
/// <summary>EMS server complete version info string. </summary>
    internal string ServerVersion
    {
        get
        {
            // Filled from the "version" property of the init reply. It becomes "<unknown>" when
            // any of the version properties cannot be read.
            return _server_version;
        }
    }
/// <summary> EMS connection request timeout in msec. </summary>
    internal long RequestTimeout
    {
        get
        {
            // Starts at 60000 and is set to 60000 again after each successful handshake in
            // _DoInitMsg.
            return _requestTimeout;
        }
    }
/// <summary>EMS connection request priority. </summary>
    internal int RequestPriority
    {
        get
        {
            return _requestPriority;
        }
    }
/// <summary>EMS back end link connector. </summary>
    internal Link _Link
    {
        get
        {
            return _link;
        }
    }
/// <summary>
    /// The connections properties.
    /// </summary>
    internal Hashtable _Properties
    {
        get
        {
            return _properties;
        }
    }
/// <summary>
    /// The connections password.
    /// </summary>
    internal byte[] _Password
    {
        get
        {
            // Holds the output of Tibemsx.ManglePassword, not the text the caller passed, and
            // stays null when no password or an empty one was given.
            return _password;
        }
    }   
/// <summary>
    /// IsClosed.
    /// </summary>
    ///
    public bool IsClosed
    {
        get
        {
            // Set once by _Close and never cleared in this class, so a closed connection object
            // cannot be reopened.
            return _closed;
        }
    }
/// <summary>
    /// Invalid.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    [Obsolete("EMS clients should no longer use this method; it has been deprecated.")]
    public bool IsSecure
    {
        get
        {
            // Reads the same field as IsServerSecure. It defaults to true and is overwritten only
            // when the init reply carries "secure".
            return _secure;
        }
    }
/// <summary>
    /// IsSecure.
    /// </summary>
    ///
    internal bool IsServerSecure
    {
        get
        {
            return _secure;
        }
    }
/// <summary>
    /// IsStarted.
    /// </summary>
    ///
    internal bool IsStarted
    {
        get
        {
            // Becomes true only inside StartCB when the start reply succeeds, and false in _Stop
            // and _Close.
            return _started;
        }
    }
/// <summary>
    /// EMS connection id.
    /// </summary>
    ///
///  <remarks> This is here for internal use only. Applications should not depend on this.</remarks>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public long ConnID
    {
        get
        {
            // Zero until the first successful handshake assigns it from "conid". It is then sent
            // back on reconnect so the server can match the connection.
            return _connid;
        }
    }
/// <summary>
    /// EMS protocol version of the connection.
    /// </summary>
    internal int ProtocolVersion
    {
        get
        {
            return _link.PrococolVersion;
        }
    }

    /// <summary>
    /// Process-wide host identity, filled once by _DetermineHost and added as "host" and "ipaddr"
    /// to every server and daemon init request.
    /// </summary>
    private static string _hostName = null;
    private static long _hostIPAddrLong = 0;
    private static object _hostLock = new object();
    /// <summary>
    /// Set to true before the lookup is tried, so a failed lookup is not repeated. Later
    /// connections simply send no host data.
    /// </summary>
    private static bool _hostDetermined = false;

    /// <summary>
    /// Determine the host IP address.
    /// </summary>
    private static void _DetermineHost()
    {
        IPAddress nextAddr;

        // The static lock means only the first caller performs the DNS lookup; concurrent callers
        // wait, then see _hostDetermined already set.
        lock(_hostLock)
	{
            try
            {
            	if(!_hostDetermined)
                {
              	    _hostDetermined = true;

                    // Only the first entry of the resolved address list is used.
                    _hostName = Dns.GetHostName();
                    nextAddr = Dns.GetHostEntry(_hostName).AddressList[0];

					if(nextAddr != null)
					{
						// The address bytes are read as a single integer and converted from
						// network to host order. For a 4-byte address a.b.c.d this gives the value
						// a*2^24 + b*2^16 + c*2^8 + d.
						if( nextAddr.GetAddressBytes().Length == 4 )
						{
							_hostIPAddrLong = IPAddress.NetworkToHostOrder(BitConverter.ToInt32(nextAddr.GetAddressBytes(), 0));
						}
						else if( nextAddr.GetAddressBytes().Length == 8 )
						{
							_hostIPAddrLong = IPAddress.NetworkToHostOrder(BitConverter.ToInt64(nextAddr.GetAddressBytes(), 0));
						}
					}
                }

                // The successful path returns here and skips the reset below.
                return;
            }
            catch(System.Net.Sockets.SocketException)
            {
                // fall into the code below
            }
            catch(System.ArgumentNullException)
            {
                // fall into the code below
            }
            catch(SecurityException)
            {
                // fall into the code below
            }

            // Reached only after one of the caught exceptions. Clearing both values makes
            // _DoInitMsg and _DoInitMsgMd leave out "host" and "ipaddr".
            _hostName = null;
            _hostIPAddrLong = 0;
        }		// end of lock(_hostLock)
    }

    /// <summary>
    /// Apply connect and reconnect attempt settings from the properties and the environment.
    /// </summary>
    private void _SetConnectAttemptParms(Hashtable props)
    {
        // Settings come in three layers: factory properties first, then the Tibemsx environment
        // values override them, and finally low values are clamped. A property counts only if it
        // is a boxed int above zero; anything else leaves the field's default.
        int count = 0;
        int delay = 0;
        string attempts, part;
        object value = null;

        if(props != null)
        {
            // For example, attemptcount 5 with attemptdelay 0 sets the count to 5 and leaves the
            // delay at its default of 500.
            count = delay = 0;
            value = props["TIBCO.EMS.connect.attemptcount"];
            if(value != null && value is int) count = (int)value;
            if(count > 0) _connect_attempt_count = count;

            value = props["TIBCO.EMS.connect.attemptdelay"];
            if(value != null && value is int) delay = (int)value;
            if(delay > 0) _connect_attempt_delay = delay;

            count = 0;
            value = props["TIBCO.EMS.connect.attempttimeout"];
            if(value != null && value is int) count = (int)value;
            if(count > 0) _connectAttemptTimeout = count;

            count = delay = 0;
            value = props["TIBCO.EMS.reconnect.attemptcount"];
            if(value != null && value is int) count = (int)value;
            if(count > 0) _reconnect_attempt_count = count;

            value = props["TIBCO.EMS.reconnect.attemptdelay"];
            if(value != null && value is int) delay = (int)value;
            if(delay > 0) _reconnect_attempt_delay = delay;

            count = 0;
            value = props["TIBCO.EMS.reconnect.attempttimeout"];
            if(value != null && value is int) count = (int)value;
            if(count > 0) _reconnectAttemptTimeout = count;
        }

        // The environment value has the form "count,delay". For example, "10,1000" gives 10
        // attempts spaced 1000 ms apart. A part that does not parse becomes 0, which leaves the
        // earlier value in place.
        attempts = Tibemsx.ConnectAttempts;
        if(attempts != null)
        {
            count = delay = 0;
            string[] parts = attempts.Split(',');
            if(parts.Length > 0)
            {
                part = parts[0].Trim();
                // The count parse catches any exception, but the delay parse below catches only
                // FormatException. Other parse errors for the delay therefore leave this method as
                // exceptions.
                try {
                    count = int.Parse(part);
                } catch(Exception) {
                    count = 0;
                }
            }
            if(parts.Length > 1)
            {
                part = parts[1].Trim();
                try {
                    delay = int.Parse(part);
                } catch(FormatException) {
                    delay = 0;
                }
            }
            if(count > 0) _connect_attempt_count = count;
            if(delay > 0) _connect_attempt_delay = delay;
        }

        // A positive environment timeout overrides any property value.
        if(Tibemsx.ConnectAttemptTimeout > 0)
            _connectAttemptTimeout = Tibemsx.ConnectAttemptTimeout;

        // Same "count,delay" parsing as for connect attempts, but applied to reconnect settings,
        // and every parse exception is caught.
        attempts = Tibemsx.ReconnectAttempts;
        if(attempts != null)
        {
            count = delay = 0;
            string[] parts = attempts.Split(',');
            if(parts.Length > 0)
            {
                part = parts[0].Trim();
                try {
                    count = int.Parse(part);
                } catch(Exception) {
                    count = 0;
                }
            }
            if(parts.Length > 1)
            {
                part = parts[1].Trim();
                try {
                    delay = int.Parse(part);
                } catch(Exception) {
                    delay = 0;
                }
            }
            if(count > 0) _reconnect_attempt_count = count;
            if(delay > 0) _reconnect_attempt_delay = delay;
        }

        if(Tibemsx.ReconnectAttemptTimeout > 0)
            _reconnectAttemptTimeout = Tibemsx.ReconnectAttemptTimeout;

        // Floors are applied after all layers: delays under 250 ms become 250 and timeouts under
        // 100 ms become 100. For example, a delay of 100 becomes 250. Zero is kept, and a zero
        // timeout means no timeout thread is used.
        if(_connect_attempt_delay > 0 && _connect_attempt_delay < 250)
            _connect_attempt_delay = 250;
        if(_connectAttemptTimeout > 0 && _connectAttemptTimeout < 100)
            _connectAttemptTimeout = 100;
        if(_reconnect_attempt_delay > 0 && _reconnect_attempt_delay < 250)
            _reconnect_attempt_delay = 250;
        if(_reconnectAttemptTimeout > 0 && _reconnectAttemptTimeout < 100)
            _reconnectAttemptTimeout = 100;
    }

    /// <summary>
    /// Apply multicast settings from the properties and the environment.
    /// </summary>
    private void _SetMulticastParms(Hashtable props)
    {
        // A property can switch multicast on or off, but the environment can only switch it off. A
        // non-null daemon string from the environment always replaces the property value.
        object value = null;

        if(props != null)
        {
            value = props["TIBCO.EMS.multicast.enabled"];
            if(value != null && value is bool) _multicastEnabled = (bool)value;

            value = props["TIBCO.EMS.multicast.daemon"];
            if(value != null && value is string) _multicastDaemon = (string)value;
        }

        if(!Tibemsx.MulticastEnabled)
            _multicastEnabled = false;

        if(Tibemsx.MulticastDaemon != null)
            _multicastDaemon = Tibemsx.MulticastDaemon;
    }

    private void _startConnectTimeoutThread(int timeout)
    {
        // An existing timeout thread is reused if the field is still set. Otherwise a new one is
        // bound to the current _link. Exceptions from starting it, such as starting an already
        // started thread, are swallowed.
        if(_connectTimeoutThread == null)
            _connectTimeoutThread = new ConnectTimeoutThread(timeout, _link);

        try {
            _connectTimeoutThread._start();
        } catch(Exception) {
        }
    }

    private void _notifyConnectTimeoutThread(bool ignoreFailure, bool connected)
    {
        // After notifying, the field is cleared so the next attempt creates a fresh thread. Each
        // ConnectTimeoutThread therefore serves one connect or reconnect attempt.
        if(_connectTimeoutThread != null)
        {
            _connectTimeoutThread._notify(ignoreFailure, connected);
            _connectTimeoutThread = null;
        }
    }

    private bool _shouldReconnectServer()
    {
        // Links are told to reconnect only when more than one URL is configured, because
        // _Reconnect gives up at once with a single URL.
        if(_urls == null)
            return false;

        return _urls.Count > 1;
    }

    /// <summary>
    /// Connect to the first reachable server of the configured urls.
    /// </summary>
    private void _Create(CFImpl factory, string urlString, string clientID,
            string userName, string password, Hashtable properties)
    {
        // The properties are stored before the URLs are parsed, because every link created below
        // is handed the same Hashtable.
        _isAdmin = factory._IsAdmin;
        _SetConnectAttemptParms(properties);
        _SetMulticastParms(properties);
        _properties = properties;

        // Credentials come from the properties only when no user name was passed. Both values must
        // be strings, and either one present replaces the user name and the password together,
        // possibly with null.
        if(userName == null && properties != null)
        {
            object propUser = properties["TIBCO.EMS.factory.username"];
            if(propUser != null && !(propUser is string))
                throw new EMSException("Invalid value of TIBCO.EMS.factory.username");

            object propPassword = properties["TIBCO.EMS.factory.password"];
            if(propPassword != null && !(propPassword is string))
                throw new EMSException("Invalid value of TIBCO.EMS.factory.password");

            if(propUser != null || propPassword != null)
            {
                userName = propUser as string;
                password = propPassword as string;
            }
        }

        // A client ID set on the factory takes precedence over the one passed in.
        _clientID = factory.ClientID;
        if(_clientID == null)
            _clientID = clientID;

        // An EMSDTCConnection cannot be created without a client ID from either source.
        if(this is EMSDTCConnection && _clientID == null)
            throw new EMSException("ClientID cannot be null while creating EMSDTCConnection");

        // A null or empty URL string falls back to a single default entry from URL.Parse(null). A
        // non-empty string that does not parse is an error.
        _urls = URL.ParseMultiple(urlString);
        if(_urls == null)
        {
            if(urlString != null && urlString.Length > 0)
                throw new EMSException("Invalid server URL specification: " + urlString);

            // Both branches wrap the list with ArrayList.Synchronized, because it is later read by
            // link callback threads and by public members such as ActiveURL and ToString.
            _urls = ArrayList.Synchronized(new ArrayList());
            _urls.Add(URL.Parse(null));
        }
        else
        {
            _urls = ArrayList.Synchronized(_urls);
        }

        // Every URL must use the protocol of the first one. A list that mixes two protocols is
        // rejected before any connect is tried.
        if(_urls.Count > 1)
        {
            int protocol = 0;
            int count = 0;
            foreach(URL u in _urls)
            {
                if(count == 0)
                    protocol = u.Protocol;
                else if(protocol != u.Protocol)
                    throw new EMSException("Illegal to use different protocols when multiple URLs are specified");
                count++;
            }
        }

        if(_urls.Count == 0)
            throw new EMSException("Invalid URL");

        // Empty strings are turned into null. The init request then says "anonymous" and carries
        // no "pass" property.
        if(userName != null && userName.Length == 0)
            userName = null;
        _userName = userName;

        if(password != null && password.Length == 0)
            password = null;
        // Only the mangled form of the password is kept in the connection.
        if(password != null)
            _password = Tibemsx.ManglePassword(password);

        _DetermineHost();

        _metaData = new ConnectionMetaData(this);
        // _clear marks a connection on which nothing has been done yet. Start, Stop, CreateSession
        // and listener changes clear it, and the ClientID setter refuses to work once it is false.
        _clear = true;

        // Proxy settings are kept on the connection and also passed to each link created below.
        _proxyHost = factory._proxyHost;
        _proxyPort = factory._proxyPort;
        _proxyUsername = factory._proxyUsername;
        _proxyPassword = factory._proxyPassword;

        URL url = null;
        bool multipleUrls = _urls.Count > 1;
        EMSException lastException = null;
        bool rejected = false;
        EMSException timeoutException = null;

        // The outer loop repeats the whole URL list _connect_attempt_count times, and the inner
        // loop walks URLs from index 0. With the default count of 2 and three URLs, up to six
        // connects are tried.
        for(int attempt = 0; attempt < _connect_attempt_count; attempt++)
        {
            if(attempt > 0)
            {
                try
                {
                    // The sleep between passes adds 0–99 ms of random jitter, so a 500 ms delay
                    // sleeps between 500 and 599 ms.
                    Random random = new Random((int)Utilities.GetCurrentTimeInMillis());
                    Thread.Sleep(_connect_attempt_delay + (int)(random.NextDouble() * 100));
                }
                catch(ThreadInterruptedException)
                {
                    // An interrupt during this sleep ends _Create without throwing.
                    return;
                }
            }

            _urlIndex = 0;
            while(_urlIndex < _urls.Count)
            {
                url = (URL)_urls[_urlIndex];
                // Each URL gets a new link whose event handler calls back into this connection.
                _link = Link.Create(new ServerLinkEventHandler(this), url);
                _link.setUserNamePassword(userName, password);
                _link.setProxyInfo(factory._proxyHost, factory._proxyPort, factory._proxyUsername, factory._proxyPassword);
                _link.shouldReconnect = _shouldReconnectServer();
                _link.Properties = _properties;

                // The timeout thread closes the socket if connect plus handshake do not finish in
                // time. That close makes Connect or the init request fail, and the exception lands
                // in the catch below.
                if(_connectAttemptTimeout > 0)
                {
                    _startConnectTimeoutThread(_connectAttemptTimeout);
                    timeoutException = null;
                }

                try
                {
                    _link.Connect(url);
                    // A reply of type 10 counts as success here and everywhere else in this class.
                    // Any other reply, or null, is turned into an exception by
                    // Tibemsx.BuildException.
                    Message response = _DoInitMsg(true, null);
                    _link.SetPing(_pingInterval);

                    if(response != null && response.Type == 10)
                    {
                        // Adding the connection to the static list is what makes the Checker and
                        // DOT threads see it.
                        lock(_connections)
                        {
                            try {
                                _connections.Add(this);
                            } catch(ArgumentException) {
                                _connections.Remove(this);
                            }
                        }
                        // The timeout thread is told "connected" before the link is started, so it
                        // will not close the socket. The Checker is created afterwards because
                        // only now are the heartbeat values known.
                        _notifyConnectTimeoutThread(false, true);
                        _link.Start();
                        _createChecker();
                        return;
                    }

                    _link.Disconnect();
                    _notifyConnectTimeoutThread(true, false);
                    lastException = Tibemsx.BuildException(response);
                }
                catch(EMSException ex)
                {
                    _link.Disconnect();
                    lastException = ex;
                    // The timeout thread's exception is read before _notifyConnectTimeoutThread
                    // clears the field.
                    if(_connectTimeoutThread != null)
                    {
                        timeoutException = _connectTimeoutThread._getExceptionByTimeoutThread();
                        _notifyConnectTimeoutThread(true, false);
                    }
                }

                // The index moves past each failed URL, so after a failure it points one beyond
                // it. The error text below uses _urlIndex - 1 to name the URL that failed.
                _urlIndex++;

                // A rejection (invalid client ID, resource allocation or security) stops all
                // further URLs and attempts, since another try would be refused the same way.
                if(_ServerRejectedClient(lastException))
                {
                    rejected = true;
                    break;
                }
            }

            if(rejected)
                break;
        }

        if(lastException != null)
        {
            // With several URLs the message is rebuilt to list them all and name the failing one.
            // The three rejection types keep their type; any other error becomes a plain
            // EMSException that links the inner exception, or the original if there is none.
            if(multipleUrls)
            {
                EMSException newException = null;
                string text = "Failed to connect to any server at: " + urlString +
                              " [Error: " + lastException.Message +
                              ": url that returned this exception = " +
                              ((URL)_urls[_urlIndex - 1]).FullURL + " ]";

                if(lastException is SecurityException)
                    newException = new SecurityException(text);
                else if(lastException is ResourceAllocationException)
                    newException = new ResourceAllocationException(text);
                else if(lastException is InvalidClientIDException)
                    newException = new InvalidClientIDException(text);
                else
                {
                    newException = new EMSException("Failed to connect to any server at: " + urlString);
                    newException.LinkedException = lastException.InnerException != null ? lastException.InnerException : lastException;
                }
                lastException = newException;
            }

            // Unless the server rejected the client, a timeout recorded by the watchdog replaces
            // the exception. It is used directly for one URL and wrapped for several.
            if(!rejected && timeoutException != null)
            {
                if(multipleUrls)
                    lastException = new EMSException("Failed to connect to any server at: " + urlString + "[Error: " + timeoutException.Message);
                else
                    lastException = timeoutException;
            }

            throw lastException;
        }

        // Reached only when the loops end with no exception recorded.
        _notifyConnectTimeoutThread(true, false);
        throw new EMSException("Failed to connect to any server at: " + urlString);
    }

    private bool _ServerRejectedClient(EMSException e)
    {
        // These three types are the ones that stop the connect loops in _Create and _createMdLink.
        return e != null && (e is InvalidClientIDException || e is ResourceAllocationException || e is SecurityException);
    }

    private Message _DoInitMsg(bool firstConnect, Stream[] streams)
    {
        return _DoInitMsg(firstConnect, streams, false);
    }

    /// <summary>
    /// Send the connection init request and apply the server's reply.
    /// </summary>
    private Message _DoInitMsg(bool firstConnect, Stream[] streams, bool lic)
    {
        // The request carries the provider version, a user name, whether several URLs are
        // configured ("conft") and the temporary-destination mode ("newtmp").
        Message req = new Message(12);
        req.ResponseID = Tibemsx.ResponseID;
        req.SetShortProperty("major", (short)Tibemsx.ProviderMajorVersion);
        req.SetShortProperty("minor", (short)Tibemsx.ProviderMinorVersion);
        req.SetShortProperty("update", (short)Tibemsx.ProviderUpdateVersion);
        req.SetStringProperty("cltype", "#");
        req.SetStringProperty("user", _userName != null ? _userName : "anonymous");
        req.SetBooleanProperty("conft", _urls.Count > 1);
        req.SetBooleanProperty("newtmp", _newTempDests);

        // Admin factories and license requests both set "admin"; only license requests also set
        // "lic".
        if(_isAdmin || lic)
            req.SetBooleanProperty("admin", true);
        if(lic)
            req.SetBooleanProperty("lic", true);
        if(this is XAConnection)
            req.SetBooleanProperty("cxa", true);

        bool authOnly = false;
        LinkSSL sslLink = null;
        // SSL links add "cssl", and "cau" when the link is in authentication-only mode.
        if(_link is LinkSSL)
        {
            sslLink = (LinkSSL)_link;
            authOnly = sslLink._auth_only;
            req.SetBooleanProperty("cssl", true);
            if(authOnly)
                req.SetBooleanProperty("cau", true);
        }

        if(_multicastEnabled)
            req.SetBooleanProperty("mc_enabled", true);

        // On a reconnect the server is told whether the connection was started; in auth-only mode
        // this is always false, and the start is sent again at the end. The two streams from
        // _HandleReconnectSessions are sent up to their Position as "txok" and "qcstate".
        if(!firstConnect)
        {
            if(!authOnly)
                req.SetBooleanProperty("cstarted", _started);
            else
                req.SetBooleanProperty("cstarted", false);

            if(streams != null && streams.Length > 0 && streams[0] != null)
                req._SetBytesProperty("txok", streams[0].Buffer, 0, streams[0].Position);
            if(streams != null && streams.Length > 1 && streams[1] != null)
                req._SetBytesProperty("qcstate", streams[1].Buffer, 0, streams[1].Position);

            // Known temporary destinations are listed on reconnect only while _newTempDests is
            // still on.
            if(_newTempDests)
                _addTempDests(req);
        }

        if(_password != null)
            req.SetBytesProperty("pass", _password);

        if(_clientID != null && _clientID.Length > 0)
            req.SetStringProperty("clid", _clientID);

        // The connection subtype is encoded as 2 for topic, 1 for queue and 0 for the generic
        // class.
        if(this is TopicConnection)
            req.SetIntProperty("ctype", 2);
        else if(this is QueueConnection)
            req.SetIntProperty("ctype", 1);
        else
            req.SetIntProperty("ctype", 0);

        if(_hostName != null)
            req.SetStringProperty("host", _hostName);
        // The host address is sent as a 32-bit int, and only when the lookup produced a value.
        if(_hostIPAddrLong != 0)
            req.SetIntProperty("ipaddr", (int)_hostIPAddrLong);
        // After the first handshake the existing connection ID is sent, so a reconnect identifies
        // the same connection.
        if(_connid != 0)
            req.SetLongProperty("conid", _connid);

        req.SetLongProperty("cltutc", Utilities.GetCurrentTimeInMillis());

        // A non-success reply is returned as is, before any field below is updated. The caller
        // builds the exception from it.
        Message response = _link.SyncSendRequest(req, _requestTimeout);
        if(response == null || response.Type != 10)
            return response;

        // The server can switch tracing on with "ctrc"; the value is stored as the trace target
        // used by every Trace.Write in this class.
        if(response.PropertyExists("ctrc"))
            _traceTarget = response.GetShortProperty("ctrc");
        if(response.PropertyExists("ctrmillis"))
            Trace.setDoMills(response.GetBooleanProperty("ctrmillis"));

        if(response.PropertyExists("svrutc"))
        {
            // The offset is server time minus client time. For example, server 1,000,500 and
            // client 1,000,000 give 500; a gap of 80 is reset to 0 by _UTC_OFFSET_MIN.
            _UTCoffset = response.GetLongProperty("svrutc") - Utilities.GetCurrentTimeInMillis();
            if(Math.Abs(_UTCoffset) <= _UTC_OFFSET_MIN)
                _UTCoffset = 0;
        }

        // The server's multicast flag is reset on every handshake and pushed to each consumer that
        // was created as multicast.
        _serverMcastEnabled = false;
        if(response.PropertyExists("mc_enabled"))
            _serverMcastEnabled = response.GetBooleanProperty("mc_enabled");
        _setMulticastConsumerFlags(_serverMcastEnabled);

        _serverName = response.GetStringProperty("server");

        // If any version property is missing, all four version fields fall back to "<unknown>" and
        // zeros together.
        try
        {
            _server_version = response.GetStringProperty("version");
            _server_version_major = response.GetShortProperty("major");
            _server_version_minor = response.GetShortProperty("minor");
            _server_version_update = response.GetShortProperty("update");
        }
        catch(Exception)
        {
            _server_version = "<unknown>";
            _server_version_major = 0;
            _server_version_minor = 0;
            _server_version_update = 0;
        }

        // Optional booleans: when a property is missing or unreadable, the field keeps its
        // previous value.
        try {
            _compliantConsumers = response.GetBooleanProperty("compc");
        } catch(Exception) {
        }

        try {
            _ssl_auth_only = response.GetBooleanProperty("sau");
        } catch(Exception) {
        }

        // The connection ID also names the link, as "Server-<id>", and sets the link type to 0.
        // The daemon link uses 1, and data messages copy this type.
        if(response.PropertyExists("conid"))
        {
            _connid = response.GetLongProperty("conid");
            _link.LinkId = "Server-" + _connid;
            _link.Type = 0;
        }

        // A reply without any connection ID fails the handshake. During _Create this EMSException
        // is caught, the link is disconnected, and the next URL is tried.
        if(_connid == 0)
            throw new EMSException("Invalid server response, no connection id");

        if(response.PropertyExists("pit"))
            _pingInterval = response.GetIntProperty("pit");

        // Heartbeat values are taken only as a pair. _clientTimeoutServer is in seconds, since the
        // Checker multiplies it by 1000.
        if(response.PropertyExists("shbc") && response.PropertyExists("ctms"))
        {
            _serverHeartbeatClient = response.GetIntProperty("shbc");
            _clientTimeoutServer = response.GetIntProperty("ctms");
        }

        if(response.PropertyExists("conns"))
            _metric_connections = response.GetLongProperty("conns");
        if(response.PropertyExists("bytes"))
            _metric_byte_rate = response.GetLongProperty("bytes");

        // When no client ID existed at handshake time, the ClientID setter may assign one once
        // later.
        if(_clientID == null)
            _canChangeID = true;

        _requestTimeout = 60000;

        if(response.PropertyExists("secure"))
            _secure = response.GetBooleanProperty("secure");
        if(response.PropertyExists("pfc"))
            _flowControl = response.GetBooleanProperty("pfc");
        if(response.PropertyExists("ctd"))
            _compliantTempDests = response.GetBooleanProperty("ctd");
        if(response.PropertyExists("npsmd"))
            _npsend_mode = response.GetIntProperty("npsmd");

        bool serverNewTempDests = false;
        if(response.PropertyExists("newtmp"))
            serverNewTempDests = response.GetBooleanProperty("newtmp");

        // If the server does not support the new temporary-destination mode, the client turns it
        // off and forgets the tracked destinations, so later reconnects stop listing them.
        if(!serverNewTempDests && _newTempDests)
        {
            _newTempDests = false;
            lock(_tempDests)
            {
                _tempDests.Clear();
            }
        }

        if(_link is LinkSSL)
        {
            sslLink = (LinkSSL)_link;
            // This runs only when the client asked for auth-only SSL and the server's "sau" reply
            // agreed. The link flag is set before the type 58 request goes out.
            if(authOnly && _ssl_auth_only)
            {
                sslLink._request_cancel_ssl = true;
                Message cancel = new Message(58);
                cancel._responseID = Tibemsx.ResponseID;
                _link.SyncSendRequest(cancel, _requestTimeout);
            }

            // Because an auth-only reconnect reported "cstarted" as false, a started connection
            // sends the same type 14 request that _Start uses, to restore its started state.
            if(!firstConnect && authOnly && _started)
            {
                Message start = new Message(14, Tibemsx.ResponseID, _requestPriority);
                _link.SyncSendRequest(start, _requestTimeout);
            }
        }

        return response;
    }

    /// <summary>
    /// Collect the transaction and consumer state of all sessions for a reconnect.
    /// </summary>
    private Stream[] _HandleReconnectSessions()
    {
        // Stream 0 stays null unless some transacted session has no transaction started. Such
        // sessions write their IDs as var-longs, and _DoInitMsg skips a null stream 0.
        Stream txStream = null;
        Stream[] streams = new Stream[2];
        Stream stateStream = new Stream();

        ArrayList sessions = _GetAllSessions();
        for(int i = 0; i < sessions.Count; i++)
        {
            Session session = (Session)sessions[i];
            if(session.IsTransacted && !session.IsTxStarted)
            {
                if(txStream == null)
                    txStream = new Stream();
                txStream.WriteVarLong(session.SessID);
            }
            // Every session writes its own state into the shared second stream, which is sent as
            // "qcstate".
            session._OnFTSwitch(stateStream);
        }

        streams[0] = txStream;
        streams[1] = stateStream;
        return streams;
    }

    internal virtual void OnException(EMSExceptionEventArgs args)
    {
        // Only the delegate is called here. The callers then call the IExceptionListener
        // separately, after this returns.
        if(_exceptionHandler != null)
            _exceptionHandler(this, args);
    }

    /// <summary>
    /// Fault tolerant reconnect to one of the configured servers.
    /// </summary>
    internal bool _Reconnect()
    {
        // Heartbeat values are cleared first, so the Checker leaves this connection alone while
        // the reconnect runs.
        _resetServerHeartbeats();

        // With a single URL there is no other server to try, so false is returned at once and the
        // link treats the connection as lost.
        if(_urls.Count <= 1)
            return false;

        // An optional fixed pause from Tibemsx.ftDelay comes before any reconnect attempt. An
        // exception during that pause abandons the reconnect.
        if(Tibemsx.ftDelay > 0)
        {
            Console.WriteLine("[Talmero]: waiting " + Tibemsx.ftDelay + " milliseconds before reconnecting via FT.");
            try
            {
                Thread.Sleep(Tibemsx.ftDelay);
            }
            catch(Exception ex)
            {
                Console.WriteLine(ex.Message);
                return false;
            }
            Console.WriteLine("[Talmero]: proceeding with FT reconnect.");
        }

        Message response = null;
        URL url = null;
        // Session state is collected once, and every attempt sends the same streams.
        Stream[] streams = _HandleReconnectSessions();
        int startIndex = _urlIndex;

        // Unlike _Create, every reconnect attempt sleeps first, including the first one, with the
        // same 0–99 ms jitter.
        for(int attempt = 0; attempt < _reconnect_attempt_count; attempt++)
        {
            try
            {
                Random random = new Random((int)(Utilities.GetCurrentTimeInMillis() + _connid));
                Thread.Sleep(_reconnect_attempt_delay + (int)(random.NextDouble() * 100));
            }
            catch(ThreadInterruptedException)
            {
                return false;
            }

            // The walk starts after the current URL and wraps. With three URLs and startIndex 1
            // the order is 2, 0, 1, so the URL that just failed is tried last.
            _urlIndex = startIndex + 1;
            while(true)
            {
                if(_urlIndex >= _urls.Count)
                    _urlIndex = 0;

                url = (URL)_urls[_urlIndex];

                if(_reconnectAttemptTimeout > 0)
                    _startConnectTimeoutThread(_reconnectAttemptTimeout);

                // A failed link reconnect skips the handshake; only the timeout thread is
                // released.
                if(!_link.Reconnect(url))
                {
                    _notifyConnectTimeoutThread(true, false);
                }
                else
                {
                    try
                    {
                        response = _DoInitMsg(false, streams);
                        if(response != null && response.Type == 10)
                        {
                            _notifyConnectTimeoutThread(false, true);
                            _link.SetPing(_pingInterval);

                            // The fault tolerant switch is reported only when
                            // Tibemsx.FTSwitchException is set, first to the delegate and then to
                            // the listener. Callback exceptions are swallowed so that the
                            // reconnect still succeeds.
                            try
                            {
                                IExceptionListener listener = _exceptionListener;
                                if(Tibemsx.FTSwitchException)
                                {
                                    EMSException e = new EMSException("Connection has performed fault-tolerant switch to " + url.Url, "FT-SWITCH: " + url.Url);

                                    if(_traceTarget != 0)
                                        Trace.Write(_traceTarget, "before exception callback conn={0,1:d} status={1}", _connid, "Reconnected");

                                    OnException(new EMSExceptionEventArgs(e));
                                    if(listener != null)
                                        listener.OnException(e);

                                    if(_traceTarget != 0)
                                        Trace.Write(_traceTarget, "after exception callback conn={0,1:d} status={1}", _connid, "Reconnected");
                                }
                            }
                            catch(Exception)
                            {
                            }

                            // Pending requests on the link are released only after the handshake
                            // and the callbacks. The Checker is ensured again because heartbeat
                            // values were cleared at the start.
                            _link.PushRequests(4);
                            _createChecker();
                            return true;
                        }

                        _link.Disconnect();
                        _notifyConnectTimeoutThread(true, false);
                    }
                    catch(EMSException)
                    {
                        _notifyConnectTimeoutThread(true, false);
                    }
                }

                // One pass ends after the starting URL itself has been tried.
                if(_urlIndex == startIndex)
                    break;

                _urlIndex++;
            }
        }

        // Releases a timeout thread left over from the last attempt.
        if(_connectTimeoutThread != null)
            _notifyConnectTimeoutThread(true, false);

        return false;
    }

    private void _PushConnectionRequests()
    {
        // Marking _closing and pushing the registered IDs happen under the same lock that Start,
        // Stop, Close and ClientID use to register. No new request can slip in between, and later
        // ones fail with IllegalStateException.
        lock(_connectionRequests)
        {
            _closing = true;
            _link.PushConnectionRequests(8, _connectionRequests);
            _connectionRequests.Clear();
        }
    }

    private void _RemoveConnectionRequests(int responseID)
    {
        lock(_connectionRequests)
        {
            // Every registered response ID is removed once its request has finished, on both
            // success and error paths.
            _connectionRequests.Remove(responseID);
        }
    }

    private void _Start()
    {
        // The first check runs without a lock and only skips obvious repeats; the real decision is
        // made under _lock below.
        int rid = -1;

        if(_started && !_closed && !_closing)
            return;

        // The response ID is registered before sending, so a disconnect during the request can
        // release it through _PushConnectionRequests.
        lock(_connectionRequests)
        {
            if(_closing)
                throw new IllegalStateException("Connection is being closed");

            rid = Tibemsx.ResponseID;
            _connectionRequests.Add(rid, rid);
        }

        lock(_lock)
        {
            // A start while _Stop is still stopping sessions outside _lock returns without doing
            // anything.
            if(_started || _stopping)
            {
                _RemoveConnectionRequests(rid);
                return;
            }

            if(_closed)
            {
                _RemoveConnectionRequests(rid);
                throw new IllegalStateException("Connection is closed");
            }

            _clear = false;

            if(_started)
            {
                _RemoveConnectionRequests(rid);
                return;
            }

            Message req = new Message(14, rid, _requestPriority);
            // StartCB, not this method, sets _started when the reply succeeds.
            Message response = _link.SendRequestMsg(req, _requestTimeout, new StartCB(this));

            _RemoveConnectionRequests(rid);

            // The ID is removed before the reply is checked, so a failed start does not leave an
            // entry behind.
            if(response == null || response.Type != 10)
                throw Tibemsx.BuildException(response);

            // Sessions are started from a snapshot, and the multicast daemon link, if any, is
            // started last.
            ArrayList sessions = _GetAllSessions();
            for(int i = 0; i < sessions.Count; i++)
            {
                Session session = (Session)sessions[i];
                session._Start();
            }

            _StartMd();
        }
    }

    private void _Stop()
    {
        ArrayList sessions = null;
        int rid = -1;

        // The unlocked pre-check returns at once for a connection that is neither started nor
        // closed nor closing.
        if(!_started && !_closed && !_closing)
            return;

        lock(_connectionRequests)
        {
            if(_closing)
                throw new IllegalStateException("Connection is being closed");

            rid = Tibemsx.ResponseID;
            _connectionRequests.Add(rid, rid);
        }

        lock(_lock)
        {
            if(_closed)
            {
                _RemoveConnectionRequests(rid);
                throw new IllegalStateException("Connection is closed");
            }

            _clear = false;

            if(!_started)
            {
                _RemoveConnectionRequests(rid);
                return;
            }

            // The type 15 request is sent while holding _lock.
            Message req = new Message(15, rid, _requestPriority);
            Message response = _link.SendRequestMsg(req, _requestTimeout);

            _RemoveConnectionRequests(rid);

            if(response == null || response.Type != 10)
                throw Tibemsx.BuildException(response);

            // _started is cleared and _stopping set while still under _lock. Sessions are then
            // stopped outside it, and a concurrent _Start sees _stopping and returns without
            // acting.
            sessions = _GetAllSessions();
            _started = false;
            _stopping = true;
        }

        for(int i = 0; i < sessions.Count; i++)
        {
            Session session = (Session)sessions[i];
            session._Stop();
        }

        // _stopping is cleared without a lock once all sessions are stopped, and then the daemon
        // link is stopped.
        _stopping = false;
        _StopMd();
    }

    private void _Close(bool disconnected)
    {
        ArrayList sessions = null;
        int rid = 0;
        bool sendClose = false;

        lock(_lock)
        {
            // Close is idempotent; _closed is set once, under _lock.
            if(_closed)
                return;

            _clear = false;
            _closed = true;

            // A user close records the reason and will send a close request. After a disconnect
            // there is no server to tell, so pending requests are only released.
            if(!disconnected)
            {
                _closedReason = _CLOSED_USER;
                sendClose = true;
            }
            else
            {
                _link.PushRequests(2);
            }

            sessions = _GetAllSessions();
            _started = false;
        }

        // Sessions are closed outside _lock, from the snapshot taken above.
        for(int i = 0; i < sessions.Count; i++)
        {
            Session session = (Session)sessions[i];
            session._Close(disconnected, true);
        }

        // If disconnect handling has already marked _closing, the close request is skipped.
        if(sendClose)
        {
            lock(_connectionRequests)
            {
                if(_closing)
                {
                    sendClose = false;
                }
                else
                {
                    rid = Tibemsx.ResponseID;
                    _connectionRequests.Add(rid, rid);
                }
            }
        }

        lock(_lock)
        {
            // All local tables are cleared so that no further data messages can find a consumer.
            _sessions.Clear();
            if(_dups_ok_sessions != null)
                _dups_ok_sessions.Clear();
            _consumers.Clear();
            _subscriptions.Clear();

            if(!disconnected)
            {
                if(sendClose)
                {
                    // The link is marked closing before the type 13 request is sent with timeout
                    // -1. Send errors are ignored so the disconnect still happens.
                    _link.SetClosing();
                    Message req = new Message(13, rid, 9);
                    try {
                        _link.SendRequestMsg(req, -1);
                    } catch(EMSException) {
                    }
                    _RemoveConnectionRequests(rid);
                }

                _link.Disconnect();
                _link.PushRequests(2);
            }

            // Lock order here is _lock, then _connections, then _dupsNotifier. When the last
            // connection is removed, the shared DOT thread is stopped.
            lock(_connections)
            {
                _connections.Remove(this);
                if(_connections.Count == 0)
                {
                    lock(_dupsNotifier)
                    {
                        if(_dot != null)
                        {
                            _dot.Stop();
                            _dot = null;
                        }
                    }
                }
            }

            _started = false;
        }
    }

    private void _printTraceOutput(Exception ex)
    {
        // Trace output prefers the linked exception's message, since that usually holds the
        // socket-level cause.
        string exceptionMessage = null;

        if(ex is EMSException)
        {
            Exception linked = ((EMSException)ex).LinkedException;
            if(linked != null)
                exceptionMessage = linked.Message;
            else
                exceptionMessage = ex.Message;
        }
        else
        {
            exceptionMessage = ex.Message;
        }

        Trace.Write(_traceTarget, "The underlying linked exception msg for conn={0,1:d} is: {1}", _connid, exceptionMessage);
        Trace.Write(_traceTarget, "StackTrace::\n{0}", ex.StackTrace);
    }

    /// <summary>
    /// Handle the loss of the server connection.
    /// </summary>
    internal void _OnDisconnected(Exception ex)
    {
        // The listener is read once, at entry.
        IExceptionListener listener = _exceptionListener;

        if(_traceTarget != 0)
            _printTraceOutput(ex);

        // Order matters: pending requests are released first so blocked callers wake; then the
        // connection is closed as disconnected; then any requests queued meanwhile are pushed
        // again.
        _PushConnectionRequests();

        try {
            _Close(true);
        } catch(EMSException) {
        }

        _link.PushRequests(2);

        EMSException exception;
        string terminatedText = _getTerminatedText();

        // A heartbeat timeout produces the "missing server heartbeats" text with no cause. An
        // EMSException is passed on as is, and anything else is wrapped as the cause of the
        // terminated text.
        if(_timedout)
            exception = Tibemsx.BuildException(terminatedText, null, null);
        else if(ex != null && ex is EMSException)
            exception = (EMSException)ex;
        else
            exception = Tibemsx.BuildException(terminatedText, null, ex);

        try
        {
            // Callback exceptions are swallowed so that disconnect handling always completes.
            if(_traceTarget != 0)
                Trace.Write(_traceTarget, "before exception callback conn={0,1:d} status={1}", _connid, "Disconnected");

            OnException(new EMSExceptionEventArgs(exception));
            if(listener != null)
                listener.OnException(exception);

            if(_traceTarget != 0)
                Trace.Write(_traceTarget, "after exception callback conn={0,1:d} status={1}", _connid, "Disconnected");
        }
        catch(Exception)
        {
        }
    }

    internal bool _IsLocalSession(Session session)
    {
        // _sessionKey is a single mutable key shared by all lookups, so every use must hold
        // lock(_sessions).
        lock(_sessions)
        {
            _sessionKey.Set(session.SessID);
            return _sessions.ContainsKey(_sessionKey);
        }
    }

    internal ArrayList _GetAllSessions()
    {
        lock(_sessions)
        {
            // Returns a copy so that callers can start, stop or close sessions without holding the
            // table lock.
            ArrayList sessions = new ArrayList();
            IDictionaryEnumerator en = _sessions.GetEnumerator();
            while(en.MoveNext())
                sessions.Add(en.Value);
            return sessions;
        }
    }

    internal void _AddSession(Session session)
    {
        lock(_sessions)
        {
            // A new LongKey is stored, because the shared lookup key is changed on every call. A
            // duplicate session ID replaces the older entry.
            LongKey key = new LongKey(session.SessID);
            try {
                _sessions.Add(key, session);
            } catch(ArgumentException) {
                _sessions.Remove(key);
                _sessions.Add(key, session);
            }
        }
    }

    internal Session _GetSession(long sessid)
    {
        lock(_sessions)
        {
            _sessionKey.Set(sessid);
            // Returns null when the ID is unknown.
            return (Session)_sessions[_sessionKey];
        }
    }

    internal void _CloseSession(Session session)
    {
        // Lock order here is _sessions, then _consumers inside _RemoveConsumer. The session's
        // consumers and its dups-ok entry are dropped along with it.
        lock(_sessions)
        {
            _sessionKey.Set(session.SessID);
            _sessions.Remove(_sessionKey);

            for(int i = 0; i < session.Consumers.Count; i++)
            {
                MessageConsumer consumer = (MessageConsumer)session.Consumers[i];
                _RemoveConsumer(consumer);
            }

            if(!session.IsTransacted && (session.AckMode == SessionMode.DupsOkAcknowledge || session.AckMode == SessionMode.ExplicitClientDupsOkAcknowledge))
            {
                if(_dups_ok_sessions != null)
                    _dups_ok_sessions.Remove(session);
            }
        }
    }

    internal void _addTempDest(Destination dest)
    {
        if(dest == null)
            return;

        // The table is keyed by destination address. Hashtable.Add throws ArgumentException when
        // the same address is added twice.
        lock(_tempDests)
        {
            _tempDests.Add(dest._address, dest);
        }
    }

    internal void _removeTempDest(Destination dest)
    {
        if(dest == null)
            return;

        lock(_tempDests)
        {
            _tempDests.Remove(dest._address);
        }
    }

    internal bool _isValidTempDest(Destination dest)
    {
        if(dest == null)
            return false;

        lock(_tempDests)
        {
            return _tempDests.ContainsKey(dest._address);
        }
    }

    internal void _addTempDests(Message msg)
    {
        lock(_tempDests)
        {
            // Writes one property per destination with a running counter per kind. Two queues and
            // one topic give tmpq0, tmpq1 and tmpt0; anything that is not a Queue is listed as a
            // topic.
            if(_tempDests.Count == 0)
                return;

            IEnumerator en = _tempDests.Values.GetEnumerator();
            int topics = 0;
            int queues = 0;
            while(en.MoveNext())
            {
                Destination dest = (Destination)en.Current;
                if(dest is Queue)
                {
                    msg.SetStringProperty("tmpq" + queues, dest._address);
                    queues++;
                }
                else
                {
                    msg.SetStringProperty("tmpt" + topics, dest._address);
                    topics++;
                }
            }
        }
    }

    internal void _AddConsumer(MessageConsumer consumer)
    {
        lock(_consumers)
        {
            // Same replace-on-duplicate rule as _AddSession, using a fresh key.
            LongKey key = new LongKey(consumer.ConsID);
            try {
                _consumers.Add(key, consumer);
            } catch(ArgumentException) {
                _consumers.Remove(key);
                _consumers.Add(key, consumer);
            }
        }
    }

    internal void _RemoveConsumer(MessageConsumer consumer)
    {
        lock(_consumers)
        {
            // _consKey is shared like _sessionKey, so it is only touched under lock(_consumers).
            _consKey.Set(consumer.ConsID);
            _consumers.Remove(_consKey);
        }
    }

    internal void _RemoveConsumer(long consid)
    {
        lock(_consumers)
        {
            _consKey.Set(consid);
            _consumers.Remove(_consKey);
        }
    }

    internal MessageConsumer _GetConsumer(long consid)
    {
        lock(_consumers)
        {
            _consKey.Set(consid);
            return (MessageConsumer)_consumers[_consKey];
        }
    }

    internal Session _CreateSession(int session_type, bool transacted, SessionMode acknowledgeMode)
    {
        // Non-XA overload.
        return _CreateSession(session_type, transacted, acknowledgeMode, false);
    }

    /// <summary>
    /// Create a session on the server and register it locally.
    /// </summary>
    internal Session _CreateSession(int session_type, bool transacted, SessionMode acknowledgeMode, bool xa)
    {
        // The acknowledge mode is checked only for plain non-transacted sessions; transacted and
        // XA sessions ignore it.
        if(!xa && !transacted && !Tibemsx.CheckAcknowledgeMode(acknowledgeMode, this))
            throw new ArgumentException("Invalid acknowledge mode value " + acknowledgeMode);

        Session session = null;
        Message response = null;
        Message req = null;
        bool explicitAck = false;
        SessionMode mode;

        // The request is built under _lock, sent without it, and the reply checked under _lock
        // again. Other operations are not blocked for the round trip, and a close during it is
        // still detected.
        lock(_lock)
        {
            if(_closed)
                throw new IllegalStateException("Connection is closed");

            _clear = false;

            req = new Message(16, Tibemsx.ResponseID, _requestPriority);
            req.SetBooleanProperty("tx", transacted);

            mode = acknowledgeMode;
            // The explicit modes are sent as their base modes with explicitAck set. For example,
            // ExplicitClientDupsOkAcknowledge goes out as DupsOkAcknowledge, while the session
            // still receives the original mode.
            if(!transacted)
            {
                if(acknowledgeMode == SessionMode.ExplicitClientAcknowledge)
                {
                    explicitAck = true;
                    mode = SessionMode.ClientAcknowledge;
                }
                else if(acknowledgeMode == SessionMode.ExplicitClientDupsOkAcknowledge)
                {
                    explicitAck = true;
                    mode = SessionMode.DupsOkAcknowledge;
                }
            }

            req.SetIntProperty("ac", (int)mode);
            req.SetByteProperty("stype", (byte)session_type);
            req.SetBooleanProperty("xa", xa);
        }

        response = _link.SendRequestMsg(req, _requestTimeout);

        lock(_lock)
        {
            if(_closed)
                throw new IllegalStateException("Connection is closed");

            if(response == null || response.Type != 10)
                throw Tibemsx.BuildException(response);

            // Both "sessid" and "msgid" must be present and non-empty, or the reply counts as
            // malformed.
            long sessid = 0;
            string msgid = null;
            try
            {
                sessid = response.GetLongProperty("sessid");
                msgid = response.GetStringProperty("msgid");
            }
            catch(Exception)
            {
                sessid = 0;
                msgid = null;
            }

            if(sessid == 0 || msgid == null)
                throw new EMSException("Malformed server response");

            // Session type 0 gives the generic class (or EMSDTCSession for XA), type 2 a
            // TopicSession, and any other value a QueueSession.
            if(session_type == 0)
            {
                if(!xa)
                    session = new Session(this, sessid, acknowledgeMode, explicitAck, transacted);
                else
                    session = new EMSDTCSession(this, sessid);
            }
            else if(session_type == 2)
            {
                session = new TopicSession(this, sessid, acknowledgeMode, explicitAck, transacted);
            }
            else
            {
                session = new QueueSession(this, sessid, acknowledgeMode, explicitAck, transacted);
            }

            session.UniqueID = msgid;
            // Message IDs built by the session start with this prefix; a msgid of "X" gives
            // "ID:X:".
            session.MsgID = "ID:" + msgid + ":";
            session.FTMode = _urls != null ? _urls.Count > 1 : false;

            _AddSession(session);

            // Dups-ok sessions join the list that the DOT thread scans, and the shared DOT is
            // created lazily for the first one.
            if(!session.IsTransacted && (session.AckMode == SessionMode.DupsOkAcknowledge || session.AckMode == SessionMode.ExplicitClientDupsOkAcknowledge))
            {
                lock(_sessions)
                {
                    if(_dups_ok_sessions == null)
                        _dups_ok_sessions = ArrayList.Synchronized(new ArrayList());
                    _dups_ok_sessions.Add(session);
                }

                lock(_dupsNotifier)
                {
                    if(_dot == null)
                        _dot = new DOT();
                }
            }

            // A new session takes over the connection's current started state.
            session.IsStarted = _started;

            if(_traceTarget != 0)
                Trace.Write(_traceTarget, "{0}Connection Create {1}Session conn={2,1:d} sess={3,1:d} transacted={4} ackmode={5,1:d}",
                            _GetTypeStr(), session._GetTypeStr(), _connid, session._sessid, transacted ? "true" : "false", acknowledgeMode);

            return session;
        }
    }

    /// <summary>
    /// Dispatch an incoming protocol message.
    /// </summary>
    internal void _ProcessMessage(byte[] bytes, Link link)
    {
        // Called by both link handlers with the link the bytes came from. Types 1–6 are data, 10
        // and 11 are replies; the remaining handled types are control messages.
        Stream stream = new Stream(bytes);
        stream.SkipRvHeader();
        int typePosition = stream.Position;
        int type = stream.ReadUnsignedByte();

        switch(type)
        {
            case 1:
            case 2:
            case 3:
            case 4:
            case 5:
            case 6:
                _ProcessDataMessage(link, stream, type);
                return;

            case 10:
            case 11:
            {
                long rid = stream.ReadInt();
                // A bare type 10 with nothing after the response ID resolves to the shared
                // Tibemsx.Response_ok. Otherwise the full message is parsed and its own response
                // ID is used.
                if(type == 10 && stream.Available() == 0)
                {
                    link.ProcessResponse(Tibemsx.Response_ok, rid);
                }
                else
                {
                    Message response = new Message(bytes, 1);
                    link.ProcessResponse(response, response.ResponseID);
                }
                return;
            }

            case 30:
                // The type byte is rewritten in the received buffer and the same buffer is sent
                // straight back, without reconnecting.
                stream.Buffer[typePosition] = 31;
                link.Send(stream.Buffer, Link.ResendMode._ResendNoReconnectIgnore);
                return;

            case 70:
                _ProcessFTInfoMsg(new Message(bytes, 1));
                return;

            case 88:
                _HandleAsyncCmd(new Message(bytes, 1));
                return;

            case 124:
                _processMulticastStatus(new Message(bytes, 1));
                return;

            case 118:
                _processMDaemonStats(new Message(bytes, 1));
                return;

            default:
                // Unknown types are dropped and printed only when Tibemsx._Debug is on.
                if(Tibemsx._Debug)
                {
                    Console.Error.WriteLine("[Talmero Error]: unrecognized protocol message sent by the server. type=" + type);
                    Message msg = new Message(bytes, 1);
                    Console.Error.WriteLine("Message Content: " + msg);
                }
                return;
        }
    }

    private void _ProcessFTInfoMsg(Message msg)
    {
    }

    /// <summary>
    /// Deliver a data message to all the consumers it is addressed to.
    /// </summary>
    private void _ProcessDataMessage(Link link, Stream stream, int type)
    {
        // The first pass only finds two things: the sequence ID (field 26) and where the consumer
        // list begins (field 25). Fields 22, 23 and 24 have fixed sizes; every other field has a
        // var-long length, where -1 means no body.
        long seqid = -1;
        int consumersPosition = 0;
        int length = 0;

        stream.ReadInt();

        try
        {
            while(stream.Available() > 0)
            {
                int field = stream.ReadUnsignedByte();
                switch(field)
                {
                    case 22:
                        stream.SkipLength(2);
                        break;
                    case 23:
                        stream.SkipLength(4);
                        break;
                    case 24:
                        stream.SkipLength(4);
                        break;
                    case 26:
                        seqid = stream.ReadVarLong();
                        break;
                    case 25:
                        consumersPosition = stream.Position;
                        length = stream.ReadUnsignedShort();
                        stream.Skip(length);
                        break;
                    default:
                        long fieldLength = stream.ReadVarLong();
                        if(fieldLength != -1)
                            stream.Skip((int)fieldLength);
                        break;
                }
            }
        }
        catch(EndOfStreamException)
        {
            throw new EMSException("Corrupted message");
        }

        // Both the sequence ID and the consumer list are required. A position of 0 cannot hold a
        // field, so 0 means "not found".
        if(seqid == -1 || consumersPosition == 0)
            throw new EMSException("Corrupted incoming data message");

        // The message itself is built from the whole buffer, independently of the scan.
        Message msg = Message.CreateFromBytes(stream.Buffer, 0);

        if(_traceTarget != 0)
            Trace.Write(_traceTarget, "received msg from daemon conn={0,1:d} seqid={1,1:d} msgid={2}",
                        _connid, msg._sequenceID, msg._MessageID != null ? msg._MessageID : "{not set}");

        msg.Session = _GetSession(msg.SessID);
        if(link != null)
            msg._linkType = link._type;

        // The second pass reads the consumer list: an unsigned short length, a var-long count,
        // then that many consumer IDs.
        stream.Position = consumersPosition;
        length = stream.ReadUnsignedShort();
        long count = stream.ReadVarLong();

        for(int i = 0; i < count; i++)
        {
            long consid = stream.ReadVarLong();
            MessageConsumer consumer = _GetConsumer(consid);
            // Unknown consumers, consumers with no session and closed consumers are skipped.
            if(consumer == null)
                continue;

            Session session = consumer.Session;
            if(session == null || consumer.IsClosed)
                continue;

            Message delivered;
            // Every consumer but the last gets a clone, and the last gets the original. With three
            // consumers, the first two receive clones.
            if(i != count - 1)
                delivered = (Message)msg.Clone();
            else
                delivered = msg;

            session._PostMessage(consumer, delivered, true);
        }
    }

    private void _HandleAsyncCmd(Message msg)
    {
        Link mdLink = null;

        // Only the "ctrc" command is handled. It updates tracing and is forwarded, retyped to 119,
        // to the daemon link when that link is connected.
        if(msg.PropertyExists("ctrc"))
        {
            _traceTarget = msg.GetShortProperty("ctrc");

            lock(_md_lock)
            {
                if(_md_link != null && _md_link.isConnected())
                {
                    msg.Type = 119;
                    mdLink = _md_link;
                }
            }

            // The daemon link is chosen under _md_lock but used after the lock is released.
            if(mdLink != null)
                mdLink.Send(msg, Link.ResendMode._ResendReconnectResend);
        }
    }

    /// <summary>
    /// Connect to the multicast daemon.
    /// </summary>
    private void _createMdLink(string urlString)
    {
        // Follows the same pattern as _Create, using the _md_ fields and MDaemonLinkEventHandler,
        // with no credentials and no rejection handling beyond the same three exception types.
        _setMulticastDaemon(urlString);

        if(_md_urls == null)
        {
            if(urlString != null && urlString.Length > 0)
                throw new EMSException("Invalid server URL specification: " + urlString);

            _md_urls = ArrayList.Synchronized(new ArrayList());
            _md_urls.Add(URL.Parse(null));
        }
        else
        {
            _md_urls = ArrayList.Synchronized(_md_urls);
        }

        // As for the server link, every daemon URL must use the same protocol.
        if(_md_urls.Count > 1)
        {
            int protocol = 0;
            int count = 0;
            foreach(URL u in _md_urls)
            {
                if(count == 0)
                    protocol = u.Protocol;
                else if(protocol != u.Protocol)
                    throw new EMSException("Illegal to use different protocols when multiple URLs are specified");
                count++;
            }
        }

        if(_md_urls.Count == 0)
            throw new EMSException("Invalid URL");

        URL url = null;
        bool multipleUrls = _md_urls.Count > 1;
        EMSException lastException = null;
        bool rejected = false;
        EMSException timeoutException = null;

        for(int attempt = 0; attempt < _connect_attempt_count; attempt++)
        {
            if(attempt > 0)
            {
                try
                {
                    Random random = new Random((int)Utilities.GetCurrentTimeInMillis());
                    Thread.Sleep(_connect_attempt_delay + (int)(random.NextDouble() * 100));
                }
                catch(ThreadInterruptedException)
                {
                    return;
                }
            }

            _md_urlIndex = 0;
            while(_md_urlIndex < _md_urls.Count)
            {
                url = (URL)_md_urls[_md_urlIndex];
                _md_link = Link.Create(new MDaemonLinkEventHandler(this), url);
                // The daemon link always allows reconnects, because _setMulticastDaemon lists a
                // single daemon twice.
                _md_link.shouldReconnect = true;

                if(_connectAttemptTimeout > 0)
                {
                    _startMdConnectTimeoutThread(_connectAttemptTimeout);
                    timeoutException = null;
                }

                try
                {
                    _md_link.Connect(url);
                    Message response = _DoInitMsgMd(true);
                    _md_link.SetPing(_pingInterval);

                    if(response != null && response.Type == 10)
                    {
                        _notifyMdConnectTimeoutThread(false, true);
                        _md_link.Start();
                        // Clearing _md_closing under _connectionRequests matches
                        // _PushConnectionRequestsMd, which sets it under the same lock.
                        _md_closed = false;
                        lock(_connectionRequests)
                        {
                            _md_closing = false;
                        }
                        return;
                    }

                    _md_link.Disconnect();
                    _notifyMdConnectTimeoutThread(true, false);
                    lastException = Tibemsx.BuildException(response);
                }
                catch(EMSException ex)
                {
                    _md_link.Disconnect();
                    lastException = ex;
                    if(_md_connectTimeoutThread != null)
                    {
                        timeoutException = _md_connectTimeoutThread._getExceptionByTimeoutThread();
                        _notifyMdConnectTimeoutThread(true, false);
                    }
                }

                // As in _Create, the index moves past each failed URL, so the error text reads
                // _md_urlIndex - 1.
                _md_urlIndex++;

                if(_ServerRejectedClient(lastException))
                {
                    rejected = true;
                    break;
                }
            }

            if(rejected)
                break;
        }

        if(lastException != null)
        {
            // Error rewriting mirrors _Create, with daemon wording.
            if(multipleUrls)
            {
                EMSException newException = null;
                string text = "Failed to connect to a Multicast Daemon at: " + urlString +
                              " [Error: " + lastException.Message +
                              ": url that returned this exception = " +
                              ((URL)_md_urls[_md_urlIndex - 1]).FullURL + " ]";

                if(lastException is SecurityException)
                    newException = new SecurityException(text);
                else if(lastException is ResourceAllocationException)
                    newException = new ResourceAllocationException(text);
                else if(lastException is InvalidClientIDException)
                    newException = new InvalidClientIDException(text);
                else
                {
                    newException = new EMSException("Failed to connect to the Multicast Daemon at: " + urlString);
                    newException.LinkedException = lastException.InnerException != null ? lastException.InnerException : lastException;
                }
                lastException = newException;
            }

            if(!rejected && timeoutException != null)
            {
                if(multipleUrls)
                    lastException = new EMSException("Failed to connect to the Multicast Daemon at: " + urlString + "[Error: " + timeoutException.Message);
                else
                    lastException = timeoutException;
            }

            throw lastException;
        }

        _notifyMdConnectTimeoutThread(true, false);
        throw new EMSException("Failed to connect to the Multicast Daemon at: " + urlString);
    }

    private Message _DoInitMsgMd(bool reconnect)
    {
        // The daemon handshake sends versions, the URL-count flag, client ID, host data, the
        // previous daemon connection ID, the started state, the trace target, and the server
        // heartbeat interval when one is known.
        Message req = new Message(110);
        req._responseID = Tibemsx.ResponseID;
        req._Priority = 9;
        req.SetShortProperty("major", (short)Tibemsx.ProviderMajorVersion);
        req.SetShortProperty("minor", (short)Tibemsx.ProviderMinorVersion);
        req.SetShortProperty("update", (short)Tibemsx.ProviderUpdateVersion);
        req.SetBooleanProperty("conft", _md_urls.Count > 1);

        if(_clientID != null && _clientID.Length > 0)
            req.SetStringProperty("clid", _clientID);
        if(_hostName != null)
            req.SetStringProperty("host", _hostName);
        if((int)_hostIPAddrLong != 0)
            req.SetIntProperty("ipaddr", (int)_hostIPAddrLong);
        if(_md_connid != 0)
            req.SetLongProperty("mdconid", _md_connid);

        req.SetLongProperty("cltutc", Utilities.GetCurrentTimeInMillis());
        req.SetBooleanProperty("cstarted", _started);
        req.SetShortProperty("ctrc", _traceTarget);

        if(_serverHeartbeatClient > 0)
            req.SetIntProperty("shbc", _serverHeartbeatClient);

        Message response = _md_link.SyncSendRequest(req, _requestTimeout);
        // A non-success reply is returned before any daemon field changes.
        if(response == null || response.Type != 10)
            return response;

        _md_version = response.GetStringProperty("version");
        _md_version_major = response.GetShortProperty("major");
        _md_version_minor = response.GetShortProperty("minor");
        _md_version_update = response.GetShortProperty("update");
        // Packs the version into one comparable number: 8.6.2 gives 8*10000 + 6*100 + 2 = 80602.
        _md_version_numeric = _md_version_major * 10000 + _md_version_minor * 100 + _md_version_update;

        if(response.PropertyExists("mdconid"))
        {
            _md_connid = response.GetLongProperty("mdconid");
            // The daemon link is named "MDaemon-<id>" with type 1, which sets it apart from the
            // server link's type 0.
            _md_link.LinkId = "MDaemon-" + _md_connid;
            _md_link.Type = 1;
        }

        if(_md_connid == 0)
            throw new EMSException("Invalid server response, no connection id");

        return response;
    }

    /// <summary>
    /// Fault tolerant reconnect to one of the multicast daemon urls.
    /// </summary>
    internal bool _ReconnectMd()
    {
        // Same shape as _Reconnect, but no session state is sent. On success the multicast
        // consumers are told that the daemon connection was briefly lost.
        if(_md_urls.Count <= 1)
            return false;

        if(Tibemsx.ftDelay > 0)
        {
            Console.WriteLine("[Talmero]: waiting " + Tibemsx.ftDelay + " milliseconds before reconnecting via FT to the Mulitcast Daemon.");
            try
            {
                Thread.Sleep(Tibemsx.ftDelay);
            }
            catch(Exception ex)
            {
                Console.WriteLine(ex.Message);
                return false;
            }
            Console.WriteLine("[Talmero]: proceeding with FT reconnect.");
        }

        Message response = null;
        URL url = null;
        int startIndex = _md_urlIndex;

        for(int attempt = 0; attempt < _reconnect_attempt_count; attempt++)
        {
            try
            {
                Random random = new Random((int)(Utilities.GetCurrentTimeInMillis() + _connid));
                Thread.Sleep(_reconnect_attempt_delay + (int)(random.NextDouble() * 100));
            }
            catch(ThreadInterruptedException)
            {
                return false;
            }

            // The walk starts after the current daemon URL and wraps, trying that URL last.
            _md_urlIndex = startIndex + 1;
            while(true)
            {
                if(_md_urlIndex >= _md_urls.Count)
                    _md_urlIndex = 0;

                url = (URL)_md_urls[_md_urlIndex];

                if(_reconnectAttemptTimeout > 0)
                    _startMdConnectTimeoutThread(_reconnectAttemptTimeout);

                if(!_md_link.Reconnect(url))
                {
                    _notifyMdConnectTimeoutThread(true, false);
                }
                else
                {
                    try
                    {
                        response = _DoInitMsgMd(false);
                        if(response != null && response.Type == 10)
                        {
                            _notifyMdConnectTimeoutThread(false, true);
                            _md_link.SetPing(_pingInterval);
                            // Success is reported through the multicast handler before pending
                            // requests are released.
                            _invokeMulticastExceptionListener("Temporarily lost connection with the Multicast Daemon.");
                            _md_link.PushRequests(4);
                            _md_closed = false;
                            lock(_connectionRequests)
                            {
                                _md_closing = false;
                            }
                            return true;
                        }

                        _md_link.Disconnect();
                        _notifyMdConnectTimeoutThread(true, false);
                    }
                    catch(EMSException)
                    {
                        _notifyMdConnectTimeoutThread(true, false);
                    }
                }

                if(_md_urlIndex == startIndex)
                    break;

                _md_urlIndex++;
            }
        }

        if(_md_connectTimeoutThread != null)
            _notifyMdConnectTimeoutThread(true, false);

        return false;
    }

    private void _startMdConnectTimeoutThread(int timeout)
    {
        // Same one-shot watchdog as the server link, but bound to _md_link.
        if(_md_connectTimeoutThread == null)
            _md_connectTimeoutThread = new ConnectTimeoutThread(timeout, _md_link);

        try {
            _md_connectTimeoutThread._start();
        } catch(Exception) {
        }
    }

    private void _notifyMdConnectTimeoutThread(bool ignoreFailure, bool connected)
    {
        if(_md_connectTimeoutThread != null)
        {
            _md_connectTimeoutThread._notify(ignoreFailure, connected);
            _md_connectTimeoutThread = null;
        }
    }

    private void _StartMd()
    {
        int rid = -1;
        Link mdLink = null;

        lock(_md_lock)
        {
            // Does nothing when no daemon link exists, which is the usual case without multicast
            // consumers.
            if(_md_link == null)
                return;
            if(_md_started && !_md_closed && !_md_closing)
                return;
        }

        lock(_connectionRequests)
        {
            if(_md_closing)
                throw new IllegalStateException("Multicast Daemon Connection is being closed");

            rid = Tibemsx.ResponseID;
            // Registered with a null value, unlike the other callers. The table is only used by
            // key.
            _connectionRequests.Add(rid, null);
        }

        lock(_md_lock)
        {
            if(_md_started || _md_stopping)
            {
                _RemoveConnectionRequests(rid);
                return;
            }

            if(_md_closed)
            {
                _RemoveConnectionRequests(rid);
                throw new IllegalStateException("Multicast Daemon Connection is closed");
            }

            if(_md_started)
            {
                _RemoveConnectionRequests(rid);
                return;
            }

            mdLink = _md_link;
        }

        // Both connection IDs are sent so the daemon can pair this link with the server
        // connection. StartCBMd sets _md_started on success.
        Message req = new Message(112, rid, _requestPriority);
        req.SetLongProperty("conid", _connid);
        req.SetLongProperty("mdconid", _md_connid);

        Message response = mdLink.SendRequestMsg(req, _requestTimeout, new StartCBMd(this));
        _RemoveConnectionRequests(rid);

        if(response == null || response.Type != 10)
            throw Tibemsx.BuildException(response);
    }

    private void _StopMd()
    {
        int rid = -1;
        Link mdLink = null;

        lock(_md_lock)
        {
            if(_md_link == null)
                return;
            // Returns early unless the daemon link is started, closed or closing.
            if(!_md_started && !_md_closed && !_md_closing)
                return;
        }

        lock(_connectionRequests)
        {
            if(_md_closing)
                throw new IllegalStateException("Connection is being closed");

            rid = Tibemsx.ResponseID;
            _connectionRequests.Add(rid, rid);
        }

        lock(_md_lock)
        {
            if(_md_closed)
            {
                _RemoveConnectionRequests(rid);
                throw new IllegalStateException("Connection is closed");
            }

            if(!_md_started)
            {
                _RemoveConnectionRequests(rid);
                return;
            }

            // _md_stopping blocks _StartMd while the stop request is outstanding. It is cleared on
            // every exit below, including when the send throws.
            _md_stopping = true;
            mdLink = _md_link;
        }

        Message req = new Message(113, rid, _requestPriority);
        req.SetLongProperty("conid", _connid);
        req.SetLongProperty("mdconid", _md_connid);

        Message response;
        try
        {
            response = mdLink.SendRequestMsg(req, _requestTimeout);
        }
        catch(Exception)
        {
            lock(_md_lock)
            {
                _md_stopping = false;
            }
            throw;
        }
        _RemoveConnectionRequests(rid);

        if(response == null || response.Type != 10)
        {
            lock(_md_lock)
            {
                _md_stopping = false;
            }
            throw Tibemsx.BuildException(response);
        }

        lock(_md_lock)
        {
            _md_started = false;
            _md_stopping = false;
        }
    }

    private void _setMulticastConsumerFlags(bool enabled)
    {
        // Only consumers created as multicast are switched; the rest are left unicast.
        lock(_consumers)
        {
            foreach(MessageConsumer consumer in _consumers.Values)
            {
                if(consumer.CreatedAsMulticast)
                    consumer.IsMulticast = enabled;
            }
        }
    }

    private ArrayList _getAllMulticastConsumers()
    {
        lock(_consumers)
        {
            // Returns a copy so that consumers can be closed or notified outside lock(_consumers).
            ArrayList consumers = new ArrayList();
            foreach(MessageConsumer consumer in _consumers.Values)
            {
                if(consumer.IsMulticast)
                    consumers.Add(consumer);
            }
            return consumers;
        }
    }

    private bool _hasMulticastConsumers()
    {
        lock(_consumers)
        {
            foreach(MessageConsumer consumer in _consumers.Values)
            {
                if(consumer.IsMulticast)
                    return true;
            }
            return false;
        }
    }

    internal void _ReinitializeMulticastConsumers()
    {
        // The daemon link is dropped without closing consumers, then each session rebuilds its
        // multicast consumers. Runs on MDaemonReinitializationThread after a reconnect.
        _disconnectFromMulticastDaemon(false);

        ArrayList sessions = _GetAllSessions();
        for(int i = 0; i < sessions.Count; i++)
        {
            Session session = (Session)sessions[i];
            session._ReinitializeMulticastConsumers();
        }
    }

    private void _CloseMd(bool disconnected, bool closeConsumers)
    {
        ArrayList consumers = null;
        Link mdLink = null;

        lock(_md_lock)
        {
            // A disconnected close keeps _md_link in place and only releases its requests. A user
            // close detaches the link below and sends the type 111 request before disconnecting.
            if(_md_link == null || _md_closed)
                return;

            _md_closed = true;

            // _closedReason is shared with the server link, so a user close of the daemon also
            // changes the text _getTerminatedText returns.
            if(!disconnected)
                _closedReason = _CLOSED_USER;
            else
                _md_link.PushRequests(2);

            if(closeConsumers)
                consumers = _getAllMulticastConsumers();

            _md_started = false;
        }

        if(consumers != null)
        {
            for(int i = 0; i < consumers.Count; i++)
            {
                MessageConsumer consumer = (MessageConsumer)consumers[i];
                // After a disconnect, each consumer is sent a SERVER_NOT_CONNECTED status before
                // it is closed.
                if(disconnected)
                    consumer.Session._sendServerMulticastStatus(consumer, Status.SERVER_NOT_CONNECTED, "Multicast Daemon disconnected.");
                consumer.Close();
            }
        }

        lock(_md_lock)
        {
            if(!disconnected)
            {
                mdLink = _md_link;
                _md_link = null;
            }
            _md_started = false;
        }

        if(mdLink != null)
        {
            // The close request is best effort: send errors are ignored and the link is
            // disconnected anyway.
            mdLink.SetClosing();

            Message req = new Message(111);
            req.SetLongProperty("conid", _connid);
            req.SetLongProperty("mdconid", _md_connid);

            try {
                mdLink.Send(req, Link.ResendMode._ResendReconnectResend);
            } catch(EMSException) {
            }

            mdLink.Disconnect();
            mdLink.PushRequests(2);
        }
    }

    internal void _invokeMulticastExceptionListener(long consid, string description)
    {
        // Does nothing unless a multicast handler is registered, or when the consumer is unknown
        // or closed.
        if(!Tibemsx.MulticastEventHandlerIsSet())
            return;

        EMSException exception = Tibemsx.BuildException("EMS Multicast Exception: " + description, null, null);
        MessageConsumer consumer = _GetConsumer(consid);
        if(consumer != null && !consumer.IsClosed)
            Tibemsx.CallMulticastEventHandler(this, consumer.Session, consumer, description, exception);
    }

    private void _invokeMulticastExceptionListener(string description)
    {
        if(!Tibemsx.MulticastEventHandlerIsSet())
            return;

        // Broadcast variant: every open multicast consumer gets the same exception and
        // description.
        EMSException exception = Tibemsx.BuildException("EMS Multicast Exception: " + description, null, null);
        ArrayList consumers = _getAllMulticastConsumers();
        if(consumers != null)
        {
            for(int i = 0; i < consumers.Count; i++)
            {
                MessageConsumer consumer = (MessageConsumer)consumers[i];
                if(!consumer.IsClosed)
                    Tibemsx.CallMulticastEventHandler(this, consumer.Session, consumer, description, exception);
            }
        }
    }

    private void _processMulticastStatus(Message msg)
    {
        // The status message is traced, retyped to 123 and forwarded to the server link. If it
        // carries "clex", the multicast handler is also called for the named consumer. Errors are
        // printed, not thrown.
        _traceMulticastStatus(msg);

        try
        {
            msg.Type = 123;
            msg._SetWriteable();
            _link.Send(msg, Link.ResendMode._ResendReconnectResend);
        }
        catch(Exception ex)
        {
            Console.WriteLine(ex.StackTrace);
        }

        try
        {
            if(msg.PropertyExists("clex"))
                _invokeMulticastExceptionListener(msg.GetLongProperty("consid"), msg.GetStringProperty("desc"));
        }
        catch(Exception ex)
        {
            Console.WriteLine(ex.StackTrace);
        }
    }

    internal void _traceMulticastStatus(Message msg)
    {
        if(_traceTarget == 0)
            return;

        try
        {
            // Per-channel details follow as byte properties mcs1 to mcsN, where N is "nmc"; with
            // nmc 2, mcs1 and mcs2 are read.
            long consid = msg.GetLongProperty("consid");
            long sessid = msg.GetLongProperty("sessid");
            int error = msg.GetIntProperty("err");
            string desc = msg.GetStringProperty("desc");
            int channels = msg.GetIntProperty("nmc");

            Trace.Write(_traceTarget, "Multicast status consid={0,1:d} sessid={1,1:d} error={2,1:d} desc={3}", consid, sessid, error, desc);

            for(int i = 1; i <= channels; i++)
            {
                byte[] bytes = msg._GetBytesProperty("mcs" + i);
                MapMessage channelMsg = (MapMessage)Message.CreateFromBytes(bytes);
                _traceMulticastChannelStatus(channelMsg);
            }
        }
        catch(EMSException ex)
        {
            // Read failures are rethrown with a clearer prefix. _processMulticastStatus catches
            // them and prints the stack trace.
            throw new EMSException("Invalid multicast status message: " + ex.Message);
        }
    }

    private void _traceMulticastChannelStatus(MapMessage msg)
    {
        try
        {
            string name = msg.GetString("name");
            int error = msg.GetInt("err");
            string desc = msg.GetString("desc");

            if(_traceTarget != 0)
                Trace.Write(_traceTarget, "Multicast channel status name={0} error={1,1:d} desc={2}", name, error, desc);
        }
        catch(EMSException ex)
        {
            throw new EMSException("Invalid multicast channel status message: " + ex.Message);
        }
    }

    private void _processMDaemonStats(Message msg)
    {
        // Daemon statistics are forwarded unchanged to the server link, and send errors are
        // ignored.
        msg._SetWriteable();
        try {
            _link.Send(msg, Link.ResendMode._ResendReconnectResend);
        } catch {
        }
    }

    internal bool _isConnectedToMulticastDaemon()
    {
        // Monitor locks are re-entrant, so this can be called from code that already holds
        // _md_lock, such as _connectToMulicastDaemon.
        lock(_md_lock)
        {
            if(_md_link != null)
                return _md_link.isConnected();
        }
        return false;
    }

    internal void _connectToMulicastDaemon(string Url)
    {
        // The check and the creation share one lock, so two callers cannot both create a daemon
        // link.
        lock(_md_lock)
        {
            if(!_isConnectedToMulticastDaemon())
                _createMdLink(Url);
        }
    }

    private void _disconnectFromMulticastDaemon(bool closeConsumers)
    {
        // Close errors are swallowed, and the reference count is reset to zero in every case.
        try {
            if(_isConnectedToMulticastDaemon())
                _CloseMd(false, closeConsumers);
        } catch {
        }

        lock(_md_lock)
        {
            _md_refs = 0;
        }
    }

    internal void _retainMulticastDaemonConnection()
    {
        // The count only moves while a link exists. After two retains and two releases, the second
        // release closes the link and its multicast consumers.
        lock(_md_lock)
        {
            if(_md_link != null)
                _md_refs++;
        }
    }

    internal void _releaseMulticastDaemonConnection()
    {
        bool disconnect = false;

        lock(_md_lock)
        {
            if(_md_link != null)
            {
                // A release at a count of 0 still disconnects, because the count stays 0.
                if(_md_refs > 0)
                    _md_refs--;
                if(_md_refs == 0)
                    disconnect = true;
            }
        }

        if(disconnect)
            _disconnectFromMulticastDaemon(true);
    }

    private void _setMulticastDaemon(string port)
    {
        string urls = port;
        // A single address is listed twice, so "u" becomes "u,u". This gives the list more than
        // one entry, which the reconnect path requires.
        if(port.IndexOf(',') < 0)
            urls = port.Trim() + "," + port.Trim();

        lock(_md_lock)
        {
            _md_urls = URL.ParseMultiple(urls);
            if(_md_urls == null)
            {
                if(port != null && port.Length > 0)
                    throw new EMSException("Invalid Multicast Daemon port specification: " + port);

                // The fallback list holds one entry parsed from a default local address string.
                _md_urls = new ArrayList();
                _md_urls.Add(URL.Parse("tcp://localhost:7444,tcp://localhost:7444"));
            }
        }
    }

    private void _PushConnectionRequestsMd()
    {
        // Unlike _PushConnectionRequests, the table is not cleared, so server-link IDs registered
        // in it stay put.
        lock(_connectionRequests)
        {
            _md_closing = true;
            _md_link.PushConnectionRequests(8, _connectionRequests);
        }
    }

    private void _onDisconnectedMd(Exception ex)
    {
        // Pending daemon requests are released first, then consumers are told why, then the daemon
        // side is closed with its consumers. Any error is swallowed.
        _PushConnectionRequestsMd();

        try
        {
            if(_traceTarget != 0)
                Trace.Write(_traceTarget, "before multicast exception callback conn={0,1:d} status={1}", _connid, "Disconnected");

            _invokeMulticastExceptionListener(_getTerminatedText());

            if(_traceTarget != 0)
                Trace.Write(_traceTarget, "after multicast exception callback conn={0,1:d} status={1}", _connid, "Reconnected");

            _CloseMd(true, true);
        }
        catch
        {
        }
    }
    
    /// <summary>
    /// Every open connection is listed here. The Checker and DOT threads copy it under its lock
    /// before iterating.
    /// </summary>
    internal static ArrayList _connections = new ArrayList();
    /// <summary>
    /// Read once when the type is initialised, so later changes to Tibemsx.DupsInterval do not
    /// apply.
    /// </summary>
    private static int _DUPS_OK_INTERVAL = Tibemsx.DupsInterval;
    /// <summary>
    /// Monitor used by the DOT thread to wait and to be pulsed. It also guards _dot.
    /// </summary>
    internal static object _dupsNotifier = new object();
    private static DOT _dot = null;
    internal static bool _haveDups = false;

    private static object _checkerLock = new object();
    /// <summary>
    /// Only one checker thread serves the whole process.
    /// </summary>
    private static Checker _checker = null;

    // internal property , current version string
    internal string _server_version = null;
    internal short _server_version_major = 0;
    internal short _server_version_minor = 0;
    internal short _server_version_update = 0;

    internal string _serverName = null;

    internal string _userName = null;
    internal byte[] _password = null;
    internal Hashtable _properties = null;
    
    internal long _connid = 0;
    /// <summary>
    /// _urlIndex points at the URL in use. After a failed connect it can equal Count, which
    /// ActiveURL and ToString treat as no active URL.
    /// </summary>
    internal ArrayList _urls = null;
    internal int _urlIndex = 0;
    internal string _clientID = null;
    /// <summary>
    /// True only when the handshake found no client ID. The ClientID setter clears it after one
    /// successful change.
    /// </summary>
    private bool _canChangeID = false;
    internal ConnectionMetaData _metaData = null;
    internal IExceptionListener _exceptionListener = null;
    private EMSExceptionHandler _exceptionHandler = null;

    private bool _started = false;
    /// <summary>
    /// _closed is set once by _Close. _closing is set when pending requests are pushed after a link
    /// loss.
    /// </summary>
    internal bool _closed = false;
    internal bool _closing = false;
    /// <summary>
    /// Stays true until the first operation on the connection. The ClientID setter needs it.
    /// </summary>
    internal bool _clear = true;
    internal bool _secure = true;
    internal bool _flowControl = false;
    internal bool _compliantConsumers = false;
	internal bool _ssl_auth_only = false;
    internal int _npsend_mode = 0;

    // temp destinations
    internal bool _compliantTempDests = false;
    internal bool _newTempDests = true;
    /// <summary>
    /// Tracked temporary destinations keyed by address, listed on reconnect while _newTempDests is
    /// on.
    /// </summary>
    internal Hashtable _tempDests = new Hashtable();

    internal Link _link = null;

    // lock for protecting sessions
    internal object _lock = new object();
    /// <summary>
    /// _stopping is true while _Stop stops sessions outside _lock.
    /// </summary>
    internal bool _inProcessing = false;
    internal bool _stopping = false;

    // local session list
    internal Hashtable _sessions = new Hashtable();
    // dups_ok sessions
    internal ArrayList _dups_ok_sessions = null;
    // subscriptions
    internal Hashtable _subscriptions = new Hashtable();
    // local consumers
    internal Hashtable _consumers = new Hashtable();

    // default timeout for requests
    internal long _requestTimeout = 60000;
    // default priority for requests
    internal int _requestPriority = 5;
    
    private bool _isAdmin = false;		// for admin 

    // default connect/reconnect parms
    internal int _connect_attempt_count = 2;
    /// <summary>
    /// Defaults that _SetConnectAttemptParms may override: two connect passes and four reconnect
    /// passes, 500 ms apart.
    /// </summary>
    internal int _connect_attempt_delay = 500;
    internal int _reconnect_attempt_count = 4;
    internal int _reconnect_attempt_delay = 500;
    private int _connectAttemptTimeout = 0;
    private int _reconnectAttemptTimeout = 0;
    /// <summary>
    /// At most one watchdog per link attempt is held here at a time.
    /// </summary>
    private ConnectTimeoutThread _connectTimeoutThread = null;

    // default multicast settings
    internal bool _multicastEnabled = true;
    internal string _multicastDaemon = null;

    /// <summary>
    /// Ping interval taken from "pit" in the init reply and applied to each link after connecting.
    /// </summary>
    internal int _pingInterval = 0;

    // heartbeat information
    private int _serverHeartbeatClient = 0;
    /// <summary>
    /// Heartbeat limits from the server; both must be above zero for the Checker to watch this
    /// connection.
    /// </summary>
    private int _clientTimeoutServer = 0;

    /// <summary>
    /// Set by the Checker, so _OnDisconnected reports the heartbeat text instead of the link's
    /// exception.
    /// </summary>
    private bool _timedout = false;

    // tracing
    internal short _traceTarget = 0;

    // metrics
    internal long _metric_connections = 0;
    internal long _metric_byte_rate = 0;

    /// <summary>
    /// Response IDs of in-flight connection-level requests, used as a set. Their values are never
    /// read.
    /// </summary>
    private Hashtable _connectionRequests = new Hashtable();

    // proxy info
    internal string _proxyHost = null;
    internal int _proxyPort = 0;
    internal string _proxyUsername = null;
    internal string _proxyPassword = null;
    
    /// <summary>
    /// Server time minus client time in ms, or 0 when within _UTC_OFFSET_MIN.
    /// </summary>
    internal long _UTCoffset = 0;
    internal int _closedReason = 0;

    internal bool _serverMcastEnabled = false;

    // Multicast Daemon connection stuff
    internal object _md_lock = new object();
    internal long _md_connid = 0;
    /// <summary>
    /// Holds at least two entries after _setMulticastDaemon doubles a single address.
    /// </summary>
    internal ArrayList _md_urls = null; // multiple URLs are only for FT
    internal int _md_urlIndex = 0; // index points to the currently connected URL
    internal Link _md_link = null; // connection to the Multicast Daemon
    internal int _md_refs = 0; // reference counter on the connection
    private ConnectTimeoutThread _md_connectTimeoutThread = null;

    internal string _md_version = null;
    internal short _md_version_major = 0;
    internal short _md_version_minor = 0;
    internal short _md_version_update = 0;
    internal short _md_version_build = 0;
    internal int _md_version_numeric = 0;   // used for comparing the version
    
    internal bool _md_closed = false;
    internal bool _md_closing = false;

    private bool _md_started = false;
    private bool _md_stopping = false;

    /// <summary>
    /// Shared lookup keys; always used under the lock of the table they index.
    /// </summary>
    private LongKey _sessionKey = new LongKey();
    private LongKey _consKey = new LongKey();
/// <summary>
    /// Create a <see cref="Connection"/> object.
    /// </summary>
    internal Connection(CFImpl factory, string urlString, string clientID,
            string userName, string password, Hashtable properties)
    {
        // The whole connect happens in the constructor; a failed connect throws out of it.
        _Create(factory, urlString, clientID, userName, password, properties);
    }
/// <summary>
    /// Delete temporary destination.
    /// </summary>
    internal bool _DestroyTempDest(Destination dest)
    {
        // The destination is dropped from the tracked set first, so it is not listed on later
        // reconnects even if the checks below throw.
        string          addr = dest.Address;
        long            sessid = 0;
        Message         req;
        
        // make sure this thing isn't there anymore
        _removeTempDest(dest);

        lock(_lock)
        {
            // On a closed connection there is no server to tell, so the call reports success.
            if (_closed) { // already closed
                return true;
            }

		    // A temporary destination that still has receivers cannot be deleted. For a
		    // non-temporary destination this block is skipped and the session ID stays 0.
		    if (dest is ITemporaryDestination) {
                int refCount = (dest as ITemporaryDestination).RefCount;
                if(refCount != 0)
                {
                    throw new IllegalStateException("Attemp to delete temporary destination which has receivers");
                }
                if (dest is TemporaryTopic)
                    sessid = (dest as TemporaryTopic)._sessid;
                else if (dest is TemporaryQueue)
                    sessid = (dest as TemporaryQueue)._sessid;
                else
                    throw new InvalidDestinationException("not a temporary destination");
            }

            // The destination type is 2 for topics and 1 for everything else.
            int type = (dest is Topic) ? 2 : 1;

            req = new Message(35, Tibemsx.ResponseID, 9);
            req.SetLongProperty("sessid", sessid);
            req.SetLongProperty("conid", _connid);
            req.SetStringProperty("dest", addr);
            req.SetIntProperty("dtype",  type);

            // The delete is sent without waiting for a reply, with resend after reconnect, so the
            // method returns true once the send is queued.
            _link.Send(req, Link.ResendMode._ResendReconnectResend);

            if(_traceTarget != 0)
            	Trace.Write(_traceTarget, "Delete Temporary{0} conn={1,1:d} dest={2}", (type == 1) ? "Queue": "Topic", _connid, addr);
        }           
        return true;
    }
/// <summary>
    /// Get the EMS connection name.
    /// </summary>
    /// This name is reported to the server administrator and is useful in debugging and monitoring clients.
    internal string _GetTypeStr()
    {
        // Gives "Topic", "Queue" or an empty prefix, so trace lines read "TopicConnection Start"
        // or "Connection Start".
        string typeName = "";
        if (this is TopicConnection)
            typeName += "Topic";
        else if (this is QueueConnection)
            typeName += "Queue";
        else
            typeName = "";
        return typeName;
    }
/// <summary>
    /// Get the server name.
    /// </summary>
    internal string getServerName()
    {
        return _serverName;
    }
/// <summary>
    /// Get the client id.
    /// </summary>
    internal string getClientID()
    {
        return _clientID;
    }
/// <summary>
    /// Get or set the client id.
    /// </summary>
    public string ClientID {
        get {
            if (_closed) {
                throw new IllegalStateException("Connection closed");
            }
            return _clientID;
        }
        set {
            // The ID is registered first, so a disconnect during the request can release it. Every
            // error path below removes it again.
            int rid = -1;

            // insert response ID to table
            lock(_connectionRequests)
            {
                if(_closing)
                   throw new IllegalStateException("Connection is being closed");

                rid = Tibemsx.ResponseID;
                _connectionRequests.Add(rid, rid);
            }

            if(value == null)
            {
                _RemoveConnectionRequests(rid);

                throw new System.ArgumentException("null clientID not allowed");
            }

            lock(_lock) {
                if (_closed) {
                    _RemoveConnectionRequests(rid);

                    throw new IllegalStateException("Connection closed");
                }

                // A change is refused once anything has been done on the connection (_clear
                // false), or when a client ID exists and was not granted changeable at handshake
                // time.
                if (!_canChangeID && _clientID != null || !_clear) {
                    _RemoveConnectionRequests(rid);
                    throw new IllegalStateException("Can not change client ID");
                }
                Message req = new Message(37);
                req.ResponseID = rid;
                req.Priority = _requestPriority;
                req.SetStringProperty("clid", value);

                Message response = _link.SendRequestMsg(req, _requestTimeout);

                _RemoveConnectionRequests(rid);

                if (response == null || response.Type != 10) {
                    throw Tibemsx.BuildException(response);
                }
                // After a successful change, further changes are refused.
                _clear = false;
                _canChangeID = false;
                _clientID = value;
            }

            if(_traceTarget != 0)
            	Trace.Write(_traceTarget, "{0}Connection Set clientID={1} conn={2,1:d}", _GetTypeStr(), _clientID, _connid);
        }
    }
/// <summary>
    /// Get active url.
    /// </summary>
    ///
    public string ActiveURL
    {
        get
        {
            // Returns null when closed or when the index is out of range, for example after a
            // failed connect.
            if(_urls == null || _urls.Count == 0 || _closed
                    || _urlIndex < 0 || _urlIndex >= _urls.Count)
                return null;

            URL url = (URL)_urls[_urlIndex];
            return url.Url;
        }
    }
/// <summary>
    /// Get the metadata associated with a connection.
    /// </summary>
    /// <seealso cref="ConnectionMetaData"/>
    /// <exception cref="IllegalStateException">If the session is closed.</exception>
    ///
    public ConnectionMetaData MetaData
    {
        get
        {
            lock(_lock) {
                if (_closed) {
                    throw new IllegalStateException("Connection closed");
                }
                return _metaData;
            }
        }
    }
/// <summary>
    /// Sets EMS exceptions listener for an non-localized exception callback.
    /// </summary>
    ///
    public event EMSExceptionHandler ExceptionHandler
    {
        add
        {
            lock(_lock) {
                if (_closed) {
                    throw new IllegalStateException("Connection closed");
                }

                // A null handler is ignored. Adding one clears _clear, which blocks a later client
                // ID change; removing one does not.
                if(value == null) // no change at all
                    return;

                _exceptionHandler += value;
                _clear = false;

            }
        }
        remove
        {
            lock(_lock) {
                if (_closed) {
                    throw new IllegalStateException("Connection closed");
                }
                            
                if(value == null) // no change at all
                    return;
                        
                _exceptionHandler -= value;
            }

            // Tracing runs after the lock is released and reports whether any delegate remains.
            if(_traceTarget != 0)
                Trace.Write(_traceTarget, "Connection SetExceptionListener conn={0,1:d} Listener={1}", _connid, (null != _exceptionHandler) ? "{set}" : "{not set}");
        }
    }

/// <summary>
    /// Gets or sets the EMS ExceptionListener.
    /// </summary>
    ///
    public IExceptionListener ExceptionListener
    {
        get
        {
            lock(_lock) {
                if (_closed) {
                    throw new IllegalStateException("Connection closed");
                }
                return _exceptionListener;
            }
        }
        set
        {
            // Setting the listener, even to null, also clears _clear.
            lock(_lock) {
                if (_closed) {
                    throw new IllegalStateException("Connection closed");
                }
                _clear = false;
                _exceptionListener = value;
            }

            if(_traceTarget != 0)
                Trace.Write(_traceTarget, "Connection SetExceptionListener conn={0,1:d} Listener={1}", _connid, (null != _exceptionListener) ? "{set}" : "{not set}");
        }
    }
    
/// <summary>
    /// Create a session.
    /// </summary>
    ///
    public virtual Session CreateSession(bool transacted, int acknowledgeMode)
    {
        // The int is cast without a check; _CreateSession validates the mode for non-transacted
        // sessions.
        return CreateSession(transacted, (SessionMode)acknowledgeMode);
    }
/// <summary>
    /// Create a session.
    /// </summary>
    ///
    public virtual Session CreateSession(bool transacted, SessionMode acknowledgeMode)
    {
        // Session type 0 creates the generic session class.
        Session session = _CreateSession(0, transacted, acknowledgeMode);

        if (session == null) {
            throw new EMSException("Failed to create session");
        }
        return session;
    }
/// <summary>
    /// Start message delivery over the connection.
    /// </summary>
    ///
    public virtual void Start()
    {
        if(_traceTarget != 0)
        	Trace.Write(_traceTarget, "{0}Connection Start conn={1,1:d}", _GetTypeStr(), _connid);

        _Start();
    }
/// <summary>
    /// Stop message delivery over the connection.
    /// </summary>
    ///
    /// <remarks>
    /// This is used to temporarily stop the delivery of incoming messages and resume by
    /// calling the <see cref="Start"/> method.
    /// </remarks>
    public virtual void Stop()
    {
        if(_traceTarget != 0)
        	Trace.Write(_traceTarget, "{0}Connection Stop conn={1,1:d}", _GetTypeStr(), _connid);

        _Stop();
    }
/// <summary>
    /// Close a connection.
    /// </summary>
    ///
    public virtual void Close()
    {
        if(_traceTarget != 0)
        	Trace.Write(_traceTarget, "{0}Connection Close conn={1,1:d}", _GetTypeStr(), _connid);

        // The daemon link is closed first, together with its multicast consumers, then the server
        // connection.
        _disconnectFromMulticastDaemon(true);
        _Close(false);
    }
/// <summary>
    /// String representation.
    /// </summary>
    ///
    public override string ToString()
    {
        // Produces text of the form "Connection[ClientId=c1 Connected=u1, URL=u1,u2]"; any
        // exception while building it gives an empty string.
        string description = "";
    
        try
        {
            if (this is TopicConnection)
                description += "TopicConnection";
            else if (this is QueueConnection)
                description += "QueueConnection";
            else
                description += "Connection";

            description = description + "[ClientId=" + _clientID + " ";

            URL url; 
            // When the connection is closed or has no valid index, "Closed" appears in place of
            // the active URL.
            if (!_closed && _urlIndex >= 0 && _urlIndex < _urls.Count) {
                url = (URL)_urls[_urlIndex];
                description = description + "Connected="+url.Url;
            } else {
                description +=  "Closed";
            }

            if (_urls != null && _urls.Count >  0) {
                description += ", URL=";
                for (int i=0; i < _urls.Count; i++) {
                    if (i > 0) {
                        description += ",";
                    }
                    url = (URL)_urls[i];
                    description += url.Url;
                }
            }
            description += "]";
        }
        catch {
            return "";
        }
        return description;
    }
/// <summary>
    /// Disconnected.
    /// </summary>
    ///
    public virtual bool IsDisconnected()
    {
        // True when closed, closing, or when the link itself reports closed.
        return (_closed || _closing) || _link.isClosed();
    }
    
/// <summary>
    /// Handles the events of the server communication link. 
    /// </summary>
    private class ServerLinkEventHandler : Link.ILinkEventHandler
    {
        /// <summary>
        /// Bridges server-link events to the owning connection. The parameterless constructor is
        /// private, so outside code must supply a connection.
        /// </summary>
        private Connection _connection;
        
        private ServerLinkEventHandler() { }
        
        public ServerLinkEventHandler(Connection connection)
        {
            _connection = connection;
        }
/// <summary>
    /// If the connection is closed by server, get the terminated reason and call the event back.
    /// </summary>
    public string getTerminatedText()
    {
        return _connection._getTerminatedText();
    }

    public void onEventDisconnected(Exception ex, bool duringClose)
    {
        // A disconnect during close only releases pending requests. Otherwise the daemon link is
        // closed with its consumers, then full disconnect handling runs.
        if(duringClose)
            _connection._PushConnectionRequests();

        else {
            try
            {
                _connection._CloseMd(false, true);
            }
            catch
            {
                // ignore exceptions here!
            }
            
            _connection._OnDisconnected(ex);
        }
    }
    
    public void onEventProcessMessage(byte[] bytes)
    {
        // Messages from the server link are routed with the connection's current _link.
        _connection._ProcessMessage(bytes,_connection._link);
    }

    public bool onEventReconnect()
    {
        try
        {
            // The daemon link is detached without closing consumers, so they can be rebuilt if the
            // server reconnect succeeds.
            _connection._CloseMd(false, false);
        }
        catch
        {
            // ignore exceptions here!
        }
        bool reconnect = _connection._Reconnect();
        
        // check if we need to reinitialize multicast consumers
        if(reconnect && _connection._multicastEnabled && _connection._serverMcastEnabled && _connection._hasMulticastConsumers())
        {
            MDaemonReinitializationThread reinitThread = new MDaemonReinitializationThread(_connection);
        }
        
        return reconnect;
    }
} // class ServerLinkEventHandler 

/// <summary>
    /// Handles the events of the multicast communication link.
    /// </summary>
    private class MDaemonLinkEventHandler : Link.ILinkEventHandler
    {
        /// <summary>
        /// Daemon-link counterpart of ServerLinkEventHandler, bound to the same connection.
        /// </summary>
        private Connection _connection;

        private MDaemonLinkEventHandler() { }

        public MDaemonLinkEventHandler(Connection connection)
        {
            _connection = connection;
        }
    /// <summary>
    /// If the connection is closed by multicast daemon, get the terminated reason and call the event back.
    /// </summary>
    public string getTerminatedText()
    {
        return _connection._getTerminatedText();
    }

    public void onEventDisconnected(Exception ex, bool duringClose)
    {
        // Disconnect events raised while the daemon link is closing are ignored.
        if(duringClose) return; // do nothing otherwise

        _connection._onDisconnectedMd(ex);
    }

    public void onEventProcessMessage(byte[] bytes)
    {
        _connection._ProcessMessage(bytes,_connection._md_link);
    }

    public bool onEventReconnect()
    {
        bool reconnect = false;

        // Reconnect runs under _md_lock and is skipped when the daemon link has already been
        // detached. Here only the client's multicast flag is checked, not the server's.
        lock(_connection._md_lock)
        {
        if(_connection._md_link != null)
            reconnect = _connection._ReconnectMd();

        // check if we need to reinitialize multicast consumers
        if(reconnect && _connection._multicastEnabled && _connection._hasMulticastConsumers())
        {
            MDaemonReinitializationThread reinitThread = new MDaemonReinitializationThread(_connection);
        }
        
        }
        return reconnect;
    }
} // class MDaemonLinkEventHandler

/// <summary>
    /// Do re initial multicast daemon link.
    /// </summary>
    private class MDaemonReinitializationThread
    {
        /// <summary>
        /// The thread starts inside the constructor and is a background thread, so it does not keep
        /// the process alive.
        /// </summary>
        private Thread _t;
        private Connection _conn;
        
        internal MDaemonReinitializationThread(Connection conn)
        {
            _conn = conn;
            _t = new Thread(new ThreadStart(this.Run));
            _t.IsBackground = true;
            _t.Start();
        }

        public void Run()
        {
            Thread.SetData(Thread.GetNamedDataSlot("name"), "TIBCO EMS Multicast Reinitialization Thread");
            _conn._ReinitializeMulticastConsumers();
        }
    } // class MDaemonReinitializationThread

/// <summary>
    /// Do Checker thread.
    /// </summary>
    internal class Checker {
        /// <summary>
        /// Single process-wide heartbeat watchdog. Once a second it checks every registered
        /// connection whose server supplied heartbeat limits.
        /// </summary>
        private Thread _t  = null;
        private Connection _conn = null;

        internal Checker(Connection conn) {
            _conn = conn;
            _t = new Thread(new ThreadStart(this.Run));
            _t.IsBackground = true;
            _t.Start();
        }
/// <summary>
    /// Test link connect state.
    /// </summary>
        private bool _linkTimedOut(Link link, long timeout) {
            // A link counts as timed out only while connected (state 1) and idle for at least the
            // timeout. With a 30000 ms limit, idle for 31000 ms counts; idle for 29000 ms does
            // not.
            if(link == null)
                return false;

            if(link._state != 1)
                return false; // not connected
            
            long now = Utilities.GetCurrentTimeInMillis();
            long delay = now - link._lastActiveTime;
            
            if(delay >= timeout)
                return true; // timed out

            return false; // not timed out
        }

        public void Run() {
            // Any exception, including an interrupt during the sleep, ends the thread.
            Thread.SetData(Thread.GetNamedDataSlot("name"), "TIBCO EMS Connections Checker");

            while(true) {
                try {
                    Thread.Sleep(1000); // can throw ThreadInterruptedException
                    _checkConnections();
                }
                catch(Exception) {
                    return;
                }
            }
        }
/// <summary>
    /// Check the connection status via connections array.
    /// </summary>
        private void _checkConnections() {
            object[] objs=null;
            long timeout;
            bool linkTimedOut;

            // The list is copied under its lock, so connections can open and close while the
            // checks run.
            lock(_connections) {
                objs = new object[_connections.Count];
                _connections.CopyTo(objs, 0);
            }

            for(int i = 0; i < objs.Length; i++) {
                linkTimedOut = false;
                Connection conn = (Connection)objs[i];

                if(conn == null)
                    continue;

                // Skips connections without heartbeat limits, including those in the middle of a
                // reconnect after _resetServerHeartbeats.
                if(conn._serverHeartbeatClient <= 0 || conn._clientTimeoutServer <= 0)
                    continue;

                Link link = conn._link;
                Link mdlink = conn._md_link;

                // The server's timeout is in seconds: 30 becomes 30000 ms.
                timeout = conn._clientTimeoutServer * 1000L;

                // The checker only closes the socket. _timedout and the reason make
                // _OnDisconnected report the missing-heartbeat text.
                if(_linkTimedOut(link, timeout)) {
                    conn._timedout = true; // so we can produce ServerNotResponding exception
                    conn._closedReason = _CLOSED_TIMEOUT;

                    if(link != null)
                        link.closeSocket();

                    linkTimedOut = true;
                }

                // The daemon link is closed if the server link timed out, or if the daemon link
                // itself was idle past the same limit.
                if(linkTimedOut || _linkTimedOut(mdlink, timeout)) {
                    if(mdlink != null)
                        mdlink.closeSocket();
                }
            } // for(int i = 0; i < objs.Length; i++)
        }
    } // internal class Checker

    private class DOT { // duplicate acknowledgments thread
        /// <summary>
        /// Shared dups-ok acknowledgement sender. It runs a pass every _DUPS_OK_INTERVAL ms and,
        /// after two passes in a row with no work, waits on _dupsNotifier until pulsed or stopped.
        /// </summary>
        private Thread _t = null;

        /// <summary>
        /// When this is set, the DUPSOK ack thread will not get notification.
        /// That means, the DOT knows it doesn't have any DUPS_OK work to do.
        /// </summary>
        private bool _nodups = false;
        private bool _stopped = false;

        internal DOT() {
            _t = new Thread(new ThreadStart(this.Run));
            try {
                _t.IsBackground = true;
            } catch (System.Threading.ThreadStateException) {
                // ignore
            }
            _t.Start();
        }

        internal void Stop() {
            // Setting the flag, interrupting, and pulsing together wake the thread whether it is
            // sleeping or waiting.
            _stopped = true;
            _t.Interrupt();
            lock(_dupsNotifier) {
                Monitor.Pulse(_dupsNotifier);
            }
        }

        public void Run() {
            Thread.SetData(Thread.GetNamedDataSlot("name"), "EMS DUPS_OK Sender");
            bool done=false;

            while(true) {
                try {
                    lock(_dupsNotifier) {
                        if(_stopped) {
                            return;
                        }
                        // _haveDups is cleared before the pass. If it is set again before the wait
                        // check below, the wait is skipped.
                        _haveDups = false;
                    }
                    done = _ProcessAcks();	// see if we have anything to do

                    if(_stopped) {
                        return;
                    }

                    if(done) {
                        _nodups = false;
                    }

                    // if we don't have any dup acks to do, and for the
                    // previous pass as well, then wait around for a
                    // notification
                    if(!done && _nodups) { // wait for a new session
                        lock(_dupsNotifier) {
                            if(!_haveDups) { // nothing to do

                                Monitor.Wait(_dupsNotifier); // may throw ThreadInterruptedException

                                if(_stopped) {
                                    return;
                                }
                                _nodups = false;
                                continue;
                            }                      
                        }
                    }
                    else if(!done) {
                        _nodups = true;
                    }

                    Thread.Sleep(_DUPS_OK_INTERVAL); 

                    if(_stopped) {
                        return;
                    }
                    
                } catch(ThreadInterruptedException) {
                    return;
                }
            }
        }
        
/// <summary>
    /// Processing acks while connection is not closed
    /// </summary>
        private bool _ProcessAcks() {
            bool havedups=false;
            object[] objs=null;
            Connection conn;

            // Works on a copy of the static connection list, like the Checker.
            lock(_connections) {
                objs = new object[_connections.Count];
                _connections.CopyTo(objs, 0);
            }

            for(int i = 0; i < objs.Length; i++) {
                conn = (Connection)objs[i];
                havedups = _ProcessConnectionAcks(conn);
            }
            return havedups;
        }
/// <summary>
    /// Processing acks while connection is not closed
    /// </summary>
        private bool _ProcessConnectionAcks(Connection conn) {
            // Closed connections and connections without dups-ok sessions report no work.
            if(conn.IsClosed) {
                return false;
            }
            
            bool havedups = false;
            ArrayList a = conn._dups_ok_sessions;
            if (a == null) {
                return false;
            }
            
            // Iterates a clone, so sessions can be added or removed while acknowledgements are
            // sent.
            ArrayList dupsOK = (ArrayList) a.Clone();
            
            for (int i = 0; i < dupsOK.Count; i++) {
                Session session = (Session)dupsOK[i];
                if (session.IsClosed) {
                    continue;
                }
                havedups |= session._ProcessDupsOkAcks();
            }
            return havedups;
        }
    } // class DOT

/// <summary>
    /// Processing connection timeout
    /// </summary>
    private class ConnectTimeoutThread {
        /// <summary>
        /// One-shot watchdog for a single connect or reconnect attempt. The thread is created here
        /// but runs only after _start, and the thread is not marked as background.
        /// </summary>
        private object _connectTimeoutLock = new object();
        private bool _connectComplete = false;
        private bool _connectFailure = false;
        private bool _ignoreFailure = false;
        private bool _stopped = false;
        private int _timeout = 0;
        private Thread _thread = null;
        
        private EMSException exceptionCausedByTimeoutThread = null;
        private Link _localLink = null;

        internal ConnectTimeoutThread(int timeout, Link link) {
            _timeout = timeout;
            _thread = new Thread(new ThreadStart(this.run));
            _localLink = link;
        }

        internal void run() {
            Thread.SetData(Thread.GetNamedDataSlot("name"), "Connect Attempt Thread");
            while(!_stopped) {
                try {
                    lock(_connectTimeoutLock) {
                        // Waits at most _timeout ms for _notify. If it is never notified, the wait
                        // times out with completion false and failures not ignored, so the
                        // exception is recorded and the socket closed. Connect or the handshake
                        // then fails, and the caller collects the exception.
                        if(!_connectComplete && !_connectFailure && !_stopped) {
                            try {
                                Monitor.Wait(_connectTimeoutLock, _timeout);
                            } catch(ThreadInterruptedException) {
                            }

                            // The socket is also closed when the link is no longer connected,
                            // whatever the notified outcome.
                            if(!_localLink.isConnected() || (!_connectComplete && !_ignoreFailure)) {
                                if(!_connectComplete)
                                    exceptionCausedByTimeoutThread =
                                        new EMSException("Failed to initialize connection before timeout");
                                try {
                                    _localLink.closeSocket();
                                    return;
                                }
                                catch(Exception) {
                                }
                            }
                        }
                    }
                }
                catch(Exception) {
                }
            }
        } // run

        internal void _notify(bool ignoreFailure, bool connected) {
            lock(_connectTimeoutLock) {
                // Stores the outcome and wakes the waiting thread, then _stop interrupts it so the
                // loop ends. A failure clears any recorded timeout exception.
                _connectComplete = connected;
                _ignoreFailure = ignoreFailure;
                _connectFailure = !connected;
                if(_connectFailure)
                    exceptionCausedByTimeoutThread = null;
            
                Monitor.Pulse(_connectTimeoutLock);
            }

            _stop();
        }

        internal void _start() {
            // A Thread can be started only once, which is why each attempt needs a new watchdog.
            _thread.Start();
        }
        
        internal void _stop() {
            _stopped = true;
            try {
                _thread.Interrupt(); // may throw ThreadInterruptedException
            } catch(Exception) {
            }
        }

        internal EMSException _getExceptionByTimeoutThread() {
            return exceptionCausedByTimeoutThread;
        }
    } // class ConnectTimeoutThread

    /// <summary>
    /// Response callback support to handle response without blocking.
    /// </summary>
    private class StartCB : IResponseCallback {
        /// <summary>
        /// Passed to SendRequestMsg by _Start. It sets _started only when the start reply has type
        /// 10.
        /// </summary>
        private Connection conn_this = null;

        public StartCB(Connection connInstance) {
            conn_this = connInstance;
        }

        public void OnResponse(Message reply) {
            // _started will set true here, not located in before _connection sent.
            if (reply != null && reply.Type == 10) {
                if (conn_this != null) {
                	conn_this._started = true;
                }
            }
        }
    }

    /// <summary>
    /// Response for multicast.
    /// </summary>
    private class StartCBMd : IResponseCallback
    {
        /// <summary>
        /// Daemon counterpart of StartCB. It sets _md_started when the daemon accepts the start.
        /// </summary>
        private Connection _conn = null;

        public StartCBMd(Connection connection) {
            _conn = connection;
        }

        public void OnResponse(Message reply) {
            if(reply != null && reply.Type == 10) _conn._md_started = true;
        }
    }
}   // class Connection
}
