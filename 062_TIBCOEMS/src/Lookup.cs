/*
 * Resolves names against a remote naming service by sending a map-message request to the
 * "$sys.lookup" queue and waiting for the reply on a temporary queue. Settings arrive through the
 * constructors or AddSettings. The provider URL in them is broken into server, port, credentials
 * and an optional URL list, and Init turns these into a QueueConnectionFactory. Lookup opens a
 * connection lazily, sends one request and always closes the connection afterwards. It then checks
 * the reply and turns it into a TopicName, QueueName or ConnectionFactoryAttributes, which
 * ObjectFactory turns into the returned object. Destination is the shared base for the destination
 * descriptors.
 */
using System;
using System.Collections;

namespace TIBCO.EMS
{
    /// <summary>
    /// Context to handle queue/topics EMS objects lookups.
    /// </summary>
    public class LookupContext: ILookupContext
    {
        /// <summary>
        /// Name prefixes that _Lookup recognises to choose the request type; the prefix and the
        /// single character after it are stripped before the name is sent.
        /// </summary>
        internal const string		_JNDITYPE_PREFIX_TOPIC	= "$topics";
        internal const string		_JNDITYPE_PREFIX_QUEUE	= "$queues";
        internal const string       _JNDITYPE_PREFIX_FACTORY = "$factories";

        /// <summary>
        /// Type codes sent as the "type" field of a request and expected back in the reply's "at"
        /// field; ParseReply accepts only TOPIC, QUEUE and FACTORY in a reply.
        /// </summary>
        internal const int			_JNDITYPE_UNKNOWN		= 0;
        internal const int			_JNDITYPE_TOPIC			= 1;
        internal const int			_JNDITYPE_QUEUE			= 2;
        internal const int			_JNDITYPE_DESTINATION	= 3;
        internal const int			_JNDITYPE_FACTORY		= 4;
        internal const int			_JNDITYPE_JNDI_NAME		= 5;

        internal const string SYNTAX_SEPARATOR = ":";
        internal const string SYNTAX_QUOTE    = "'";
        internal const string SYNTAX_ESCAPE   = "\\";

        /// <summary>
        /// The EMS naming provider url.
        /// </summary>
        public const string PROVIDER_URL        = "TIBCO.EMS.provider.url";

        /// <summary>
        /// The user name to authenticate as when Connecting to the EMS naming service.
        /// </summary>
        public const string SECURITY_PRINCIPAL  = "TIBCO.EMS.security.principal";

        /// <summary>
        /// The password to authenticate as when Connecting to the EMS naming service.
        /// </summary>
        public const string SECURITY_CREDENTIALS  = "TIBCO.EMS.security.credentials";

        /// <summary>
        /// Setting this property to 'ssl' will have the LookupContext use SSL to connect to the naming server.
        /// See EMS documentation for other SSL parameters to use with this SECURITY_PROTOCOL setting.
        /// </summary>
        public const string SECURITY_PROTOCOL   = "TIBCO.EMS.naming.security_protocol";

        /// <summary>
        /// Logs additional debug information during SSL handshake.
        /// </summary>
        public const string SSL_TRACE = "TIBCO.EMS.naming.ssl_trace";

        /// <summary>
        /// The host name to be verified from server certificate.
        /// </summary>
        public const string SSL_TARGET_HOST_NAME = "TIBCO.EMS.naming.ssl_target_host_name";

        /// <summary>
        /// If false, certificates are required for both client and server, if true, only server certificates are required.
        /// </summary>
        public const string SSL_AUTH_ONLY = "TIBCO.EMS.naming.ssl_auth_only";

        /// <summary>
        /// If true, the certificate host name verfier (.NET 2.0 onwards only)
        /// Ignored for .NET 1.1 (even if true)
        /// </summary>
        public const string SSL_HOST_NAME_VERIFIER = "TIBCO.EMS.naming.ssl_hostname_verifier";

        /// <summary>
        /// Type of store used to store and verify certificates.
        /// Only file store type (default) is supported.
        /// </summary>
        public const string SSL_STORE_TYPE = "TIBCO.EMS.naming.ssl_store_type";

        /// <summary>
        /// Information required for the type of store being used, certificate store object.
        /// </summary>
        public const string SSL_STORE_INFO = "TIBCO.EMS.naming.ssl_store_info";

        /// <summary>
        /// Settings keys starting with the naming prefix are copied by _translateSSL under the
        /// connection prefix, so "TIBCO.EMS.naming.ssl_trace" becomes "TIBCO.EMS.ssl.trace".
        /// </summary>
        private const string _NAMING_SSL_PREFIX = "TIBCO.EMS.naming.ssl_";
        private const string _TIBJMS_SSL_PREFIX = "TIBCO.EMS.ssl.";
        
        /// <summary>
        /// The host name of the naming server.
        /// </summary>
        internal const string SERVER_NAME       = "TIBCO.EMS.server";

        /// <summary>
        /// The port of the naming server.
        /// </summary>
        internal const string SERVER_PORT       = "TIBCO.EMS.port";

        /// <summary>
        /// The communication protocol of the naming server.
        /// </summary>
        internal const string SERVER_PROTOCOL   = "TIBCO.EMS.protocol";

        /// <summary>
        /// Specify that LookupContext should attempt a failover
        /// strategy amoung several named servers.
        /// </summary>
        public const string URL_LIST            = "TIBCO.EMS.url.list";

        /// <summary>
        /// URL list separator
        /// </summary>
        public const string URL_SEPARATOR       = ",";

        /// <summary>
        /// Every URL is rewritten to start with this scheme by MungeURL, and _ParseURL rejects any
        /// URL that still lacks it.
        /// </summary>
        internal const string URL_SCHEME_PREFIX = "tibjmsnaming://";

        internal  const string DEFAULT_SERVER_NAME      = "localhost";
        internal  const int    DEFAULT_SERVER_PORT      = 7222;
        internal  const string DEFAULT_SERVER_PROTOCOL  = "tcp";
        internal  const int    DEFAULT_SERVER_SSL_PORT  = 7243;
        internal  const string SSL_SERVER_PROTOCOL      = "ssl";

        /// <summary>
        /// Value of the "code" message property that marks a request as an object lookup.
        /// </summary>
        internal const int      _ADMIN_GET_JNDI_OBJECT  = 1;

        /// <summary>
        /// States of the _ParseURL state machine, which always advances SCHEME, USER, optionally
        /// PASSWORD, then SERVER, PROTOCOL, PORT and CONTEXT.
        /// </summary>
        internal const int STATE_INITIAL  = 0;
        internal const int STATE_SCHEME   = 1;
        internal const int STATE_USER     = 2;
        internal const int STATE_PASSWORD = 3;
        internal const int STATE_SERVER   = 4;
        internal const int STATE_PROTOCOL = 5;
        internal const int STATE_PORT     = 6;
        internal const int STATE_CONTEXT  = 7;

        private const string    _TIBJMS_JNDI_QUEUE      = "$sys.lookup";

        /// <summary>
        /// Connection objects created by Request on first use and released by Close; only one
        /// lookup at a time touches them, because Lookup holds _lock.
        /// </summary>
        private QueueConnectionFactory  qFactory    = null;
        private QueueConnection         connection  = null;
        private QueueSession            session     = null;
        private Queue                   jndiQueue   = null;
        private Queue                   replyTo     = null;
        private QueueSender             sender      = null;
        private QueueReceiver           receiver    = null;
        /// <summary>
        /// Request waits twice this value, 60000, for a reply.
        /// </summary>
        private long                    messageTimeout = 30000;
        private string                  protocol    = null;
        private string                  userName    = null;
        private string                  password    = null;
        /// <summary>
        /// True once the provider URL has been parsed into settings; when it is false, _Lookup
        /// parses a copy of the settings before each request.
        /// </summary>
        private bool                    parsed      = false;
        /// <summary>
        /// Set by Init and by Request when a connection opens, and cleared by Close; AddSettings
        /// and _Lookup check it to decide whether a connection must be closed.
        /// </summary>
        private bool                    started     = false;

        /// <summary>
        /// _lock serialises whole lookups, while _settingLock guards the changes that AddSettings
        /// makes to settings.
        /// </summary>
        private object                  _lock       = new object();
        private object                  _settingLock = new object();
        /// <summary>
        /// Holds caller properties together with the values parsed from PROVIDER_URL, such as
        /// server, port, principal, credentials and URL_LIST.
        /// </summary>
        internal Hashtable               settings = new Hashtable();

        /// <summary>
        /// Default constructor.
        /// </summary>
        public LookupContext()
        {
            _Create(null, false);
        }

        /// <summary>
        /// Constructor using prop settings.
        /// </summary>
        public LookupContext(Hashtable prop)
        {
            _Create( prop, false);
        }

        internal LookupContext(Hashtable env, bool parsed)
        {
            _Create(  env, parsed);
        }

        /// <summary>
        /// When a property table is given, it is merged and parsed, and the factory is built at
        /// once; with null, nothing is parsed and Init is left to run on the first Request.
        /// </summary>
        private void _Create(Hashtable env, bool parsed)
        {
            this.parsed = parsed;

            if (env != null)
            {
                // AddSettings parses PROVIDER_URL into settings, and Init reads the server, port
                // and URL list from those parsed values, so this call must come first.
                AddSettings(env);
                Init();
            }
        }

        internal bool Started
        {
            get { return started; }
            set { started = value;  }
        }

        private void Init()
        {
            started = true;

            string p = null;
            Hashtable sslMap = new Hashtable();
            // Only a SECURITY_PROTOCOL of "ssl" selects SSL; in that case sslMap is filled with
            // the translated naming SSL settings, and otherwise it stays empty.
            protocol =_GetProtocol(sslMap);

            // URL_LIST is set only when the provider URL held more than one comma-separated URL;
            // ParseURL stores it as an ArrayList of munged URL strings.
            ArrayList serverUrls = (ArrayList) settings[ URL_LIST];
            if ( serverUrls == null) { // single server or the first in the list
                string server = NamingUtil.GetServer(settings);
                int port = NamingUtil.GetPort(settings, protocol);

                if ( server == null)
                {
                    throw new ConfigurationException( "Server name is missing from provider URL of naming service");
                }

                // The port comes from NamingUtil together with the chosen protocol; a missing
                // server name was already rejected just above.
                p = protocol + "://" + server + ":" + port;

            } else {
                // Use the list of server to create a URL
                System.Text.StringBuilder buf= new System.Text.StringBuilder();
                int i=0;
                foreach ( string url in serverUrls ){
          
                    if ( i > 0 ) {
                        buf.Append(", ");
                    }
                    string nextURL = null;
                    // An entry without "//" gets the protocol prepended whole; otherwise
                    // everything up to and including "//" is replaced.
                    int pos = url.IndexOf("//");
                    if ( pos < 0) {
                        nextURL = protocol + "://" + url;
                    } else {
                        nextURL = protocol + "://" + url.Substring( pos+2);
                    }
                    buf.Append(nextURL);
                    i++;
                }
                p = buf.ToString();
            }

            // Empty principal or credential strings become null, as _GetUserName and _GetPassword
            // show.
            userName = _GetUserName();
            password = _GetPassword();
            // No connection is opened here; Request creates it from this factory on the next
            // lookup.
            qFactory = new QueueConnectionFactory(p, null, sslMap);
        }

        /// <summary>
        /// Add a set of more properties to this LookupContext.
        /// </summary>
        public virtual void AddSettings(Hashtable prop)
        {
            // Entries in prop replace existing keys, and the whole settings table is re-parsed
            // afterwards, so a new PROVIDER_URL overwrites the server, port and credentials parsed
            // before.
            lock (_settingLock)
            {
                IDictionaryEnumerator myEnum = prop.GetEnumerator();
                while (myEnum.MoveNext())
                {
                    // Any old entry is removed first, because Hashtable.Add throws on a key that
                    // already exists.
                    if (settings.ContainsKey(myEnum.Key))
                        settings.Remove(myEnum.Key);
                    if (settings.Contains(myEnum.Key))
                        settings.Remove(myEnum.Key);
                    settings.Add(myEnum.Key, myEnum.Value);
                }
                // Parses settings in place, so the values taken from the URL become visible to
                // Init and to the Settings copy.
                ParseEnvironment(settings);
            }
        }

        /// <summary>
        /// Add a new property to this LookupContext.
        /// </summary>
        public virtual object AddSettings(String propName, object propValue)
        {
            // Null or empty names are rejected before the lock is taken; the previous value, or
            // null, is returned.
            if (propName == null || propName.Length < 1)
            {
                throw (new System.ArgumentException(
                    "Environment variables must be named"));
            }

            object retVal;
            lock (_settingLock)
            {
                // Hashtable.Remove ignores a key that is absent, so this sequence works for both
                // new and existing keys.
                retVal = settings[propName];
                settings.Remove(propName);
                settings.Add(propName, propValue);

                // A changed provider URL closes any open connection and drops the factory, so the
                // next Request calls Init with the newly parsed server details.
                if (propName.Equals(PROVIDER_URL))
                {
                    if (started)
                        Close();
                    qFactory = null;
                    ParseEnvironment(settings);
                }
                else if (propName.Equals(SECURITY_PRINCIPAL) ||
                             propName.Equals(SECURITY_CREDENTIALS) ||
                             propName.Equals(SECURITY_PROTOCOL))
                {
                    // Credential or protocol changes also drop the factory, so Init re-reads the
                    // user, password and SSL settings on the next lookup, but the URL is not
                    // re-parsed.
                    if (started)
                        Close();
                    qFactory = null;
                }
                return retVal;
            }
        }

        /// <summary>
        /// Return the properties set in this LookupContext.
        /// </summary>
        [Obsolete("Use LookupContext.Settings instead.")]
        public Hashtable Setttings
        {
            get
            {
                return Settings;
            }
        }

       /// <summary>
        /// Return the properties set in this LookupContext.
        /// </summary>
        public Hashtable Settings
        {
            get
            {
                // Returns a shallow copy, so adding or removing keys in the result leaves this
                // context unchanged.
                return new Hashtable(settings);
            }
        }
 
        /// <summary>
        /// Remove a property from this LookupContext.
        /// </summary>
        public virtual object RemoveSettings(string propName)
        {
            // Returns the removed value, or null when the key was absent; the factory and the
            // parsed values are left as they are.
            object retValue = settings[propName];
            settings.Remove(propName);
            return retValue;
        }

        /// <summary>
        /// Sends one lookup request and returns the raw reply, or null if none arrives in time. On
        /// first use, or after Close, it builds the factory if needed, opens a connection and
        /// session, and creates a sender to the lookup queue and a receiver on a fresh temporary
        /// reply queue.
        /// </summary>
        private Message Request(int type, string name)
        {
            // connection is cleared only by Close, so every lookup after a Close pays the full
            // connect cost again.
            if ( connection == null ){
                if ( qFactory == null )
                    Init();
                connection = qFactory.CreateQueueConnection(userName, password);
                session = connection.CreateQueueSession(false, SessionMode.AutoAcknowledge);
                jndiQueue = session.CreateQueue( _TIBJMS_JNDI_QUEUE);
                sender = session.CreateSender( jndiQueue);
                replyTo = session.CreateTemporaryQueue();
                receiver = session.CreateReceiver( replyTo);
                connection.Start();
                started = true;
            }

            // The server addresses its reply to ReplyTo, and the "code" property marks the
            // request; type and name travel as map fields.
            MapMessage req = session.CreateMapMessage();
            req.ReplyTo = replyTo;
            req.SetIntProperty( "code", _ADMIN_GET_JNDI_OBJECT);
            req.SetInt( "type", type);
            req.SetString( "name", name);

            sender.Send(req);

            // Waits twice messageTimeout, which is 60000 with the field's initial value; _Lookup
            // reports a null result as a ServiceUnavailableException.
            Message reply = receiver.Receive( messageTimeout * 2);

            return reply;
        }

        /// <summary>
        /// Closes all of the connections established by this LookupContext.
        /// </summary>
        internal virtual void Close()
        {
            // EMSException raised while closing is swallowed, and connection is cleared only after
            // Close succeeds; the session, sender and receiver fields are not reset, but Request
            // recreates them whenever connection is null.
            try {
                if ( connection != null ) {
                    connection.Close();
                    connection = null;
                    started = false;
                }
            }
            catch ( EMSException){} // graceful shutdown
        }

        /// <summary>
        /// Find an object in the EMS Naming Service.
        /// </summary>
        public virtual object Lookup(string name)
        {
            // Null and empty names are refused before any connection attempt.
            if ((name == null) || name == string.Empty)
            {
                throw new NamingException( "Name to search is empty");
            }

            // Serialises lookups, because Request and Close share the connection fields.
            lock(_lock)
            {
                return _Lookup(name);
            }
        }

        /// <summary>
        /// Splits the name into a type and a target, sends the request, and checks the reply. It
        /// converts the reply into a descriptor and returns the object ObjectFactory creates from
        /// it, with env holding settings refreshed from the URL that answered.
        /// </summary>
        private object _Lookup( string name) {

            object retObj = null;
            string target = null;
            // Works on a copy, so parsing the answering URL below never changes this context's
            // settings.
            Hashtable env = new Hashtable(settings);

            // Example: "$topics" plus any one separator character plus "t1" gives type TOPIC and
            // target "t1"; a name without a known prefix is sent whole with type UNKNOWN.
            if (!parsed)
                ParseEnvironment(env);

            // parse name.
            int type = _JNDITYPE_UNKNOWN;
            int start = 0;
            if ( name.StartsWith( _JNDITYPE_PREFIX_TOPIC)) {
                type = _JNDITYPE_TOPIC;
                start = _JNDITYPE_PREFIX_TOPIC.Length + 1;
            }
            else if ( name.StartsWith( _JNDITYPE_PREFIX_QUEUE)) {
                type = _JNDITYPE_QUEUE;
                start = _JNDITYPE_PREFIX_QUEUE.Length + 1;
            }
            else if ( name.StartsWith( _JNDITYPE_PREFIX_FACTORY)) {
                type = _JNDITYPE_FACTORY;
                start = _JNDITYPE_PREFIX_FACTORY.Length + 1;
            } 
            
            // Strips the prefix only when one matched; otherwise target is the whole name.
            if ( type != _JNDITYPE_UNKNOWN) {
                // strip prefixes
                target = name.Substring( start, name.Length-start);
            }
            else
            {
                // address target
                target = name;
            }

            Message replyMsg = null;
            try {
                // The connection is closed both here and in finally, so no connection outlives a
                // lookup, whether it succeeds or fails.
                replyMsg = Request(type, target);
                // CurrentUrl may hold a list; only its first comma-separated entry is kept.
                string srvrURL = GetSuccessfulUrl();
                // Writes the server, port and credentials of the answering URL into env, so the
                // returned object is built against that server.
                ParseURL(srvrURL, env, true);       // start with success URL
                if (started) {
                    Close();
                }
            }
            catch (EMSException e) {

                // Security failures become AuthenticationException, and every other messaging
                // failure becomes ServiceUnavailableException; both keep the original as
                // RootCause.
                NamingException nameException = null;
                if (e is SecurityException) {
                    nameException = new AuthenticationException( "Not permitted: " + e.Message);
                } else {
                    nameException = new ServiceUnavailableException("Failed to query Naming server: " + e.Message);
                }
                nameException.RootCause = e;

                throw nameException;
            }
            finally {
                if (started) {
                    Close();
                }
            }

            // Reached only after the request succeeded; a null reply means the wait ran out.
            if ( replyMsg == null) {
                throw new ServiceUnavailableException( "Server did not respond to request");
            }

            // Only map messages carry the status, type and "obj" fields that ParseReply reads.
            if (!(replyMsg is MapMessage)) {
                throw new CommunicationException( "Malformed server response, wrong message type");
            }

            retObj = ParseReply(name, target, replyMsg as MapMessage);

            try {
                // Any failure while building the final object is rethrown as NamingException,
                // keeping the original as RootCause.
                return ObjectFactory.GetObjectInstance( retObj, env);
            } catch ( Exception e) {
                NamingException e2 = new NamingException( e.Message);
                e2.RootCause = e;
                throw e2;
            }
        }

        /// <summary>
        /// Validates the reply and returns a destination or factory descriptor. A status other than
        /// OK is turned into NameNotFoundException, CannotProceedException or
        /// ConfigurationException. A missing status, an unexpected "at" type, or a missing or
        /// non-map "obj" field becomes CommunicationException.
        /// </summary>
        private Object ParseReply(String name, String target, MapMessage reply) {

            object retObj = null;
            string ct = null;

            // A reply without the "status" property is treated as malformed before anything else
            // is read.
            if (!reply.PropertyExists("status")) {
                throw new CommunicationException( "Malformed server response");
            }

            // ILLEGAL_STATE means the bare name matched both a topic and a queue; a prefixed name
            // avoids this.
            Status status = (Status) reply.GetIntProperty("status");
            if ( status != Status.OK) {
                if ( status == Status.NOT_FOUND) {
                    throw new NameNotFoundException( "Name not found: '" + name + "'");
                }
                if ( status == Status.ILLEGAL_STATE) {
                    throw new CannotProceedException( "Name '" + name + "' is ambigous: both a topic and a queue exist");
                }

                // For other failures the server's "err" text becomes the exception message, with a
                // generic text when it is absent.
                string err = reply.GetStringProperty("err");

                if ( err == null) {
                    err = "Malformed server response";
                }

                throw new ConfigurationException( err);
            }

            // check object type
            int type = -1;
            // type stays -1 when "at" is missing, which fails the check below.
            if (reply.ItemExists("at"))
                type = reply.GetInt("at");
            if ( type != _JNDITYPE_TOPIC && type != _JNDITYPE_QUEUE &&
                 type != _JNDITYPE_FACTORY) {
                throw new CommunicationException( "Malformed server response");
            }

            ct = target;
            object infoObj = reply.GetObject( "obj");
            MapMessage infoMsg = null;

            // The descriptor details sit in a nested map message under "obj".
            if ( ( infoMsg = infoObj as MapMessage ) == null) {
                throw new CommunicationException( 
                    "Malformed server response");
            }

            switch ( type) {
            case _JNDITYPE_TOPIC:
            case _JNDITYPE_QUEUE:
                retObj = _MsgToDest( ct, infoMsg); break;
            case _JNDITYPE_FACTORY:
                // Factories must have a non-empty name, because the name is stored in the returned
                // attributes.
                if ( ct == null || ct.Length == 0) {
                    throw new CommunicationException( 
                        "Malformed server response"); }
                retObj = _MsgToFactory( ct, infoMsg); break;

            default:
                throw new CommunicationException( "Malformed server response");
            }

            if ( retObj == null) {
                throw new CommunicationException( "Malformed server response");
            }

            return retObj;
        }

        /// <summary>
        /// Reads "dt" to choose TopicName or QueueName, and "dn" as the physical destination name;
        /// jndiName is kept as the lookup name. A missing or empty "dn" or an unknown "dt" is
        /// reported as a malformed response.
        /// </summary>
        private Object _MsgToDest(string jndiName, MapMessage msg) {

            int dt = 0;
            string dn = null;

            try {
                // Reading errors from the map surface as EMSException and are turned into
                // CommunicationException by the catch below.
                dt = msg.GetInt("dt");
                dn = msg.GetString("dn");

                if ( dn == null || dn.Length == 0) {
                    throw new CommunicationException( "Malformed server response");
                }

                // Physical name first, lookup name second, matching the Destination(address,
                // jndiName) constructor.
                if ( dt == (int) EMSDestinationType.TOPIC) {
                    return new TopicName( dn, jndiName);
                }
                else if ( dt == (int) EMSDestinationType.QUEUE) {
                    return new QueueName(dn, jndiName);
                } else {
                    throw new CommunicationException("Malformed server response");
                }
            }
            catch ( EMSException ) {
                // Hides the reading error behind a generic malformed-response message.
                throw new CommunicationException("Malformed server response");
            }
        }

        /// <summary>
        /// Builds ConnectionFactoryAttributes from the reply. "ft" chooses a unified, topic or
        /// queue factory, "url" and "cid" give address and client id, and optional typed fields
        /// fill a property map. Despite its name, sslMap carries both SSL settings and connect,
        /// reconnect, metric and multicast settings. A field of the wrong type is skipped, except
        /// the trusted certificate entries, which must be present and well formed.
        /// </summary>
        private Object _MsgToFactory( string jndiName, MapMessage msg) {
            int type = 0;
            string url = null;
            string cid = null;
            object o = null;
            Hashtable sslMap = null;

            try {
                type = msg.GetInt("ft");
                url = msg.GetString("url");
                // A missing client id is passed on as null.
                cid = msg.GetString("cid");   // null here is OK

                // these are just defaults; the url should contain all the info..
                if ( url == null || url.Length == 0) {
                    url = DEFAULT_SERVER_PROTOCOL + "://" + DEFAULT_SERVER_NAME + ":" + DEFAULT_SERVER_PORT;
                }

                // SSL Settings

                sslMap = new Hashtable();
                // Each optional field is copied only if present with the expected type and is
                // stored under the matching connection property key.
                o = msg.GetObject("ssltr");
                if ( o != null && o is bool) 
                    sslMap.Add( "TIBCO.EMS.ssl.trace", o);

                o = msg.GetObject("sslau");
                if ( o != null && o is bool)
                    sslMap.Add( "TIBCO.EMS.ssl.auth_only", o);

                o = msg.GetObject("sslexphn");
                if ( o != null && o is string)
                    sslMap.Add( "TIBCO.EMS.ssl.target_host_name", o);

                // certificate store shared by client identity and trusted certificates
                EMSSSLFileStoreInfo storeInfo = null;
                // Reuses the process-wide certificate store when it is a file store and creates a
                // new one otherwise; identity and trusted certificates below are added to this
                // object.
                object storeObj = EMSSSL.GetCertificateStore();
                if ( storeObj != null && storeObj is EMSSSLFileStoreInfo)
                    storeInfo = (EMSSSLFileStoreInfo) storeObj;
                else
                    storeInfo = new EMSSSLFileStoreInfo();

                // Store settings are attached only when "ssl" occurs anywhere in the URL.
                if ( url.IndexOf( SSL_SERVER_PROTOCOL) >= 0) {
                    sslMap.Add( "TIBCO.EMS.ssl.store_info", storeInfo);
                    sslMap.Add( "TIBCO.EMS.ssl.store_type", EMSSSLStoreType.EMSSSL_STORE_TYPE_FILE);
                }

                // "ssliden" is a nested map with the identity bytes in "data" and their encoding
                // in "type"; only PEM and PKCS12 are accepted.
                o = msg.GetObject("ssliden");
                // SSL Client Identity
                if ( o != null && o is MapMessage) {
                    MapMessage identMsg = (MapMessage) o;
                    byte[] body = identMsg.GetBytes( "data");
                    int encoding = identMsg.GetInt("type");
                    storeInfo.SetSSLClientIdentity( body, encoding);
                    if ( encoding != (int) EMSSSLEncodingType.EMSSSL_ENCODING_PEM &&
                         encoding != (int) EMSSSLEncodingType.EMSSSL_ENCODING_PKCS12 ) {
                        throw new CommunicationException("unsupported encoding "+encoding);
                    }
                }
                
                // "nssltrst" gives the count n of trusted certificates, stored as "ssltrst0" to
                // "ssltrst" + (n-1); for example, 2 means "ssltrst0" and "ssltrst1" must both
                // exist.
                o = msg.GetObject("nssltrst");
                if ( o != null && o is int) {
                    int numTrusted = (int)o;
                    if ( numTrusted > 0 ) {
                        System.Collections.ArrayList trustList = new System.Collections.ArrayList();
                        for ( int i=0; i < numTrusted; i++ ) {
                            // A missing or non-map entry fails the whole lookup rather than being
                            // skipped.
                            o = msg.GetObject( "ssltrst"+i);
                            if ( o == null ||
                                 !(o is MapMessage ) ) {
                                throw new CommunicationException("Malformed server response");
                            }
                            MapMessage trustMsg = (MapMessage) o;
                            byte[] body = trustMsg.GetBytes( "data");
                            int encoding = trustMsg.GetInt("type");
                            if ( encoding != (int) EMSSSLEncodingType.EMSSSL_ENCODING_PEM) {
                                throw new CommunicationException( "unsupported encoding type for ssl_trusted: " + encoding);
                            }
                            // Only PEM-encoded certificates reach this point, and each one is
                            // added to the shared store.
                            System.Security.Cryptography.X509Certificates.X509Certificate2 cert = 
                                new System.Security.Cryptography.X509Certificates.X509Certificate2(body);
                            storeInfo.SetSSLTrustedCertificate( cert);
                        }
                    }
                }

                // metric
                o = msg.GetObject("metric");
                // Connection tuning values are accepted only as int; a boxed value of any other
                // numeric type is ignored.
                if ( o != null && o is int) 
                    sslMap.Add ( "TIBCO.EMS.factory.metric", o);

                // connect attempt
                o = msg.GetObject("conatt");
                if ( o != null && o is int) 
                    sslMap.Add( "TIBCO.EMS.connect.attemptcount", o);

                o = msg.GetObject("condly");
                if ( o != null && o is int) 
                    sslMap.Add( "TIBCO.EMS.connect.attemptdelay", o);

                o = msg.GetObject("contmout");
                if ( o != null && o is int) 
                    sslMap.Add( "TIBCO.EMS.connect.attempttimeout", o);

                // reconnect attempt
                o = msg.GetObject("reconatt");
                if ( o != null && o is int) 
                    sslMap.Add( "TIBCO.EMS.reconnect.attemptcount", o);

                o = msg.GetObject("recondly");
                if ( o != null && o is int) 
                    sslMap.Add( "TIBCO.EMS.reconnect.attemptdelay", o);

                o = msg.GetObject("recontmout");
                if ( o != null && o is int) 
                    sslMap.Add( "TIBCO.EMS.reconnect.attempttimeout", o);

                // multicast
                o = msg.GetObject("mc");
                if ( o != null && o is bool) 
                    sslMap.Add( "TIBCO.EMS.multicast.enabled", o);

                o = msg.GetObject("mcd");
                if ( o != null && o is string) 
                    sslMap.Add( "TIBCO.EMS.multicast.daemon", o);

                // An empty map becomes null.
                if (sslMap.Count == 0)
                    sslMap = null;

                // The factory type chooses the class recorded in the attributes; an unknown type
                // is a malformed response.
                if ( type == (int) EMSConnectionFactoryType.UNIFIED) {

                    return new ConnectionFactoryAttributes(
                        typeof(ConnectionFactory), jndiName, url, cid, sslMap);

                } else if ( type == (int) EMSConnectionFactoryType.TOPICS) {

                    return new ConnectionFactoryAttributes(
                        typeof(TopicConnectionFactory), jndiName, url, cid, sslMap);

                } else if ( type == (int) EMSConnectionFactoryType.QUEUES) {

                    return new ConnectionFactoryAttributes(
                        typeof(QueueConnectionFactory), jndiName, url, cid, sslMap);
                
                } else {
                    throw new CommunicationException( "Malformed server response");
                }
            }
            catch ( EMSException ) {
                // Field-reading errors, including those from the certificate store, are reported
                // as a malformed response.
                throw new CommunicationException( "Malformed server response");
            }
        }

        private string GetSuccessfulUrl()
        {
            string url = qFactory.CurrentUrl;
            int first = url.IndexOf(URL_SEPARATOR);
            if(first < 0) {
                // single
                return url;
            }
            return url.Substring( 0, first);
        }

        // Translate from NAMING_SSL_ prefix to ssl_
        private void _translateSSL( Hashtable inMap, Hashtable outMap) {
            // Copies every string key that starts with the naming SSL prefix into outMap under the
            // connection SSL prefix, keeping its value; a key equal to the bare prefix is skipped.
            IEnumerator e = inMap.Keys.GetEnumerator();
            // translate
            while (e.MoveNext()) {
                Object okey = e.Current;
                if (okey == null || !(okey is String)) {
                    continue; /// move on
                }

                String key = (String) okey;

                // Skip keys without the prefix
                if (key.Length <= _NAMING_SSL_PREFIX.Length ||
                    !key.StartsWith( _NAMING_SSL_PREFIX)) {
                    // The strict length check means at least one character must follow the prefix.
                    continue;
                }

                // Strip off prefix and put back ssl_ prefix
                int start = _NAMING_SSL_PREFIX.Length;
                // For example, "TIBCO.EMS.naming.ssl_auth_only" becomes "TIBCO.EMS.ssl.auth_only".
                string body = _TIBJMS_SSL_PREFIX + key.Substring( start);
                outMap.Add( body, inMap[key]);
            }
        }


        /// <summary>
        /// Returns "ssl" only when SECURITY_PROTOCOL is exactly "ssl" after trimming; the
        /// comparison is case-sensitive, so any other value gives "tcp". Only in the SSL case is
        /// map filled with the translated SSL settings.
        /// </summary>
        private string _GetProtocol( Hashtable map) {

            // The cast throws InvalidCastException if the property was stored as a non-string.
            string s = (string) settings[SECURITY_PROTOCOL];
            if ( s == null)
                return DEFAULT_SERVER_PROTOCOL;
            else if ( !s.Trim().Equals( SSL_SERVER_PROTOCOL))
                return DEFAULT_SERVER_PROTOCOL;
            else {
                // the protocol is 'ssl'
                // translate from _NAMING_SSL_PREFIX to _TIBJMS_SSL_PREFIX
                _translateSSL( settings, map);
                return SSL_SERVER_PROTOCOL;
            }
        }


        /// <summary>
        /// An empty principal is treated like a missing one, so the connection is created with a
        /// null user.
        /// </summary>
        private string _GetUserName() {
            string s = (string) settings[SECURITY_PRINCIPAL];
            if ( s != null && s.Length > 0) {
                return s;
            } else
                return null;
        }

        private string _GetPassword() {
            string s = (string) settings[SECURITY_CREDENTIALS];
            if ( s != null && s.Length > 0) {
                return s;
            } else
                return null;
        }


        /// <summary>
        /// Parses a provider URL into env and returns the part left after the server and port. If
        /// the URL holds commas, only the first entry is parsed into env, and every trimmed, munged
        /// entry is stored as an ArrayList under URL_LIST. Null or empty input returns null and
        /// leaves env untouched.
        /// </summary>
        private string ParseURL(string url, Hashtable env, bool allUrls ) {

            if(url == null || url.Length < 1) {
                return null;
            }

            // check for url list
            int first = url.IndexOf(URL_SEPARATOR);
            // A single URL leaves any URL_LIST that env already holds unchanged.
            if(first < 0) {
                return _ParseURL( url, env, allUrls);
            }

            // has at least one separator so we break it into several urls
            string strSingle = url.Substring( 0, first);
            // Server, port and credentials come from the first entry only; the other entries
            // affect only URL_LIST.
            string parsedUrl = _ParseURL( strSingle, env, allUrls);

            char[] sep = URL_SEPARATOR.ToCharArray(0, URL_SEPARATOR.Length);
            string[] urls = url.Split( sep);

            ArrayList strList = new ArrayList();

            foreach ( string nextUrl in urls ) {
                
                // Entries are trimmed before munging, so spaces after commas do no harm.
                string mungedURL = MungeURL( nextUrl.Trim());
                strList.Add( mungedURL);
            }

            // Add throws ArgumentException on a duplicate key, so an existing list is removed and
            // replaced.
            try {
                env.Add( URL_LIST, strList);
            } catch ( System.ArgumentException ) {
                env.Remove(URL_LIST);
                env.Add( URL_LIST, strList);
            }

            // return the first one.
            return parsedUrl;
        }

        private string _ParseURL(string url, Hashtable env, bool allUrls ) {
            if(url == null || url.Length < 1) {
                return null;
            }

            int state = STATE_SCHEME;
            bool complete = false;

            string cRef = allUrls ? MungeURL( url) : url;
            // PROVIDER_URL is rewritten only when munging changed the string.
            if ( allUrls && !cRef.Equals(url)) {
                if ( env.Contains( PROVIDER_URL))
                    env.Remove( PROVIDER_URL);
                env.Add( PROVIDER_URL, cRef);
            }
            int index = -1;
            // Every state either advances or sets complete, so the loop always ends.
            while(!complete) {
                switch (state) {
                  case STATE_SCHEME:
                      if ( cRef.StartsWith( URL_SCHEME_PREFIX)) {
                          cRef = cRef.Substring(URL_SCHEME_PREFIX.Length);
                          state = STATE_USER;
                      } else {
                          throw( new InvalidNameException( "Supplied URL (" + url + 
                                                      ") is not a valid tibjmsnaming URL"));
                      }
                      break;

                  case STATE_USER:

                      // Without "@" there are no credentials, and parsing goes straight to the
                      // server.
                      index = cRef.IndexOf("@");
                      if (index >= 0)
                      {
                          // user name may also be specified in name after slash. 
                          // e.g server:port/username@root
                          state = STATE_PASSWORD;
                          // A "/" before "@" separates user from password, as in "u/pw@h"; a "/"
                          // after "@" belongs to the context, so "u@h:7222/c" gives user "u" and
                          // moves to the server state.
                          int index2 = cRef.IndexOf("/");
                          // The user is everything before the "/", and the rest, starting with the
                          // password, is handled by the password state.
                          if (index2 >= 0 && index2 < index)
                          {
                              if (env.Contains(LookupContext.SECURITY_PRINCIPAL))
                                  env.Remove(LookupContext.SECURITY_PRINCIPAL);
                              env.Add(LookupContext.SECURITY_PRINCIPAL, cRef.Substring(0, index2));
                              cRef = cRef.Substring(index2 + 1);
                          }
                          else
                          {
                              if (env.Contains(LookupContext.SECURITY_PRINCIPAL))
                                  env.Remove(LookupContext.SECURITY_PRINCIPAL);
                              env.Add(LookupContext.SECURITY_PRINCIPAL, cRef.Substring(0, index));
                              cRef = cRef.Substring(index + 1);
                              state = STATE_SERVER;
                          }
                      }
                      else
                      {
                          state = STATE_SERVER;
                      }
                      break;

                  case STATE_PASSWORD:

                      // In "pw@h:7222" the password is "pw"; an empty password, as in "u/@h",
                      // leaves existing credentials in env unchanged.
                      index = cRef.IndexOf("@");
                      if (index < 0)
                      {
                          cRef = null;
                          complete = true;
                      }
                      else
                      {
                          // Only a non-empty password overwrites SECURITY_CREDENTIALS.
                          if (index > 0)
                          {
                              if (env.Contains(LookupContext.SECURITY_CREDENTIALS))
                                  env.Remove(LookupContext.SECURITY_CREDENTIALS);
                              env.Add(LookupContext.SECURITY_CREDENTIALS, cRef.Substring(0, index));
                          }
                          cRef = cRef.Substring(index + 1);
                          state = STATE_SERVER;
                      }

                      break;

                  case STATE_SERVER:

                      // The server ends at ":" when a port follows; for example, "h:7222/c" gives
                      // server "h" and leaves ":7222/c" for the port state.
                      index = cRef.IndexOf(":");
                      if (index >= 0)
                      {
                          if (index > 0)
                          {
                              if (env.Contains(LookupContext.SERVER_NAME))
                                  env.Remove(LookupContext.SERVER_NAME);
                              env.Add(LookupContext.SERVER_NAME, cRef.Substring(0, index));
                          }
                          cRef = cRef.Substring(index);
                      }
                      else
                      {
                          // Without a port, the server ends at "/"; for example, "h/c" gives
                          // server "h" and leaves "/c" for the context state.
                          index = cRef.IndexOf("/");
                          if (index >= 0)
                          {
                              if (index > 0)
                              {
                                  if (env.Contains(LookupContext.SERVER_NAME))
                                      env.Remove(LookupContext.SERVER_NAME);
                                  env.Add(LookupContext.SERVER_NAME, cRef.Substring(0, index));
                              }
                              cRef = cRef.Substring(index);
                          }
                          else
                          {
                              // Only a server name remains, so parsing stops and no context is
                              // returned.
                              if (cRef.Length > 0)
                              {
                                  if (env.Contains(LookupContext.SERVER_NAME))
                                      env.Remove(LookupContext.SERVER_NAME);
                                  env.Add(LookupContext.SERVER_NAME, cRef);
                              }
                              complete = true;
                              cRef = null;
                          }

                      }
                      state = STATE_PROTOCOL;
                      break;

                  case STATE_PROTOCOL:

                      state = STATE_PORT;
                      break;

                  case STATE_PORT:

                      if (cRef != null && cRef.Length > 0)
                      {
                          // Input that does not start with ":" skips the port state and goes on to
                          // the context state.
                          if (cRef.StartsWith(":"))
                          {
                              // For ":7222/c", portText is "7222"; an empty text after ":" leaves
                              // SERVER_PORT unchanged.
                              string portText = cRef.Substring(1);
                              if (portText.IndexOf("/") >= 0)
                              {
                                  portText = portText.Substring(0, portText.IndexOf("/"));
                              }
                              if (portText.Length > 0)
                              {
                                  try
                                  {
                                      int i = int.Parse(portText);
                                      // Non-numeric and out-of-range ports both become
                                      // InvalidNameException with the original URL in the message;
                                      // for example, ":70000" is refused.
                                      if (i < 0 || i > 65535)
                                      {
                                          throw (new System.FormatException("Invalid port number"));
                                      }
                                      if (env.Contains(SERVER_PORT))
                                          env.Remove(SERVER_PORT);
                                      env.Add(SERVER_PORT, "" + i);
                                  }
                                  catch (System.FormatException fe)
                                  {
                                      throw (new InvalidNameException(
                                          "Supplied URL (" + url +
                                          ") contains an invalid port number: " + fe.Message));
                                  }
                              }
                              // What follows the port is kept for the context state: ":7222/c"
                              // leaves "/c" and ":7222" leaves an empty string.
                              if (cRef.IndexOf("/") > 0)
                              {
                                  cRef = cRef.Substring(cRef.IndexOf("/"));
                              }
                              else
                              {
                                  // An empty remainder makes the context state finish with an
                                  // empty result.
                                  cRef = cRef.Substring(portText.Length + 1);
                              }
                          }
                      }
                      state = STATE_CONTEXT;
                      break;

                  case STATE_CONTEXT:

                      // The context is the remainder with one leading "/" removed; it is returned
                      // to the caller but not stored in env.
                      if ( cRef == null || cRef.Length < 1) {
                          complete = true;
                      } else {
                          if (cRef.StartsWith("/")) {
                              cRef = cRef.Substring(1);
                          }
                          complete = true;
                      }
                      break;

                  default:
                      complete = true;
                      break;
              }
          }
          return cRef;
        }

        private static string MungeURL(string initialURL)
        {
            string protocolHeader = LookupContext.URL_SCHEME_PREFIX;

            // make sure it's there!
            if (initialURL == null || initialURL.Length < 1) {
                return initialURL;
            }
            if (initialURL.StartsWith( protocolHeader)) {
                return initialURL;
            }

            int first = initialURL.IndexOf( "//");
            if (first < 0) { // no existing protocol marker, or port marker
                return protocolHeader + initialURL;
            }
            if ( initialURL.StartsWith( "tcp://")) {
                return protocolHeader + initialURL.Substring( "tcp://".Length);
            }
            if ( initialURL.StartsWith( "ssl://")) {
                return protocolHeader + initialURL.Substring( "ssl://".Length);
            }
            // Any other scheme is returned unchanged, so _ParseURL later rejects it.
            return initialURL;
        }

        /// <summary>
        /// Sets parsed before parsing, so it stays true even if the URL turns out to be invalid; a
        /// missing PROVIDER_URL just returns null.
        /// </summary>
        private string ParseEnvironment(Hashtable env)
        {
            parsed = true;
            return ParseURL((string)env[PROVIDER_URL], env, true);
        }
    }

    /// <summary>
    /// This class provides the mechanism that players can use to register additional information
    /// about a destination (topic or queue), such as its address in a configuration file.
    /// A destination object is put into a context using player-chosen names, which become associated
    /// with player properties of the destination object. Client code uses the names to look up a
    /// destination and retrieve information about the destination from a context. Objects of this type at runtime
    /// should always be cloneable.
    /// <br></br>
    /// This is a superclass of QueueName and TopicName.
    /// <br></br>
    /// Further details, see the class in the EMS JMS java API:<br></br>
    /// javax.jms.Destination
    /// </summary>
    [Serializable]
    public class Destination : ICloneable
    {
        /// <summary>
        /// Leaves both address and lookup name null; ToString then returns null.
        /// </summary>
        internal Destination()
        {
        }

        /// <summary>
        /// Construct a Destination with the given attributes describing the physical address of the destination
        /// and its Jndi name.
        /// </summary>
        /// <param name="address">address</param>
        internal Destination(string address)
        {
            _address = address;
        }

        internal Destination(string address, string jndiName)
        {
            _address = address;
            _jndiName = jndiName;
        }

        /// <summary>
        /// Make a copy of this destination.
        /// </summary>
        public virtual Object Clone()
        {
            // MemberwiseClone copies the two string fields, and because strings are immutable the
            // clone is fully independent.
            Destination Naming = (Destination)this.MemberwiseClone();
            return Naming;
        }

        internal string Address {
            get{
                return _address;
            }
        }

        internal string JndiName
        {
            get{
                return _jndiName;
            }
        }

        /// <summary>
        /// Returns the string representation of this destination which is equal to the address of this destination.
        /// </summary>
        public override string ToString()
        {
            // A destination built from a lookup prints its physical name, not its lookup name.
            return _address;
        }

        /// <summary>
        /// Internal rather than private, so code in the same assembly can set the address directly.
        /// </summary>
        internal string _address = null;
        private string _jndiName = null;
    }
}
