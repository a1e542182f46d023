/*
 * Wraps the TCP link's stream in an SslStream, so the send and receive paths of LinkTcp carry TLS
 * traffic. Connect first runs _initSSL, which picks per-connection properties or the default
 * parameters and then the system-store or file-store settings and the target host name. It then
 * creates the TCP socket, puts an SslStream in place of _netStream, authenticates as a client with
 * certificates from the chosen store, and completes the handshake. ValidateServerCertificate
 * judges the server certificate by the platform policy result, a trusted-certificate match and an
 * optional host name callback. Each read and send may start a background renegotiation, and a
 * server request to cancel SSL switches the link back to the saved plain TCP socket and stream.
 */
namespace TIBCO.EMS
{
    using System;
    using System.Net.Sockets;
    using System.Net.Security;
    using System.IO;
    using System.Security.Cryptography.X509Certificates;
    using System.Threading;

    /// <summary>
    /// A TCP link whose traffic runs through an SslStream layered over the socket stream that
    /// LinkTcp creates.
    /// </summary>
    internal class LinkSSL : LinkTcp
    {
        /// <summary>
        /// Adds and removes run under lock(this), so concurrent subscribers update the multicast
        /// _hostNameVerifier delegate one at a time.
        /// </summary>
        internal event EMSSSLHostNameVerifier _verifier
        {
            add
            {
                lock (this)
                {
                    _hostNameVerifier += value;
                }
            }
            remove
            {
                lock (this)
                {
                    _hostNameVerifier -= value;
                }
            }
        }

        internal string _targetHostName = null;

        /// <summary>
        /// Holds the plain TCP client from _CreateSocket, so cancelSSL can make it the active
        /// socket again.
        /// </summary>
        internal TcpClient _originalSocket = null;

        /// <summary>
        /// Receives whatever socket was active at the moment cancelSSL ran.
        /// </summary>
        internal TcpClient _sslSocket = null;

        internal SslStream _sslStream;

        /// <summary>
        /// Holds the raw TCP stream under the SslStream; cancelSSL makes it the active stream
        /// again.
        /// </summary>
        internal System.IO.Stream _tcpNetStream;

        /// <summary>
        /// Millisecond timestamp of the last renegotiation or counter reset, compared with
        /// _renegotiate_interval in _checkRenegotiate.
        /// </summary>
        internal long _last_renegotiate = 0L;

        /// <summary>
        /// A value of zero or less disables the byte threshold, because _checkRenegotiate requires
        /// it to be above zero.
        /// </summary>
        internal long _renegotiate_size = 0L; /* bytes */

        /// <summary>
        /// A value of zero or less disables the time threshold in the same way.
        /// </summary>
        internal long _renegotiate_interval = 0L; /* ms */

        /// <summary>
        /// Holds at most one background renegotiation thread; it is read and written only under
        /// _renegotiateLock, and Run sets it back to null when it finishes.
        /// </summary>
        internal Thread _renegotiator = null;

        internal Object _renegotiateLock = new Object();

        internal bool _auth_only = false;

        /// <summary>
        /// Set when the server asks to drop SSL; TraceAfterSent acts on it after the next send.
        /// </summary>
        internal bool _request_cancel_ssl = false;

        /// <summary>
        /// Once true, _checkRenegotiate and _doRenegotiate return at once, so the link never
        /// renegotiates again.
        /// </summary>
        internal bool _cancelled = false;

        /// <summary>
        /// Connect clears this at its start and sets it on every connection failure.
        /// </summary>
        internal bool _ssl_failed = false;

        internal EMSSSLStoreType _storeType = EMSSSLStoreType.EMSSSL_STORE_TYPE_SYSTEM;

        internal string _storeFile = null;

        /// <summary>
        /// Once set, this value is reused on later connections and takes precedence over the
        /// password in ssl_params.
        /// </summary>
        internal System.Security.SecureString _secureStringPassword = null;

        internal System.Security.Cryptography.X509Certificates.X509Certificate _clientIdentityCert = null;

        /// <summary>
        /// The system store opened is "MY" in CurrentUser unless EMSSSLSystemStoreInfo supplies
        /// another name and location.
        /// </summary>
        internal string _storeName = "MY";

        internal System.Security.Cryptography.X509Certificates.StoreLocation _storeLocation = System.Security.Cryptography.X509Certificates.StoreLocation.CurrentUser;

        internal System.Security.Cryptography.X509Certificates.X509Certificate2Collection _x509ClientCertsCollection = null;

        internal string _certificateName = null; /* this will actually be the distinguished name of the client cert */

        internal StreamWriter _ssl_tracer = null;

        /// <summary>
        /// Prefers the per-link tracer and falls back to the tracer in the default parameters; a
        /// null result means tracing is off.
        /// </summary>
        internal StreamWriter _getTracer()
        {
            StreamWriter tracer = _ssl_tracer;
            if (tracer == null)
                tracer = EMSSSL.getDefaultParameters().tracer;
            return tracer;
        }

        /// <summary>
        /// Built in _setUpGenericSSLParameters and passed to the SslStream constructor, so _initSSL
        /// must run before the stream is created.
        /// </summary>
        internal RemoteCertificateValidationCallback _remoteCertificateVerifier = null;

        private EMSSSLHostNameVerifier _hostNameVerifier = null;

        /// <summary>
        /// Holds either a fresh SSLParams filled from per-connection properties or the object
        /// returned by EMSSSL.getDefaultParameters.
        /// </summary>
        internal SSLParams ssl_params = null;

        internal LinkSSL(ILinkEventHandler linkHandler)
            : base(linkHandler)
        {
        }

        /// <summary>
        /// Runs the steps in a fixed order: SSL settings, TCP socket, SslStream, client
        /// authentication, handshake. Any failure after the settings step disconnects the link and
        /// throws an EMSException that names the URL.
        /// </summary>
        internal override void Connect(URL url)
        {
            _linkURL = url;
            // Both flags are cleared so that a retried Connect does not keep state from a previous
            // attempt.
            _ssl_failed = false;
            _request_cancel_ssl = false;

            try
            {
                // This runs before any socket exists, so a failure here only needs to be wrapped
                // and rethrown, with no Disconnect.
                _initSSL();
            }
            catch (Exception ssle)
            {
                EMSException ese = new EMSException("SSL Initialization Failed: " + ssle.Message);
                ese.LinkedException = ssle;
                throw ese;
            }

            try
            {
                _CreateSocket();
                // The plain socket and stream are saved before _netStream is replaced, because
                // cancelSSL needs them later.
                _originalSocket = _socket;
                _tcpNetStream = _netStream;
                StreamWriter tracer = _getTracer();
                if (tracer != null)  EMSSSL._sslTrace(tracer, "Creating the SSLStream ..");
                // The leaveInnerStreamOpen argument is true, so closing or dropping the SslStream
                // does not close _tcpNetStream, and cancelSSL can keep using it.
                _sslStream = new SslStream(_tcpNetStream, true /* Leave TCP stream open */, _remoteCertificateVerifier);
                // The base class reads and writes through _netStream, so from this point all link
                // traffic passes through the SslStream.
                _netStream = _sslStream;
                try
                {
                    // _initSSL has already thrown for any other store type, so one of these two
                    // branches always runs.
                    if (_storeType == EMSSSLStoreType.EMSSSL_STORE_TYPE_SYSTEM)
                        _sslConnectionAuthenticateViaSystemStore();
                    else if (_storeType == EMSSSLStoreType.EMSSSL_STORE_TYPE_FILE)
                        _sslConnectionAuthenticateViaFileStore();
                }
                catch (Exception sae)
                {
                    // The EMSException thrown here is caught again by the outer catch, which
                    // disconnects a second time and wraps it once more; the caller receives an
                    // EMSException whose LinkedException is this inner one.
                    Disconnect();
                    _ssl_failed = true;
                    EMSException ese = new EMSException("Failed to connect via SSL to [" + _linkURL.Url + "]" + (sae.Message != null ? ": " + sae.Message : ""));
                    ese.LinkedException = sae;
                    throw ese;
                }
                if (tracer != null) EMSSSL._sslTrace(tracer, "Performing Handshake");
                _DoHandshake(true);
                // The state becomes Connected only after the handshake, and renegotiation checks
                // run only in the Connected state.
                _state = Link.LinkState.Connected;
            }
            catch (Exception e)
            {
                Disconnect();
                _ssl_failed = true;
                EMSException ex = new EMSException("Failed to connect via SSL to [" + _linkURL.Url + "]" + (e.Message != null ? ": " + e.Message : ""));
                ex.LinkedException = e;
                throw ex;
            }
        }

        /// <summary>
        /// Only delegates to the TCP link; the SslStream itself is closed in closeSocket.
        /// </summary>
        internal override void Disconnect()
        {
            base.Disconnect();
        }

        /// <summary>
        /// Accepts the server certificate when its issuer equals a trusted certificate's subject or
        /// issuer, or its subject equals a trusted certificate's subject; the first match ends the
        /// search. For example, a server certificate with Issuer "CN=CA" passes against a trusted
        /// certificate with Subject "CN=CA". A null list accepts every certificate, while an empty
        /// list rejects every certificate.
        /// </summary>
        internal bool _verifyServerCertWithClientTrusted(X509Certificate certificate, X509Chain chain)
        {
            System.Collections.ArrayList trusted = ssl_params.trusted;
            bool ret = false;
            StreamWriter tracer = null;

            /* verify the server certificate against the (client) trusted cert in the ssl_params */
            if (null != trusted)
            {
                for (int i = 0; i < trusted.Count; i++)
                {
                    X509Certificate trusted_cert = (X509Certificate)trusted[i];
                    /* Check trusted certificate based on the issuer name and subject */
                    if ((certificate.Issuer.Equals(trusted_cert.Subject)) ||
                        (certificate.Issuer.Equals(trusted_cert.Issuer)) ||
                        (certificate.Subject.Equals(trusted_cert.Subject)))
                    {
                        ret = true;
                        break;
                    }
                }
            }
            else /* trusted not passed, this means cert verification is turned off */
            {
                ret = true;
            }

            if ((tracer = _getTracer()) != null)
                EMSSSL._sslTrace(tracer, "_verifyServerCertWithClientTrusted: returned "+ret);
            return ret;
        }

        /// <summary>
        /// The order of these steps matters: the SSL socket is saved first, then the raw TCP stream
        /// and socket become active again. _cancelled stops all later renegotiation, and clearing
        /// the request makes the switch happen only once.
        /// </summary>
        internal virtual void cancelSSL()
        {
            _sslSocket = _socket;
            _netStream = _tcpNetStream;
            _socket = _originalSocket;
            _cancelled = true;
            _request_cancel_ssl = false;
        }
        /// <summary>
        /// Runs after a send; when the server has asked to cancel SSL, the switch to plain TCP
        /// happens here, so every later read and write uses _tcpNetStream.
        /// </summary>
        protected override void TraceAfterSent()
        {
            if (_request_cancel_ssl)
            { /* the server requested that we cancel SSL */
                cancelSSL(); /* The Link will now revert back to TCP */
                StreamWriter tracer;
                if ((tracer = _getTracer()) != null)
                    EMSSSL._sslTrace(tracer, "SSL reset to TCP for Link=" + _linkId + ", user='"
                                     + (null != _userName ? _userName : "???") + "'");
            }
        }
        
        /// <summary>
        /// Any SslPolicyErrors flag rejects the certificate at once. Otherwise the file store adds
        /// the trusted-certificate check, and a registered host name callback may then reject the
        /// certificate as well. Certificate details are traced before any decision, using a cast to
        /// X509Certificate2 for the validity dates.
        /// </summary>
        internal bool ValidateServerCertificate(
             object sender,
              X509Certificate certificate,
              X509Chain chain,
              SslPolicyErrors sslPolicyErrors)
        {
            bool ret = false;
            StreamWriter tracer = _getTracer();

            if (sslPolicyErrors == SslPolicyErrors.None) 
                ret = true;
              

            /* Do our old-fashioned certificate verification as implemented by EMS-C+SSL, 
               Only trying to verify if we are reading the Server cert from a file. 
               If reading server certificate from certificate store, does not 
               do any type of verification except the name matching below 
            */
            if (tracer != null)
            {
                EMSSSL._sslTrace(tracer, "###########################");
                EMSSSL._sslTrace(tracer, "Server Certificate: " );
                EMSSSL._sslTrace(tracer, "           Subject: " + certificate.Subject );
                EMSSSL._sslTrace(tracer, "            Issuer: " + certificate.Issuer );
                EMSSSL._sslTrace(tracer, "        Not Before: " + ((X509Certificate2)certificate).NotBefore );
                EMSSSL._sslTrace(tracer, "         Not After: " + ((X509Certificate2)certificate).NotAfter );   
                EMSSSL._sslTrace(tracer, "###########################");
            }
            if (ret == true)
            {
                if (_storeType == EMSSSLStoreType.EMSSSL_STORE_TYPE_FILE)
                    ret = _verifyServerCertWithClientTrusted(certificate, chain);
                
                /* If the client did registered a callback for this specific verification, we will invoke it: */
                if (_hostNameVerifier != null)
                {
                    EMSSSLHostNameVerifierArgs args = null;

                    /* create hostname validator arguments according to the specs from the API */
                    args = new EMSSSLHostNameVerifierArgs(_linkURL.Host,
                         _targetHostName,
                         EMSSSL.getCertCN(certificate),   /* EMS - C API mandates that we attempt to extract the common name from the cert here */
                         certificate,
                         chain);

                    if (tracer != null)
                        EMSSSL._sslTrace(tracer, "Invoking client's host name verification callback: ");

                    // The callback can only turn an accepted certificate into a rejection: a true
                    // result returns ret unchanged, so a failed trusted-certificate match still
                    // rejects.
                    bool verified = _hostNameVerifier(sender, args);

                    if (!verified)
                    {
                        if (tracer != null) 
                            EMSSSL._sslTrace(tracer, "client's Host name verifier returned false");
                        return verified;
                    }
                }
            }
            return ret;
        }

        internal virtual void _initSSL()
        {
            // Per-connection properties are used only when EMSSSL._hasSSLParams finds SSL settings
            // in them; otherwise the default parameters apply.
            System.Collections.Hashtable properties = _properties;

            /* case 1 :  We ignore properties dictionay if set but it has no EMS SSL parameters specified */
            if (properties != null)
            {
                if (!EMSSSL._hasSSLParams(properties))
                    properties = null;
            }

            if (null != properties)
            {
                ssl_params = new SSLParams();
                // Sets up the store password in the properties before initFromEnvironment reads
                // them into ssl_params.
                _checkAndSetSecurePassword(properties);
                /* case 2: User provided a separate parameters for this connection attempt*/
                EMSSSL.initFromEnvironment(properties, ssl_params);
            }
            else
            {
                ssl_params = EMSSSL.getDefaultParameters();
                EMSSSL.initFromEnvironment(ssl_params);
            }


            // an already set _secureStringPassword overrides the password in ssl_params
            if (_secureStringPassword == null)
                _secureStringPassword = ssl_params._securePassword;

            // Copies the chosen settings onto the link, because later steps read these fields
            // rather than ssl_params.
            _ssl_tracer = ssl_params.tracer;
            _auth_only = ssl_params.auth_only;
            _storeType = ssl_params.storeType;

            // An unknown store type throws here, and Connect wraps it as "SSL Initialization
            // Failed".
            if (_storeType == EMSSSLStoreType.EMSSSL_STORE_TYPE_SYSTEM)
                _setSystemStoreParams();
            else if (_storeType == EMSSSLStoreType.EMSSSL_STORE_TYPE_FILE)
                _setFileStoreParams();
            else
                throw new EMSException("Unknown store type: " + _storeType);

            _setUpGenericSSLParameters();
        }

        internal void _setSystemStoreParams()
        {
            if (null != ssl_params)
            {
                if (ssl_params.storeInfo != null)
                {
                    // The store info is cast to EMSSSLSystemStoreInfo; any other type throws
                    // InvalidCastException, which Connect wraps.
                    EMSSSLSystemStoreInfo storeInfo = (EMSSSLSystemStoreInfo)ssl_params.storeInfo;
                    _storeLocation = storeInfo._storeLocation;
                    _storeName = storeInfo._storeName;
                    // Without store info, _certificateName keeps its current value, which starts
                    // as null.
                    _certificateName = storeInfo._certificateName;
                }

                StreamWriter tracer;
                if ((tracer = _getTracer()) != null)
                    EMSSSL._sslTrace(tracer, "Certificate name = " + _certificateName);
            }
        }

        /// <summary>
        /// The file-store identity is either a path string, which is loaded later with the
        /// password, or a certificate object used as it is. Any other type leaves both fields
        /// unset, so authentication goes ahead with an empty certificate collection.
        /// </summary>
        internal void _setFileStoreParams()
        {
            if (null != ssl_params)
            {
                if (null != ssl_params.identity_data)
                {
                    Object data = ssl_params.identity_data.data;
                    if (null != data)
                    {
                        if (data is System.String)
                        {
                            _storeFile = (string)data;
                        }
                        else if (data is System.Security.Cryptography.X509Certificates.X509Certificate)
                        {
                            _clientIdentityCert = (X509Certificate)data;
                        }
                    }
                }
            }

        }
        internal void _setUpGenericSSLParameters()
        {
            // A target host is required, because AuthenticateAsClient takes it as the name to
            // check against the server certificate.
            string verify_host = ssl_params.target_hostname;
            if (null == verify_host)
                throw new EMSException("The targetHostName cannot be null, .NET SSLStream requires a targetHost to be specified");
            _targetHostName = verify_host;

            if (null != ssl_params.verifier)
            {
                // Removing the verifier before adding it keeps one copy in the delegate when
                // _initSSL runs on every Connect.
                _hostNameVerifier -= ssl_params.verifier;
                _hostNameVerifier += ssl_params.verifier;
            }
            _remoteCertificateVerifier = new RemoteCertificateValidationCallback(ValidateServerCertificate);
        }

        /// <summary>
        /// Builds the SecureString from _password one character at a time, and only the first time.
        /// The store info receives a Copy, so it owns its own instance while the cached one stays
        /// with the link. Callers reach this only when _password is non-empty.
        /// </summary>
        private void _setSecureStringPassword(EMSSSLFileStoreInfo fileStoreInfo)
        {
            // Convert the password to a SecureString, only if _secureStringPassword is null.
            // It is so small a portion of the whole that we may as well keep it for future
            // connections rather than recreating it for each connection.

            if (_secureStringPassword == null)
            {
                _secureStringPassword = new System.Security.SecureString();

                for (int i = 0; i < _password.Length; i++)
                    _secureStringPassword.AppendChar(_password[i]);
            }

            fileStoreInfo.setSecureStringPassword(_secureStringPassword.Copy());
        }

        /// <summary>
        /// Password precedence for a file store in the connection properties: the store info's own
        /// password, then the password of the default store from EMSSSL.GetCertificateStore, then
        /// the connection password. For example, an empty store-info password and a default-store
        /// password of length 8 copies the default password. The EMSSSLFileStoreInfo object in the
        /// caller's map is changed in place.
        /// </summary>
        private void _checkAndSetSecurePassword(System.Collections.Hashtable map)
        {
            EMSSSLFileStoreInfo fileStoreInfo = null;
            EMSSSLFileStoreInfo storeInfo = null;
            bool passwordSet = false;
            System.Security.SecureString actualPassword = null;
            System.Security.SecureString defaultStorePassword = null;

            Object storeValue = map["TIBCO.EMS.ssl.store_info"];
            if (storeValue != null && storeValue is EMSSSLFileStoreInfo)
            {
                fileStoreInfo = (EMSSSLFileStoreInfo)storeValue;

                // The default store counts only when it is also an EMSSSLFileStoreInfo; a system
                // store there gives no fallback password.
                storeValue = EMSSSL.GetCertificateStore();
                if (storeValue != null)
                    if (storeValue is EMSSSLFileStoreInfo)
                        storeInfo = (EMSSSLFileStoreInfo)storeValue;


                actualPassword = fileStoreInfo.getSecureStringPassword();

                // fileStoreInfo does not have a password; use the one from defaultStoreInfo or the password string passed to connectionFactory
                if (actualPassword == null || actualPassword.Length <= 0)
                {
                    // use parameter from defaultStorInfo that was passed to the EMSSSL class via setCertificateStore.
                    if (storeInfo != null)
                    {
                        defaultStorePassword = storeInfo.getSecureStringPassword();

                        if (defaultStorePassword != null && defaultStorePassword.Length > 0)
                        {
                            fileStoreInfo.setSecureStringPassword(defaultStorePassword.Copy());
                            passwordSet = true;
                        }
                    }

                    // use password string passed to the connectionFactory.
                    if (!passwordSet)
                    {
                        if (_password != null && _password.Length > 0)
                            _setSecureStringPassword(fileStoreInfo);
                    }
                }
            }
        }

        internal void _sslConnectionAuthenticateViaSystemStore()
        {
            System.Security.Cryptography.X509Certificates.X509Certificate2Collection clientCertsCollection = null;
            System.Security.Cryptography.X509Certificates.X509Certificate2Collection certCollection = null;          
            StreamWriter tracer = null;


            if ((tracer = _getTracer()) != null)
                EMSSSL._sslTrace(tracer, "Using Default (Microsoft) Store");

            // open the store
            X509Store store = new X509Store(_storeName, _storeLocation);
            // The store is opened read-only and closed right after the search; the certificates
            // already found stay usable for authentication.
            store.Open(OpenFlags.ReadOnly);

            // now get the certificate collection
            certCollection = store.Certificates;

            // Now we are searching for the client cert by its distinguished name
            clientCertsCollection = certCollection.Find(X509FindType.FindBySubjectDistinguishedName,
                                                                  this._certificateName,
                                                                  true);
            store.Close();

            if (null == clientCertsCollection || (null != clientCertsCollection && 0 == clientCertsCollection.Count))
            {
                if (tracer != null) {
                    EMSSSL._sslTrace(tracer, "WARNING: Unable to find the client cert, " +
                                                    "proceeding with a empty certificate collection");
                }
                // An empty collection lets the handshake go ahead without a client certificate,
                // and the server decides whether to accept that.
                clientCertsCollection = new X509Certificate2Collection();
            }

            if (tracer != null) 
                EMSSSL._sslTrace(tracer, "Authenticating the client");
            
            // now finally authenticate the underlying ssl stream to the server
            _sslStream.AuthenticateAsClient(_targetHostName, clientCertsCollection, _clientSslProtocols, false /* no revocation check */);
        }

        /// <summary>
        /// Client authentication offers TLS 1.0, 1.1 and 1.2.
        /// </summary>
        private const System.Security.Authentication.SslProtocols _clientSslProtocols =
            System.Security.Authentication.SslProtocols.Tls12 |
            System.Security.Authentication.SslProtocols.Tls11 |
            System.Security.Authentication.SslProtocols.Tls;

        /// <summary>
        /// A store file takes priority over an identity certificate object; with neither, the
        /// client authenticates with an empty collection.
        /// </summary>
        internal void _sslConnectionAuthenticateViaFileStore()
        {
            X509Certificate2 clientCert = null;
            StreamWriter tracer = null;
            X509Certificate2Collection clientCertsCollection = null;

            tracer = _getTracer();
            if ((_storeFile != null) && (tracer != null))
                EMSSSL._sslTrace(tracer, "Using store file = " + _storeFile);

            clientCertsCollection = new X509Certificate2Collection();

            if (_storeFile != null)
            {
                // Loads the certificate from the file, using the link's SecureString password to
                // open it; a wrong password or a bad file throws, and Connect wraps the error.
                clientCert = new X509Certificate2(_storeFile, _secureStringPassword);
                if (tracer != null)
                {
                    EMSSSL._sslTrace(tracer, "-------------------------");
                    EMSSSL._sslTrace(tracer, "Client Certificate: ");
                    EMSSSL._sslTrace(tracer, "           Subject: " + clientCert.Subject);
                    EMSSSL._sslTrace(tracer, "            Issuer: " + clientCert.Issuer);
                    EMSSSL._sslTrace(tracer, "        Not Before: " + clientCert.NotBefore);
                    EMSSSL._sslTrace(tracer, "         Not After: " + clientCert.NotAfter);
                    EMSSSL._sslTrace(tracer, "-------------------------");
                }
                clientCertsCollection.Add(clientCert);
            }
            else if (_clientIdentityCert != null)
            {
                clientCertsCollection.Add(_clientIdentityCert);
                if (tracer != null)
                {
                    // A plain X509Certificate has no validity dates, so it is wrapped in an
                    // X509Certificate2 for tracing only.
                    X509Certificate2 identityCert = _clientIdentityCert as X509Certificate2 ?? new X509Certificate2(_clientIdentityCert);
                    EMSSSL._sslTrace(tracer, "------------------------");
                    EMSSSL._sslTrace(tracer, " Client Certificate: ");
                    EMSSSL._sslTrace(tracer, "            Subject: " + _clientIdentityCert.Subject);
                    EMSSSL._sslTrace(tracer, "             Issuer: " + _clientIdentityCert.Issuer);
                    EMSSSL._sslTrace(tracer, "         Not Before: " + identityCert.NotBefore);
                    EMSSSL._sslTrace(tracer, "          Not After: " + identityCert.NotAfter);
                    EMSSSL._sslTrace(tracer, "------------------------");
                }
            }

            if (tracer != null)
                EMSSSL._sslTrace(tracer, "Authenticating the client");
            // now finally authenticate the underlying ssl stream to the server
            _sslStream.AuthenticateAsClient(_targetHostName, clientCertsCollection, _clientSslProtocols, false /* no revocation check */);
        }


        internal override byte[] _ReadWireMsg()
        {

            // Before each read on a connected link, the byte and time thresholds are checked,
            // which may start a renegotiation.
            if (_state == Link.LinkState.Connected) 
                _checkRenegotiate();
            StreamWriter tracer;

            if ((tracer = _getTracer()) != null)
                EMSSSL._sslTrace(tracer, "Reading Msg <=");
            return base._ReadWireMsg();
        }

        internal override void closeSocket()
        {
            // Errors from closing the SslStream are ignored so that the base close still runs.
            if (null != _sslStream)
            {
                try
                {
                    _sslStream.Close();
                }
                catch (Exception)
                {
                    /* ignore */
                }
            }
            base.closeSocket();
        }
        protected override void  _SendData(Object data, Stream msgstream, ResendMode resend)
        {
            // Holding _sendLock puts sends and background renegotiation in a single order, because
            // Run and _doRenegotiate take the same lock.
            lock (_sendLock)
            {
                if (_state == LinkState.Connected) 
                    _checkRenegotiate();
                StreamWriter tracer;
                if ((tracer = _getTracer()) != null) 
                    EMSSSL._sslTrace(tracer, "Sending Msg =>");
                base._SendData(data, msgstream, resend);
            }
        }

        /// <summary>
        /// Body of the renegotiation thread. It holds _sendLock for the whole exchange, so no
        /// message is sent in between. Errors are traced but never rethrown, and clearing
        /// _renegotiator afterwards lets a later threshold start a new thread.
        /// </summary>
        internal virtual void Run()
        {
            lock (_sendLock)
            {
                try
                {   
                    _doRenegotiate();
                }
                catch (Exception e)
                {
                    EMSException emsex = new EMSException("Error during SSL renegotiation");
                    emsex.LinkedException = e;
                    StreamWriter tracer;
                    if ((tracer = _getTracer()) != null)
                        EMSSSL._sslTrace(tracer, emsex.Message + ": " + e.Message);
                }
            }
            lock (_renegotiateLock) 
            { 
                _renegotiator = null; 
            }

        }

        /// <summary>
        /// Starts a thread only when none is running; if one is already running, this request is
        /// dropped, even though _checkRenegotiate has already reset the counters.
        /// </summary>
        internal virtual void _renegotiate()
        {
            lock (_renegotiateLock)
            {
                if (null == _renegotiator)
                {
                    _renegotiator = new Thread(new ThreadStart(this.Run));
                    _renegotiator.Start();
                }

                /* Give the renegotiator a moment to get started: */
                Thread.Sleep(0);
            }
        }


        internal virtual void _doRenegotiate()
        {
            // A cancelled link is plain TCP, so there is nothing to renegotiate.
            if (_cancelled) return;
            // Monitor locks are reentrant, so taking _sendLock again inside Run does not block.
            lock (_sendLock)
            {
                // If the link is no longer connected, only the timestamp and counters are reset,
                // so the thresholds start again from zero.
                if (_state != LinkState.Connected)
                {
                    _last_renegotiate = Utilities.GetCurrentTimeInMillis();
                    _in_bytes = 0;
                    _out_bytes = 0;
                    return;
                }
                StreamWriter tracer;
                if ((tracer = _getTracer()) != null)
                    EMSSSL._sslTrace(tracer, "renegotiating...");

                Message message = null;
                Message response = null;
                message = new Message(56, Tibemsx.ResponseID, 9);
                // Each of the two requests must get a response of Type 10; a null response or any
                // other type is turned into an exception and thrown to Run.
                response = SendRequestMsg(message, -60000L, null);
                if ((null == response) || ((response.Type != 10)))
                {
                    System.Exception ex = Tibemsx.BuildException(response);
                    throw ex;
                }
                // Counters are reset between the two requests, so bytes from the second exchange
                // count toward the next threshold.
                _last_renegotiate = Utilities.GetCurrentTimeInMillis(); /* assume the renegotiate used the cpu */
                _in_bytes = 0;
                _out_bytes = 0;

                message = new Message(57, Tibemsx.ResponseID, 9);
                response = SendRequestMsg(message, -60000L, null);
                if ((null == response) || ((response.Type != 10)))
                {
                    System.Exception ex = Tibemsx.BuildException(response);
                    throw ex;
                }
                if (tracer != null) 
                    EMSSSL._sslTrace(tracer, "renegotiation complete...");
            }
        }

        internal virtual void _checkRenegotiate()
        {
            if (_state != LinkState.Connected)
                return;

            if (_cancelled)
                return;

            bool need_renegotiate = false;

            // The byte threshold counts traffic in both directions; for example, a size of 1000000
            // with 600000 bytes out and 400000 bytes in triggers renegotiation.
            if ((_renegotiate_size > 0) &&
              ((_out_bytes + _in_bytes) >= _renegotiate_size))
            {
                need_renegotiate = true;
            }

            long currentTimeInMillis = 0;

            // The time check runs only when the byte threshold was not reached and some traffic
            // has passed since the last reset, so an idle link never renegotiates by time.
            if ((!need_renegotiate) &&
                (_renegotiate_interval > 0) &&
                ((_out_bytes + _in_bytes) > 0))
            {
                currentTimeInMillis = Utilities.GetCurrentTimeInMillis();
                if( ((currentTimeInMillis - _last_renegotiate) >= _renegotiate_interval))
                    need_renegotiate = true;
            }

            /* NOT Using the lock performance reason - we don't care if we fail
               at renegotiate because we were locked out by someone else and hence we
               decided to skip renegotiation at some other time.
            */
            if (need_renegotiate)
            {
                // When the byte threshold alone triggered, the time has not been read yet, so it
                // is read here. With the interval at zero, _last_renegotiate becomes 0, which has
                // no effect because the time check is disabled.
                if ((_renegotiate_interval > 0) && (currentTimeInMillis == 0))
                    currentTimeInMillis = Utilities.GetCurrentTimeInMillis();
                // The timestamp and counters are reset before the thread starts, so the reads and
                // sends that follow do not trigger the same renegotiation again.
                _last_renegotiate = currentTimeInMillis;
                _in_bytes = 0;
                _out_bytes = 0;

                _renegotiate();
            }
        }
    }
}
