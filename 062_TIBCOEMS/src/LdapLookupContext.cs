/*
 * Looks up administered objects (connection factories, topics and queues) stored as XML in an LDAP
 * directory, and rebuilds them as client objects. Settings collected through the constructors and
 * AddSettings are read and checked by _initialize at the start of every Lookup. Lookup then binds
 * an LdapConnection, plain or SSL with client and server certificate callbacks, and searches under
 * the base DN with an escaped filter. Each talmeroXMLData value it finds is validated against a
 * DTD that a nested resolver supplies from a local file or an in-memory copy. The value is then
 * parsed into a Topic, Queue or connection factory, with SSL details gathered into an
 * InternalSSLParms by the _set* helpers. The bound connection, the certificate store settings and
 * the last server certificate live in instance fields shared between calls.
 */
using System;
using System.Collections;
using System.IO;
using System.Net;
using System.Xml;
using System.DirectoryServices;
using System.DirectoryServices.Protocols;
using System.Net.Sockets;
using System.Security;
using System.Security.Cryptography.X509Certificates;
using TIBCO.EMS;

namespace TIBCO.EMS
{
    /// <summary>
    /// This class provides a way to create a connection to a LDAP repository to lookup Administered objects
    /// </summary>
    public class LdapLookupContext : ILookupContext
    {
        /// <summary>
        /// Private Members of LDAPLookupContext
        /// </summary>

        private const int TIBEMS_SSL_ENCODING_AUTO = 0x00;
        /// <summary>
        /// Codes compared with the integer parsed from a certificate's encoding attribute. The
        /// decoding switches accept only PEM (1), and for a client identity also PKCS12 (64,
        /// written in decimal in the XML).
        /// </summary>
        private const int TIBEMS_SSL_ENCODING_PEM = 0x01;
        private const int TIBEMS_SSL_ENCODING_DER = 0x02;
        private const int TIBEMS_SSL_ENCODING_BER = 0x04;
        private const int TIBEMS_SSL_ENCODING_PKCS7 = 0x10;
        private const int TIBEMS_SSL_ENCODING_PKCS8 = 0x20;
        private const int TIBEMS_SSL_ENCODING_PKCS12 = 0x40;
        private const int TIBEMS_SSL_ENCODING_ENTRUST = 0x100;
        private const int TIBEMS_SSL_ENCODING_KEYSTORE = 0x200;

        /// <summary>
        /// Property table keyed by setting name. _initializeDefaults fills it, AddSettings and
        /// RemoveSettings edit it, and _initialize reads it on every Lookup.
        /// </summary>
        private Hashtable _settings = null;
        /// <summary>
        /// Copies of the string settings, refreshed by _initialize on each Lookup. A value that is
        /// not a string fails its cast and surfaces as a ConfigurationException.
        /// </summary>
        private string	_url		= null;
        private string	_basedn		= null;
        private string	_principal	= null;
        private string	_credential	= null;
        private string	_searchScope= null;
        private string	_connType	= null;
        /// <summary>
        /// Built from the principal and credential. It is used for Basic binds on plain connections
        /// and for every SSL bind.
        /// </summary>
        private NetworkCredential 
            _networkCredential		= null;
        /// <summary>
        /// Store name and location text used by the built-in client-certificate callback. _loc
        /// holds the parsed location and is assigned only when the text is "currentuser" or
        /// "localmachine".
        /// </summary>
        private string		_storeName		= null;
        private string		_storeLocation  = null;
        private StoreLocation _loc;
        /// <summary>
        /// Last certificate the server presented, saved by _verifyServerCertificateCB so its
        /// subject can be printed after an SSL bind.
        /// </summary>
        private X509Certificate	_serverCert = null;
        private bool	_sslConnection				= false;
        /// <summary>
        /// Currently bound connection. Each new bind replaces it, and Lookup sends its search
        /// through it.
        /// </summary>
        private LdapConnection _ldapConnection		= null;
        /// <summary>
        /// Holds the reuse_ldap_conn application setting read by Lookup. Any value other than null
        /// or exactly "false" keeps the existing connection.
        /// </summary>
        private string	_reuseLdapConn				= "false";
        /// <summary>
        /// Set after the first Lookup creates a connection, so with reuse on the connection is
        /// created only once.
        /// </summary>
        private bool	_createdLdapConn			= false;
        /// <summary>
        /// Default is 2. It is applied only to plain connections, because SSL connections are
        /// forced to version 3.
        /// </summary>
        private int		_protocolVersion			= 2;
        /// <summary>
        /// Bind type for plain connections only. SSL connections always bind with Basic.
        /// </summary>
        private AuthType _authType = AuthType.Basic;
        /// <summary>
        /// Copied from the LdapLookupSSLParams setting. When a callback is null, the class's own
        /// callback is installed in its place.
        /// </summary>
        private QueryClientCertificateCallback	
            _queryClientCertificateCallback			= null;
        private VerifyServerCertificateCallback	
            _verifyServerCertificateCallback		= null;
        /// <summary>
        /// Subject text the client certificate must equal exactly in _queryClientCertificateCB.
        /// </summary>
        private string		_certName				= null;


        /// <summary>
        /// Reads the settings into fields and throws ConfigurationException on the first one that
        /// is missing or invalid. Lookup calls it every time, so edits made between lookups are
        /// picked up. A connection kept for reuse, however, stays bound with the url and
        /// credentials it was created with.
        /// </summary>
        void _initialize()
        {
            try
            {
                _url = (string)_settings["TIBCO.EMS.ldap_server_url"];
                if (null == _url)
                {
                    throw new ConfigurationException("LDAP url property is not set");
                }
                _basedn = (string)_settings["TIBCO.EMS.ldap_base_dn"];
                if (null == _basedn)
                {
                    throw new ConfigurationException("LDAP base dn property is not set");
                }

                // Principal and credential are required even when the auth type is Anonymous.
                _principal = (string)_settings["TIBCO.EMS.ldap_principal"];
                if (null == _principal)
                {
                    throw new ConfigurationException("LDAP principal property is not set");
                }

                _credential = (string)_settings["TIBCO.EMS.ldap_credential"];
                if (null == _credential)
                {
                    throw new ConfigurationException("LDAP credential property is not set");
                }

                _searchScope = (string)_settings["TIBCO.EMS.ldap_search_scope"];
                if (null == _searchScope)
                {
                    throw new ConfigurationException("LDAP search scope property is not set");
                }
                // The comparison is case-sensitive, so "Subtree" is rejected.
                if (!_searchScope.Equals("subtree") && ! _searchScope.Equals("onelevel"))
                {
                    throw new ConfigurationException("Invalid search scope property " + _searchScope);
                }
                
                _networkCredential = new NetworkCredential(_principal, _credential); 

                // The defaults supply "ldap" here, so this check only fails after the setting was
                // removed.
                _connType = (string)_settings["TIBCO.EMS.ldap_conn_type"];
                if (null == _connType)
                {
                    throw new ConfigurationException("LDAP conn type is not set");
                }

                // Only the exact strings "ldaps" and "ldap" are accepted. "ldaps" turns on every
                // SSL-specific check below.
                if (_connType.Equals("ldaps"))
                    _sslConnection = true;
                else if (!_connType.Equals("ldap"))
                    throw new ConfigurationException("conn type can be either 'ldaps' or 'ldap'");

                if (_sslConnection)
                {
                    _storeName = (string)_settings["TIBCO.EMS.ldap_cert_store_name"];
                    _storeLocation = (string)_settings["TIBCO.EMS.ldap_cert_store_location"];
                    // A missing location leaves _loc unchanged. Any value other than the two known
                    // ones is rejected.
                    if (_storeLocation != null)
                    {
                        if (_storeLocation.Equals("currentuser"))
                        {
                            _loc = StoreLocation.CurrentUser;
                        }
                        else if (_storeLocation.Equals("localmachine"))
                        {
                            _loc = StoreLocation.LocalMachine;
                        }
                        else if (!_storeLocation.Equals("currentuser") && !_storeLocation.Equals("localmachine")) {
                            throw new ConfigurationException("Invalid storelocation parameter: " + _storeLocation);
                        }
                    }
                    
                    // set the ldap ssl params from settings
                    LdapLookupSSLParams sslparams = null;
                    // The value must be an LdapLookupSSLParams. Both of its callbacks are copied,
                    // and a null one means the built-in callback is used.
                    object sslobj = _settings["TIBCO.EMS.ldap_ssl_params"];
                    if (null != sslobj)
                    {
                        if (!(sslobj is LdapLookupSSLParams))
                        {
                            throw new ConfigurationException("ldap ssl params is not of type LdapLookupSSLParams");
                        }
                        sslparams = (LdapLookupSSLParams)sslobj;
                        _queryClientCertificateCallback = sslparams._queryClientCertCb;
                        _verifyServerCertificateCallback = sslparams._serverVerifyCertCb;
                    }

                    // Either a client-certificate callback or both store settings must be present.
                    // The defaults supply "currentuser" and "My", so this only fails when a store
                    // setting was removed and no callback was given.
                    if ((null == _storeLocation || null == _storeName) && null == _queryClientCertificateCallback)
                    {
                        throw new ConfigurationException("invalid configuration, _queryClientCertificateCallback is null, so _storeLocation and _storeName are required");
                    }
                    // Without a callback, the built-in one searches the store for this subject, so
                    // the name is then required.
                    _certName = (string)_settings["TIBCO.EMS.ldap_cert_name"];
                    if (_sslConnection && _certName == null && _queryClientCertificateCallback == null)
                    {
                        throw new ConfigurationException("cert name cannot be null when queryClientCertificateCallback is not specified");
                    }
                }

                // The auth type must be a boxed int, with 0 meaning Anonymous and 1 meaning Basic.
                // A value of another numeric type, such as a long, fails the unboxing and ends as
                // a ConfigurationException.
                if (_settings.ContainsKey("TIBCO.EMS.ldap_auth_type"))
                {
                    int authType = (int)_settings["TIBCO.EMS.ldap_auth_type"];
                    if (authType != 0 && authType != 1)
                    {
                        throw new ConfigurationException("Only Anonymous (0) and Basic (1) auth types supported");
                    }
                    if (0 == authType)
                        _authType = AuthType.Anonymous;
                    else if (1 == authType)
                        _authType = AuthType.Basic;
                }

                // Also a boxed int, and only 2 or 3 pass.
                if (_settings.ContainsKey("TIBCO.EMS.ldap_protocol_version"))
                {
                    _protocolVersion = (int)_settings["TIBCO.EMS.ldap_protocol_version"];
                    if (_protocolVersion != 2 && _protocolVersion != 3)
                        throw new ConfigurationException("Invalid protocol version, values can be either 2 or 3");
                }
            }
            catch (System.Exception e)
            {
                // Every failure is rewrapped here, including the ConfigurationExceptions thrown
                // above. Callers therefore see messages such as "Internal error: LDAP url property
                // is not set".
                throw new ConfigurationException("Internal error: " + e.Message);
            }

        }


        /// <summary>
        /// Both constructors call this first. Caller settings added afterwards replace these
        /// entries instead of colliding with them in Hashtable.Add.
        /// </summary>
        void _initializeDefaults()
        {
            _settings = new System.Collections.Hashtable();
            _settings.Add("TIBCO.EMS.ldap_cert_store_location", "currentuser");
            _settings.Add("TIBCO.EMS.ldap_cert_store_name", "My");
            _settings.Add("TIBCO.EMS.ldap_search_scope", "subtree");
            _settings.Add("TIBCO.EMS.ldap_conn_type", "ldap");
        }

        /// <summary>
        /// Collects the SSL details read from one security-parameters element.
        /// _getConnectionFactoryObject creates an instance and applies its fields to the factory it
        /// builds.
        /// </summary>
        internal class InternalSSLParms
        {
            /// <summary>
            /// Set by _setSSLParams when SSL-parameters has any attribute. The certificate store is
            /// applied to the factory only when this is true.
            /// </summary>
            internal bool					hasSecureParams		= false;
            internal bool					verifyHost			= false;
            internal bool					verifyHostName		= false;
            internal string					expectedHostName	= null;
            /// <summary>
            /// Password from the client-identity element. It is passed to the factory's store info
            /// and used to open PKCS12 data.
            /// </summary>
            internal string					password			= null;
            internal X509Certificate		clientIdentity		= null;
            internal string					certFile			= null;
            /// <summary>
            /// Trusted authority file paths and decoded certificates, one entry added per
            /// certificate element.
            /// </summary>
            internal ArrayList				trustedFileList		= new ArrayList();
            internal ArrayList				trustedList			= new ArrayList();
            internal bool					trace				= false;
            internal bool					sslTraceSet			= false;

            internal InternalSSLParms()
            {
            }
        }

        /// <summary>
        /// Reads the SSL-parameters attributes. Every attribute, recognised or not, sets
        /// hasSecureParams. verify-host, verify-hostname and trace turn on only when their value is
        /// exactly "enabled", and expected-hostname is copied as is. Other attributes the DTD
        /// allows, such as ciphers, have no further effect here.
        /// </summary>
        void _setSSLParams(XmlElement secElem, InternalSSLParms sslparms)
        {
            if (!secElem.HasAttributes)
            {
                return;
            }
            XmlAttributeCollection secSSLAttrs = secElem.Attributes;
            IEnumerator secSSLAttrsEnum = secSSLAttrs.GetEnumerator();
            while (secSSLAttrsEnum.MoveNext())
            {
                XmlAttribute secSSLAttr = (XmlAttribute)secSSLAttrsEnum.Current;
                string attrname = secSSLAttr.Name;
                string attrvalue = secSSLAttr.Value;
                sslparms.hasSecureParams = true;
                if (attrname.Equals("verify-host"))
                {
                    if (attrvalue.Equals("enabled"))
                    {
                        sslparms.verifyHost = true;
                    }
                }
                if (attrname.Equals("verify-hostname"))
                {
                    if (attrvalue.Equals("enabled"))
                    {
                        sslparms.verifyHostName = true;
                    }
                }
                if (attrname.Equals("expected-hostname"))
                    sslparms.expectedHostName = attrvalue;
                if (attrname.Equals("trace"))
                {
                    if (attrvalue.Equals("enabled"))
                    {
                        // sslTraceSet records that trace was enabled, so the factory's trace is
                        // set only in that case.
                        sslparms.sslTraceSet = true;
                        sslparms.trace = true;
                    }
                }
            }
        }

        /// <summary>
        /// Supplies the administered-object DTD from a string table when no DTD file exists in the
        /// current directory.
        /// </summary>
        internal class InMemoryAdministeredObjectDTDXmlStream
        {
            /// <summary>
            /// Writes each DTD line into a new MemoryStream through a StreamWriter and returns the
            /// stream positioned at its end, so the caller must rewind it before reading. The
            /// writer is never closed, which leaves the returned stream open.
            /// </summary>
            internal static System.IO.MemoryStream _getDTDStream()
            {                
                StreamWriter outStream = new StreamWriter(new System.IO.MemoryStream());
                int size = arr.Length;
                int i = 0;
                // size counts down from arr.Length while i counts up, so arr[0] through the last
                // line are written in order.
                while (size-- > 0)
                {                    
                    outStream.WriteLine(arr[i]);                                        
                    i++;
                }
                outStream.Flush();                
                return (System.IO.MemoryStream)outStream.BaseStream;                
            }

            public InMemoryAdministeredObjectDTDXmlStream()
            {
            }

            private static string[] arr = new string[]
            {
                "<!ELEMENT administered-object ( queue | topic | connection-factory )>",
                "<!ELEMENT queue EMPTY>",
                "<!ATTLIST queue name CDATA #REQUIRED>",
                "<!ELEMENT topic EMPTY>",
                "<!ATTLIST topic name CDATA #REQUIRED>",
                "<!ELEMENT connection-factory ( general-parameters?, security-parameters? )>",
                "<!ATTLIST connection-factory URL CDATA #REQUIRED>",
                "<!ATTLIST connection-factory client-ID CDATA #IMPLIED>",
                "<!ATTLIST connection-factory destination-type ( generic | topic | queue ) #REQUIRED>",
                "<!ATTLIST connection-factory XA ( enabled | disabled ) #REQUIRED>",
                "<!ELEMENT general-parameters ( parameter+ )>",
                "<!ELEMENT parameter EMPTY>",
                "<!ATTLIST parameter name CDATA #REQUIRED>",
                "<!ATTLIST parameter value CDATA #REQUIRED>",
                "<!ELEMENT security-parameters ( SSL-parameters?, certificates? )>",
                "<!ELEMENT SSL-parameters EMPTY>",
                "<!ATTLIST SSL-parameters vendor CDATA #IMPLIED>",
                "<!ATTLIST SSL-parameters trace ( enabled | disabled ) #IMPLIED>",
                "<!ATTLIST SSL-parameters debug-trace ( enabled | disabled ) #IMPLIED>",
                "<!ATTLIST SSL-parameters verify-host ( enabled | disabled ) #IMPLIED>",
                "<!ATTLIST SSL-parameters verify-hostname ( enabled | disabled ) #IMPLIED>",
                "<!ATTLIST SSL-parameters expected-hostname CDATA #IMPLIED>",
                "<!ATTLIST SSL-parameters ciphers CDATA #IMPLIED>",
                "<!ATTLIST SSL-parameters renegotiate-size CDATA #IMPLIED>",
                "<!ATTLIST SSL-parameters renegotiate-interval CDATA #IMPLIED>",
                "<!ELEMENT certificates ( client-identity, authorities? )>",
                "<!ELEMENT client-identity ( certificate, private-key? )>",
                "<!ATTLIST client-identity password CDATA #IMPLIED>",
                "<!ELEMENT certificate EMPTY>",
                "<!ATTLIST certificate base64-data CDATA #REQUIRED>",
                "<!ATTLIST certificate encoding CDATA #REQUIRED>",
                "<!ELEMENT private-key EMPTY>",
                "<!ATTLIST private-key base64-data CDATA #REQUIRED>",
                "<!ATTLIST private-key encoding CDATA #REQUIRED>",
                "<!ELEMENT authorities ( issuer?,  trusted? )>",
                "<!ELEMENT issuer ( certificate+ )>",
                "<!ELEMENT trusted ( certificate+ )>"
            };
        }

        /// <summary>
        /// Resolver given to the validating reader. Whatever the document's DOCTYPE points to, the
        /// administered-object DTD is what gets read.
        /// </summary>
        internal class AdministeredObjectXMLResolver : XmlResolver
        {
            public AdministeredObjectXMLResolver()
            {
            }

            /// <summary>
            /// Opens "administered-object.dtd" relative to the current directory when it exists,
            /// and otherwise uses the in-memory copy. The uri, role and requested type are ignored.
            /// </summary>
            public override object GetEntity(System.Uri absoluteUri, string role, System.Type ofObjectToReturn)
            {
                System.IO.Stream stream = null;
                if (System.IO.File.Exists("administered-object.dtd"))
                {
                    System.IO.FileStream fileStream = new System.IO.FileStream("administered-object.dtd", System.IO.FileMode.Open);
                    stream = fileStream;
                }
                else
                {
                    // The in-memory stream comes back positioned after its last byte, so it is
                    // rewound before the reader gets it.
                    stream = LdapLookupContext.InMemoryAdministeredObjectDTDXmlStream._getDTDStream();
                    ((System.IO.MemoryStream)stream).Position = 0;
                }
                return stream;
            }

            /// <summary>
            /// Credentials cannot be set, and any assignment throws NotSupportedException.
            /// </summary>
            public override System.Net.ICredentials Credentials
            {
                set
                {
                    throw new System.NotSupportedException("setting of credentials is not supported");
                }
            }

            /// <summary>
            /// Every reference maps to the same fixed file uri, which GetEntity does not look at.
            /// </summary>
            public override System.Uri ResolveUri(System.Uri baseUri, string relativeUri)
            {
                System.Uri resolvedUri = new System.Uri("file://administered-object.dtd");
                return resolvedUri;
            }
        } /* end class */

        void _setAuthorities(XmlElement authoritiesElem, InternalSSLParms sslParms)
        {
            string companion = null;
            // Declared outside the loops, so a certificate without an encoding attribute uses the
            // one from the previous certificate. For the first certificate it stays 0, which the
            // switch below rejects.
            int encoding = 0;
            string fileName = null;

            if (authoritiesElem.HasAttributes)
            {
                XmlAttributeCollection authAttrs = authoritiesElem.Attributes;
                IEnumerator authAttrsEnum = authAttrs.GetEnumerator();
                while (authAttrsEnum.MoveNext())
                {
                    XmlAttribute authAttr = (XmlAttribute)authAttrsEnum.Current;
                    string attrname = authAttr.Name;
                    string attrvalue = authAttr.Value;
                    if (attrname.Equals("password"))
                    {
                        companion = attrvalue;
                    }
                }
            }
            XmlNodeList authNodesList = authoritiesElem.ChildNodes;
            IEnumerator authNodesListEnum = authNodesList.GetEnumerator();
            while (authNodesListEnum.MoveNext())
            {
                XmlElement authChildElem = (XmlElement)authNodesListEnum.Current;
                XmlAttributeCollection authChildAttrs = authChildElem.Attributes;
                // Issuer or trusted elements that have no children are skipped.
                if (authChildElem.ChildNodes.Count <= 0)
                {
                    continue;
                }
                XmlNodeList trustedChildList = authChildElem.ChildNodes;
                IEnumerator trustedChildListEnum = trustedChildList.GetEnumerator();
                while (trustedChildListEnum.MoveNext())
                {
                    XmlElement trustedCertChildElem = (XmlElement)trustedChildListEnum.Current;
                    // Certificate elements with no attributes are skipped.
                    if (!trustedCertChildElem.HasAttributes)
                    {
                        continue;
                    }
                    string attrname = null;
                    string attrvalue = null;
                    byte[] data = null;
                    bool isCompleteCert = false;
                    XmlAttribute trustCertAttr = trustedCertChildElem.Attributes["encoding"];
                    if (null != trustCertAttr)
                    {
                        attrname = trustCertAttr.Name;
                        attrvalue = trustCertAttr.Value;
                        // Parsed as decimal, so "1" means PEM. A non-numeric value throws
                        // FormatException out of this method.
                        if (attrname.Equals("encoding"))
                            encoding = System.Convert.ToInt32(attrvalue);
                    }
                    trustCertAttr = trustedCertChildElem.Attributes["base64-data"];
                    if (null != trustCertAttr)
                    {
                        attrname = trustCertAttr.Name;
                        attrvalue = trustCertAttr.Value;
                        if (attrvalue.StartsWith("file://"))
                        {
                            fileName = attrvalue.Substring("file://".Length);
                            sslParms.trustedFileList.Add(fileName);
                        }
                        else
                        {
                            char[] attrvalueArray = attrvalue.ToCharArray();
                            data = new byte[attrvalueArray.Length];
                            //base64 decode the trusted certificate
                            try
                            {
                                data = System.Convert.FromBase64CharArray(
                                    attrvalueArray, 0, attrvalueArray.Length);
                                // Only inline data that decoded is converted below. File entries
                                // are passed on as paths.
                                isCompleteCert = true;
                            }
                            catch (System.Exception e)
                            {
                                throw new TIBCO.EMS.NamingException("Unable to convert from base64 at elem for trusted cert data " + attrname + " " + e.Message);
                            }
                        }

                    }
                    if (isCompleteCert)
                    {
                        // convert it into X509Certificate2
                        try
                        {
                            // The catch below also catches the invalid-encoding NamingException,
                            // so that message ends up inside "unable to convert to certificate for
                            // trusted certs ...".
                            switch (encoding)
                            {
                                case TIBEMS_SSL_ENCODING_PEM:
                                    X509Certificate2 cert = new X509Certificate2(data);
                                    sslParms.trustedList.Add(cert);
                                    break;
                                default:
                                    throw new TIBCO.EMS.NamingException("Invalid encoding "
                                        + encoding + " received for trusted certs");
                            }
                        }
                        catch (System.Exception e)
                        {
                            throw new NamingException("unable to convert to certificate for trusted certs " + e.Message);
                        }

                    }

                }
            }
        }

        /// <summary>
        /// Reads a client-identity element. Its password attribute is stored for the factory, and
        /// each child's base64-data becomes either a certificate file path or a decoded
        /// certificate. Every child is handled the same way whatever its name, so with several
        /// children the last path and the last decoded certificate are the ones kept.
        /// </summary>
        void _setClientIdentity(XmlElement clientIdElem, InternalSSLParms sslParms)
        {
            string password = null;
            int encoding = 0;
            string fileName = null;

            // Attributes are read before the children, so the password is already known when
            // PKCS12 data is decoded.
            if (clientIdElem.HasAttributes)
            {
                XmlAttributeCollection clientIdAttrs = clientIdElem.Attributes;
                IEnumerator clientIdAttrsEnum = clientIdAttrs.GetEnumerator();
                while (clientIdAttrsEnum.MoveNext())
                {
                    XmlAttribute clientIdAttr = (XmlAttribute)clientIdAttrsEnum.Current;
                    string attrname = clientIdAttr.Name;
                    string attrvalue = clientIdAttr.Value;
                    if (attrname
                        .Equals("password"))
                    {
                        password = attrvalue;
                        sslParms.password = password;
                    }
                }
            }
            XmlNodeList clientCertNodesList = clientIdElem.ChildNodes;
            IEnumerator clientCertNodesListEnum = clientCertNodesList.GetEnumerator();
            byte[] data = null;
            while (clientCertNodesListEnum.MoveNext())
            {
                XmlElement clientIdCertElem = (XmlElement)clientCertNodesListEnum.Current;
                string attrname = null;
                string attrvalue = null;
                bool isCompleteCert = false;
                XmlAttribute clientCertAttr = clientIdCertElem.Attributes["encoding"];
                if (null != clientCertAttr)
                {
                    attrname = clientCertAttr.Name;
                    attrvalue = clientCertAttr.Value;
                    // Parsed as decimal: "1" selects PEM and "64" selects PKCS12. The value
                    // carries over to later children that lack the attribute.
                    encoding = System.Convert.ToInt32(attrvalue);
                }
                clientCertAttr = clientIdCertElem.Attributes["base64-data"];
                if (null != clientCertAttr)
                {
                    attrname = clientCertAttr.Name;
                    attrvalue = clientCertAttr.Value;
                    // A file path is stored without decoding. An inline certificate from another
                    // child is still kept in clientIdentity alongside it.
                    if (attrvalue.StartsWith("file://"))
                    {
                        fileName = attrvalue.Substring("file://".Length);
                        sslParms.certFile = fileName;
                    }
                    else
                    {
                        char[] attrvalueArray = attrvalue.ToCharArray();
                        data = new byte[attrvalueArray.Length];
                        //base 64 decode the client certificate
                        try
                        {
                            data = System.Convert.FromBase64CharArray(attrvalueArray, 0, attrvalueArray.Length);
                            isCompleteCert = true;
                        }
                        catch (System.Exception e)
                        {
                            throw new TIBCO.EMS.NamingException(
                                "Unable to convert from base64 data for client identity: " + e.Message);

                        }
                    }

                }
                if (isCompleteCert)
                {
                    // convert it into X509Certificate2
                    try
                    {
                        // PEM data loads without a password, while PKCS12 uses the element's
                        // password, which is null when absent. Any other code is rejected, and the
                        // catch below rewraps that rejection.
                        switch (encoding)
                        {
                            case TIBEMS_SSL_ENCODING_PEM:
                                X509Certificate2 cert = new X509Certificate2(data);
                                sslParms.clientIdentity = cert;
                                break;
                            case TIBEMS_SSL_ENCODING_PKCS12:
                                cert = new X509Certificate2(data, password);
                                sslParms.clientIdentity = cert;
                                break;
                            default:
                                throw new TIBCO.EMS.NamingException(
                                    "Invalid encoding "
                                    + encoding + " received for client identity");
                        }
                    }
                    catch (System.Exception e)
                    {
                        throw new TIBCO.EMS.NamingException("unable to convert to certificate for client identity: " + e.Message);
                    }
                }
            }
        }

        /// <summary>
        /// Dispatches the children of a certificates element by name. Names other than authorities
        /// and client-identity are ignored.
        /// </summary>
        void _setCerts(XmlElement secElem, InternalSSLParms sslParms)
        {
            XmlNodeList nodesList = secElem.ChildNodes;
            IEnumerator nodesListEnum = nodesList.GetEnumerator();
            while (nodesListEnum.MoveNext())
            {
                XmlElement childElem = (XmlElement)nodesListEnum.Current;
                if (childElem.Name.Equals("authorities"))
                {
                    _setAuthorities(childElem, sslParms);
                }
                else if (childElem.Name.Equals("client-identity"))
                {
                    _setClientIdentity(childElem, sslParms);
                }
            }
        }


        /// <summary>
        /// Selectors passed to _getDestinationObject.
        /// </summary>
        private static int TOPIC = 0;
        private static int QUEUE = 1;

        /// <summary>
        /// Builds a connection factory from a connection-factory element. Its attributes choose the
        /// factory type and give the URL and client ID. General-parameters become entries in a
        /// property table handed to the factory constructor, and security-parameters fill an
        /// InternalSSLParms that is applied to the factory afterwards. XA types are rejected with
        /// NotSupportedException, but only after all parsing is done.
        /// </summary>
        object _getConnectionFactoryObject(System.Xml.XmlElement currentElem)
        {
            int attemptCount = 0;
            int attemptDelay = 0;
            int attemptTimeout = 0;
            int reconnAttemptCount = 0;
            int reconnAttemptDelay = 0;
            int reconnAttemptTimeout = 0;
            int metric = 0;
            bool isXA = false;
            bool enableMulticast = true; // default
            string daemon = null;
            string url = null;
            string clientID = null;
            bool authOnly = false;
            InternalSSLParms sslParms = null;

            string destType = null;
            // get the attributes for the connection-factory object
            Hashtable connPropsTable = new System.Collections.Hashtable();
            if (currentElem.HasAttributes)
            {
                XmlAttributeCollection cfAttrs = currentElem.Attributes;
                IEnumerator cfAttrsEnum = cfAttrs.GetEnumerator();
                while (cfAttrsEnum.MoveNext())
                {
                    XmlAttribute cfAttr = (XmlAttribute)cfAttrsEnum.Current;
                    string attrname = cfAttr.Name;
                    string attrvalue = cfAttr.Value;
                    if (attrname.Equals("XA"))
                    {
                        if (attrvalue.Equals("enabled")) isXA = true;
                    }
                    if (attrname.Equals("destination-type")) destType = attrvalue;
                    if (attrname.Equals("URL")) url = attrvalue;
                    if (attrname.Equals("client-ID")) clientID = attrvalue;
                }
            }
            // A missing or unrecognised destination-type keeps the generic factory. For example,
            // destination-type="queue" with XA="disabled" gives TIBEMS_QUEUE_CONNECTION_FACTORY
            // (1).
            int factoryType = TIBEMS_CONNECTION_FACTORY;
            if (null != destType)
            {
                if (destType.Equals("topic")) factoryType = isXA ? TIBEMS_XA_TOPIC_CONNECTION_FACTORY : TIBEMS_TOPIC_CONNECTION_FACTORY;
                else if (destType.Equals("queue")) factoryType = isXA ? TIBEMS_XA_QUEUE_CONNECTION_FACTORY : TIBEMS_QUEUE_CONNECTION_FACTORY;
                else if (destType.Equals("generic")) factoryType = isXA ? TIBEMS_XA_CONNECTION_FACTORY : TIBEMS_CONNECTION_FACTORY;
            }

            // process attributes associated with child elements, general-parameters and
            // security-parameters

            XmlNodeList nodesList = currentElem.ChildNodes;
            IEnumerator nodesListEnum = nodesList.GetEnumerator();
            while (nodesListEnum.MoveNext())
            {
                XmlElement childElem = (XmlElement)nodesListEnum.Current;
                if (childElem.Name.Equals("general-parameters"))
                {
                    XmlNodeList genNodesList = childElem.ChildNodes;
                    IEnumerator genNodesListEnum = genNodesList.GetEnumerator();
                    while (genNodesListEnum.MoveNext())
                    {
                        // parameters within general-parameter
                        XmlElement genNodesElem = (XmlElement)genNodesListEnum.Current;
                        // Each parameter must carry its name attribute first and its value
                        // attribute second. The loop reads them as a pair by advancing the
                        // enumerator twice.
                        if (genNodesElem.HasAttributes)
                        {
                            XmlAttributeCollection cfAttrs = genNodesElem.Attributes;
                            IEnumerator cfAttrsEnum = cfAttrs.GetEnumerator();
                            while (cfAttrsEnum.MoveNext())
                            {
                                XmlAttribute genAttr = (XmlAttribute)cfAttrsEnum.Current;
                                string attrname = genAttr.Name;
                                string attrvalue = genAttr.Value;

                                // now get the second attribute - value
                                cfAttrsEnum.MoveNext();
                                genAttr = (XmlAttribute)cfAttrsEnum.Current;
                                string valname = genAttr.Name;
                                string valvalue = genAttr.Value;

                                // Numeric values go through Convert.ToInt32, so a non-numeric
                                // value throws FormatException. A parameter name repeated within
                                // the element makes Hashtable.Add throw, and unknown names are
                                // ignored.
                                if (attrvalue.Equals("load-balance-metric"))
                                {
                                    metric = System.Convert.ToInt32(valvalue);
                                    connPropsTable.Add("TIBCO.EMS.factory.metric", metric);
                                }
                                else if (attrvalue.Equals("connect-attempt-count"))
                                {
                                    attemptCount = System.Convert.ToInt32(valvalue);
                                    connPropsTable.Add("TIBCO.EMS.connect.attemptcount", (int)attemptCount);
                                }
                                else if (attrvalue.Equals("connect-attempt-delay"))
                                {
                                    attemptDelay = System.Convert.ToInt32(valvalue);
                                    connPropsTable.Add("TIBCO.EMS.connect.attemptdelay", (int)attemptDelay);
                                }
                                else if (attrvalue.Equals("connect-attempt-timeout"))
                                {
                                    attemptTimeout = System.Convert.ToInt32(valvalue);
                                    connPropsTable.Add("TIBCO.EMS.connect.attempttimeout", (int)attemptTimeout);
                                }
                                else if (attrvalue.Equals("reconnect-attempt-count"))
                                {
                                    reconnAttemptCount = System.Convert.ToInt32(valvalue);
                                    connPropsTable.Add("TIBCO.EMS.reconnect.attemptcount", (int)reconnAttemptCount);
                                }
                                else if (attrvalue.Equals("reconnect-attempt-delay"))
                                {
                                    reconnAttemptDelay = System.Convert.ToInt32(valvalue);
                                    connPropsTable.Add("TIBCO.EMS.reconnect.attemptdelay", (int)reconnAttemptDelay);
                                }
                                else if (attrvalue.Equals("reconnect-attempt-timeout"))
                                {
                                    reconnAttemptTimeout = System.Convert.ToInt32(valvalue);
                                    connPropsTable.Add("TIBCO.EMS.reconnect.attempttimeout", (int)reconnAttemptTimeout);
                                }
                                else if (attrvalue.Equals("multicast"))
                                {
                                    // Any value other than "enabled" disables multicast, and the
                                    // flag is stored either way.
                                    if (valvalue.Equals("enabled"))
                                        enableMulticast = true;
                                    else
                                        enableMulticast = false;
                                    connPropsTable.Add("TIBCO.EMS.multicast.enabled", enableMulticast);
                                }
                                else if (attrvalue.Equals("multicast-daemon"))
                                {
                                    daemon = valvalue;
                                    connPropsTable.Add("TIBCO.EMS.multicast.daemon", daemon);
                                }
                                else if (attrvalue.Equals("auth-only"))
                                {
                                    // auth-only is stored only when enabled. Any other value
                                    // leaves the property out of the table.
                                    if (valvalue.Equals("enabled"))
                                    {
                                        authOnly = true;
                                        connPropsTable.Add("TIBCO.EMS.ssl.auth_only", (bool)authOnly);
                                    }
                                }
                            }
                        }
                    }
                }
                else if (childElem.Name.Equals("security-parameters"))
                {
                    // Reassigning nodesList does not affect the outer enumerator, which was
                    // already taken from the original child list.
                    nodesList = childElem.ChildNodes;
                    IEnumerator sslNodesListEnum = nodesList.GetEnumerator();
                    // A new parameter object is created per security-parameters element, so only
                    // the last such element takes effect.
                    sslParms = new InternalSSLParms();
                    while (sslNodesListEnum.MoveNext())
                    {
                        XmlElement sslChildElem = (XmlElement)sslNodesListEnum.Current;
                        if (sslChildElem.Name.Equals("SSL-parameters"))
                        {
                            _setSSLParams(sslChildElem, sslParms);
                        }
                        if (sslChildElem.Name.Equals("certificates"))
                        {
                            _setCerts(sslChildElem, sslParms);
                        }
                    }
                }
            }

            ConnectionFactory connFactory = null;
            // now construct the connection factory
            if (factoryType == TIBEMS_XA_CONNECTION_FACTORY
                || factoryType == TIBEMS_XA_TOPIC_CONNECTION_FACTORY
                || factoryType == TIBEMS_XA_QUEUE_CONNECTION_FACTORY)
            {
                throw new System.NotSupportedException("XA Connection factories not supported");
            }

            if (factoryType == TIBEMS_CONNECTION_FACTORY)
                connFactory = new ConnectionFactory(url, clientID, connPropsTable);

            if (factoryType == TIBEMS_TOPIC_CONNECTION_FACTORY)
                connFactory = new TopicConnectionFactory(url, clientID, connPropsTable);

            if (factoryType == TIBEMS_QUEUE_CONNECTION_FACTORY)
                connFactory = new QueueConnectionFactory(url, clientID, connPropsTable);

            /* now set the SSL params for the connection factory object */
            bool setCerts = false;
            // Nothing below runs unless SSL-parameters carried at least one attribute.
            // Certificates given without such attributes are therefore not applied.
            if ((null != sslParms) && (sslParms.hasSecureParams))
            {
                // The expected host name becomes the factory's target host name.
                if (null != (sslParms.expectedHostName))
                {
                    connFactory.SetTargetHostName(sslParms.expectedHostName);
                }
                // Client identity, password, identity file and each trusted certificate or file go
                // into one file-type store description. setCerts records whether anything was
                // added, so an empty store is never installed.
                EMSSSLFileStoreInfo storeInfo = new EMSSSLFileStoreInfo();
                if (null != sslParms.clientIdentity)
                {
                    storeInfo.SetSSLClientIdentity(sslParms.clientIdentity);
                    setCerts = true;
                }
                if (null != (sslParms.password))
                {
                    storeInfo.SetSSLPassword(sslParms.password.ToCharArray());
                    setCerts = true;
                }
                // When both an inline certificate and a file path were given, the file path is set
                // after the certificate.
                if (null != sslParms.certFile)
                {
                    storeInfo.SetSSLClientIdentity(sslParms.certFile);
                    setCerts = true;
                }
                for (int i = 0; i < sslParms.trustedList.Count; i++)
                {
                    storeInfo.SetSSLTrustedCertificate((X509Certificate)sslParms.trustedList[i]);
                    setCerts = true;
                }
                for (int i = 0; i < sslParms.trustedFileList.Count; i++)
                {
                    storeInfo.SetSSLTrustedCertificate((string)sslParms.trustedFileList[i]);
                    setCerts = true;
                }
                // Trace is set only when the trace attribute was "enabled", and in that case it is
                // set to true.
                if (sslParms.sslTraceSet)
                    connFactory.SetSSLTrace(sslParms.trace);


                if (setCerts)
                    connFactory.SetCertificateStoreType(
                        TIBCO.EMS.EMSSSLStoreType.EMSSSL_STORE_TYPE_FILE,
                        storeInfo);
            }
            return (connFactory);
        }

        /// <summary>
        /// Returns a Topic or Queue named by the element's attribute value, or null when the
        /// element has no attributes. Each attribute creates a new destination, so with several
        /// attributes the last one wins; the DTD allows only name.
        /// </summary>
        object _getDestinationObject(XmlElement elem, int type)
        {
            object destObject = null;

            if (elem.HasAttributes)
            {
                XmlAttributeCollection destAttrs = elem.Attributes;
                IEnumerator destAttrsEnum = destAttrs.GetEnumerator();
                while (destAttrsEnum.MoveNext())
                {
                    string attrname = ((XmlAttribute)destAttrsEnum.Current).Name;
                    string attrvalue = ((XmlAttribute)destAttrsEnum.Current).Value;
                    if (type == TOPIC)
                    {
                        Topic topic = new Topic(attrvalue);
                        destObject = (object)topic;
                    }
                    else if (type == QUEUE)
                    {
                        Queue queue = new Queue(attrvalue);
                        destObject = (object)queue;
                    }
                }
            }
            return destObject;
        }
        /// <summary>
        /// Parses the XML with whitespace nodes dropped, then converts each child of the root:
        /// connection-factory, topic or queue. Other names are skipped. When several children
        /// match, the last result is returned, and null means none matched.
        /// </summary>
        object _checkObjectTypeAndReturnObject(string s)
        {
            object retval = null;

            System.Xml.XmlTextReader reader = new XmlTextReader(new System.IO.StringReader(s));
            reader.WhitespaceHandling = WhitespaceHandling.None;
            // With a null resolver the DOCTYPE's external DTD is not fetched again; Lookup has
            // already validated the document.
            reader.XmlResolver = null;

            XmlDocument doc = new XmlDocument();
            doc.Load(reader);
            XmlNode node = doc.DocumentElement;
            IEnumerator nodesEnum = node.GetEnumerator();

            while (nodesEnum.MoveNext())
            {
                XmlElement elem = (XmlElement)nodesEnum.Current;

                if (elem.Name.Equals("connection-factory"))
                {
                    retval = _getConnectionFactoryObject(elem);
                }
                else
                {
                    if (elem.Name.Equals("topic"))
                    {
                        retval = _getDestinationObject(elem, TOPIC);
                    }
                    else if (elem.Name.Equals("queue"))
                    {
                        retval = _getDestinationObject(elem, QUEUE);
                    }
                }
            }
            return retval;
        }

        /// <summary>
        /// Reads the whole document through a DTD-validating reader that gets its DTD from
        /// AdministeredObjectXMLResolver. No validation event handler is attached, so the first
        /// validity or well-formedness error is thrown and rewrapped as NamingException. On success
        /// nothing is returned, and Lookup parses the same string again.
        /// </summary>
        void _validateXmlWithDTD(string s)
        {
            try
            {
                TextReader xmlForValidation = new System.IO.StringReader(s);
                XmlReaderSettings settings = new XmlReaderSettings();
                settings.ValidationType = ValidationType.DTD;
                settings.IgnoreWhitespace = true;
                // DTD processing has to be allowed, or the reader would refuse any document that
                // declares a DOCTYPE.
                settings.ProhibitDtd = false;
                settings.XmlResolver = new LdapLookupContext.AdministeredObjectXMLResolver();

                XmlReader validatingReader = XmlReader.Create(xmlForValidation, settings);
                // The empty loop only drives Read to the end, which is where validation happens.
                do
                {
                } while (validatingReader.Read());
            }
            catch (System.Exception e)
            {
                throw new NamingException("XML Validation failed " + e.Message);
            }
        }

        /// <summary>
        /// Writes the negotiated SSL details, and the server certificate's subject if one was seen,
        /// to the console. It runs after each successful SSL bind.
        /// </summary>
        void _printLdapConnectionSSLParams()
        {
            System.Console.WriteLine("Cipher Strength        = " + _ldapConnection.SessionOptions.SslInformation.CipherStrength);
            System.Console.WriteLine("Hash Strength          = " + _ldapConnection.SessionOptions.SslInformation.HashStrength);
            System.Console.WriteLine("Exchange Strength      = " + _ldapConnection.SessionOptions.SslInformation.ExchangeStrength);
            System.Console.WriteLine("KEY Exchange Algorithm = " + _ldapConnection.SessionOptions.SslInformation.KeyExchangeAlgorithm);
            System.Console.WriteLine("Algorithm              = " + _ldapConnection.SessionOptions.SslInformation.AlgorithmIdentifier);
            System.Console.WriteLine("Hash Algorithm         = " + _ldapConnection.SessionOptions.SslInformation.Hash);
            if (null != _serverCert)
            {
                System.Console.WriteLine("Server Cert        = " + _serverCert.Subject);
            }
        }
        /// <summary>
        /// Creates and binds a new connection into _ldapConnection. Plain connections use the
        /// configured auth type and protocol version. SSL connections use Basic with the network
        /// credential, protocol version 3 and SecureSocketLayer, plus client-certificate and
        /// server-certificate callbacks. A bind failure is thrown as NamingException carrying the
        /// server's message.
        /// </summary>
        void _createLdapConnection()
        {
            // The url string is passed as the server list, not marked as a fully qualified DNS
            // name and not connectionless.
            LdapDirectoryIdentifier id = new LdapDirectoryIdentifier(_url, false, false);
            if (!_sslConnection)
            {
                _ldapConnection = new LdapConnection(id);
                if (_authType == System.DirectoryServices.Protocols.AuthType.Anonymous)
                {
                    _ldapConnection.AuthType = System.DirectoryServices.Protocols.AuthType.Anonymous;
                }
                else if (_authType == System.DirectoryServices.Protocols.AuthType.Basic)
                {
                    _ldapConnection.AuthType = System.DirectoryServices.Protocols.AuthType.Basic;
                    _ldapConnection.Credential = _networkCredential;
                }
                // The configured version is applied only here. The SSL branch below overwrites it
                // with 3.
                _ldapConnection.SessionOptions.ProtocolVersion = _protocolVersion;
            }
            else
            {
                _ldapConnection = new LdapConnection(id, _networkCredential, System.DirectoryServices.Protocols.AuthType.Basic);
                _ldapConnection.Credential = _networkCredential;
            }

            if (_sslConnection)
            {
                // SSL connections use protocol version 3 whatever the protocol version setting
                // holds.
                _ldapConnection.SessionOptions.ProtocolVersion = 3;
                _ldapConnection.SessionOptions.SecureSocketLayer = true;
                if (null == _queryClientCertificateCallback)
                {
                    // Delegate.Combine keeps any callback already on the session and appends the
                    // built-in store lookup.
                    _ldapConnection.SessionOptions.QueryClientCertificate =
                        (QueryClientCertificateCallback)System.Delegate.Combine(
                        _ldapConnection.SessionOptions.QueryClientCertificate,
                        new QueryClientCertificateCallback(this._queryClientCertificateCB));
                }
                else
                {
                    // When the store, name and certificate subject are all set, the supplied
                    // callback is not installed, and the built-in one is installed instead.
                    if (_storeLocation != null && _storeName != null && _certName != null)
                    {
                        Console.WriteLine("Warning: Ignoring queryClientCertificateCallback since _storeLocation,_storeName and _certName are specified");
                        _ldapConnection.SessionOptions.QueryClientCertificate =
                            (QueryClientCertificateCallback)System.Delegate.Combine(
                            _ldapConnection.SessionOptions.QueryClientCertificate,
                            new QueryClientCertificateCallback(this._queryClientCertificateCB));
                    }
                    else
                    {
                        _ldapConnection.SessionOptions.QueryClientCertificate =
                         (QueryClientCertificateCallback)System.Delegate.Combine(
                         _ldapConnection.SessionOptions.QueryClientCertificate,
                         _queryClientCertificateCallback);
                    }
                }

                // Without a supplied verifier, _verifyServerCertificateCB checks the chain and the
                // host name.
                if (null == _verifyServerCertificateCallback)
                {
                    _ldapConnection.SessionOptions.VerifyServerCertificate =
                        (VerifyServerCertificateCallback)System.Delegate.Combine(
                        _ldapConnection.SessionOptions.VerifyServerCertificate,
                        new VerifyServerCertificateCallback(this._verifyServerCertificateCB));
                }
                else
                {
                    _ldapConnection.SessionOptions.VerifyServerCertificate =
                        (VerifyServerCertificateCallback)System.Delegate.Combine(
                        _ldapConnection.SessionOptions.VerifyServerCertificate,
                        _verifyServerCertificateCallback);
                }
            }

            // now bind
            try
            {
                // Anonymous binds send no credential. Basic binds and all SSL binds send the
                // principal and credential.
                if (!_sslConnection)
                {
                    if (_authType == System.DirectoryServices.Protocols.AuthType.Anonymous)
                        _ldapConnection.Bind();
                    else if (_authType == System.DirectoryServices.Protocols.AuthType.Basic)
                        _ldapConnection.Bind(_networkCredential);
                }
                else
                {
                    _ldapConnection.Bind(_networkCredential);
                }
            }
            catch (System.Exception e)
            {
                throw new NamingException("Bind failed: " + e.Message);
            }

            if (_sslConnection)
            {
                _printLdapConnectionSSLParams();
            }
        }

        /// <summary>
        /// Client-certificate callback. It opens the configured store read-only and keeps
        /// certificates whose subject distinguished name matches _certName and that pass validation
        /// (validOnly is true). It returns the first whose Subject equals _certName exactly, or
        /// null when none does. The server's trusted CA list is not used, and a store that cannot
        /// be opened throws NamingException.
        /// </summary>
        X509Certificate _queryClientCertificateCB(
                    System.DirectoryServices.Protocols.LdapConnection connection,
                    byte[][] trustedCAs)
        {
            X509Certificate2Collection certCollection = null;
            X509Certificate2Collection foundCollection = null;
            X509Certificate cert = null;
            X509Store store = null;
            try
            {
                // _loc comes from the location setting, and the default "currentuser" maps to
                // StoreLocation.CurrentUser.
                store = new X509Store(_storeName, _loc);
                store.Open(OpenFlags.ReadOnly);
                foundCollection = store.Certificates;
                certCollection = foundCollection.Find(X509FindType.FindBySubjectDistinguishedName, _certName, true);
                if (certCollection == null)
                {
                    certCollection = new X509Certificate2Collection();
                }
            }
            catch (System.Exception e)
            {
                throw new NamingException("_queryClientCertificateCallback " + e.Message);
            }

            IEnumerator certCollectionEnum = certCollection.GetEnumerator();

            while (certCollectionEnum.MoveNext())
            {
                cert = (X509Certificate)certCollectionEnum.Current;
                // The comparison is exact and case-sensitive, so _certName must be written the way
                // Subject prints it, for example "CN=client, O=Example".
                if (cert.Subject.Equals(_certName))
                {
                    return cert;
                }
            }
            return null;
        }

        /// <summary>
        /// Stores the presented certificate for later printing, then accepts the server only if a
        /// chain can be built with the default chain policy and the certificate names the host of
        /// a server in the url.
        /// </summary>
        bool _verifyServerCertificateCB(
                    System.DirectoryServices.Protocols.LdapConnection conn,
                    X509Certificate cert)
        {
            _serverCert = cert;
            // A missing certificate is rejected, with null already stored in _serverCert.
            if (null == cert)
                return false;
            X509Certificate2 cert2 = new X509Certificate2(cert);
            X509Chain chain = new X509Chain();
            // The chain is built first, so a certificate whose chain does not build is rejected
            // without the name check.
            return chain.Build(cert2) && _certNamesServerHost(cert2);
        }

        /// <summary>
        /// True when a name of the certificate matches the host of one of the space-separated
        /// servers in the url, such as "dir.example.com" in "ldaps://dir.example.com:636". The names
        /// are the DNS names and IP addresses of the subject alternative names, or the common name
        /// when there are none; a leading "*." matches one label, so "*.example.com" matches
        /// "dir.example.com" but not "example.com".
        /// </summary>
        bool _certNamesServerHost(X509Certificate2 cert)
        {
            ArrayList names = new ArrayList();
            // Looked up by its OID. A certificate without the extension gives null, and the common
            // name is used instead.
            X509Extension altNames = cert.Extensions["2.5.29.17"];
            if (null != altNames)
            {
                // A DER sequence of general names: a dNSName has tag 0x82, an iPAddress tag 0x87.
                byte[] der = altNames.RawData;
                // RawData starts with the SEQUENCE tag, so reading begins at index 1 with the
                // sequence length. For bytes 30 0F ..., pos becomes 2 and end becomes 17, just
                // past the contents.
                int pos = 1;
                int end = _readDerLength(der, ref pos);
                end += pos;
                while (pos < end)
                {
                    // Each general name is a tag, a length and a value. Tags other than the two
                    // handled are skipped by their length.
                    byte tag = der[pos++];
                    int len = _readDerLength(der, ref pos);
                    if (tag == 0x82)
                        names.Add(System.Text.Encoding.ASCII.GetString(der, pos, len));
                    else if (tag == 0x87 && (len == 4 || len == 16))
                    {
                        byte[] address = new byte[len];
                        Array.Copy(der, pos, address, 0, len);
                        names.Add(new IPAddress(address).ToString());
                    }
                    pos += len;
                }
            }
            // The common name is used only when the extension gave no DNS or IP names.
            if (names.Count == 0)
                names.Add(cert.GetNameInfo(X509NameType.SimpleName, false));

            // The url may list several servers separated by spaces. A match with any one of them
            // accepts the certificate.
            foreach (string server in _url.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries))
            {
                string host = server.Substring(server.IndexOf("://") < 0 ? 0 : server.IndexOf("://") + 3);
                if (host.IndexOf('/') >= 0)
                    host = host.Substring(0, host.IndexOf('/'));
                // A bracketed IPv6 host keeps what lies between the brackets, so "[::1]:636"
                // becomes "::1"; with no closing bracket, Math.Max yields an empty host. A port is
                // cut only when there is exactly one colon, so a bare IPv6 address stays whole.
                if (host.StartsWith("["))
                    host = host.Substring(1, Math.Max(host.IndexOf(']') - 1, 0));
                else if (host.IndexOf(':') >= 0 && host.IndexOf(':') == host.LastIndexOf(':'))
                    host = host.Substring(0, host.IndexOf(':'));
                IPAddress hostAddress;
                // Parsed addresses are rewritten in canonical text form, so different spellings of
                // one address compare equal.
                if (IPAddress.TryParse(host, out hostAddress))
                    host = hostAddress.ToString();
                foreach (string name in names)
                {
                    // Names compare case-insensitively. For a wildcard, the name without its "*"
                    // must equal the host from its first dot on. "*.example.com" gives
                    // ".example.com", and host "dir.example.com" gives the same, but
                    // "a.b.example.com" gives ".b.example.com" and does not match.
                    if (string.Equals(name, host, StringComparison.OrdinalIgnoreCase))
                        return true;
                    if (name.StartsWith("*.") && host.IndexOf('.') > 0
                        && string.Equals(name.Substring(1), host.Substring(host.IndexOf('.')), StringComparison.OrdinalIgnoreCase))
                        return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Reads a DER length at pos and moves pos past it. The short form is one byte below 0x80.
        /// In the long form, the low seven bits count the big-endian length bytes that follow, so
        /// 81 C8 gives 200 and 82 01 2C gives 300.
        /// </summary>
        static int _readDerLength(byte[] der, ref int pos)
        {
            int len = der[pos++];
            if (len < 0x80)
                return len;
            int count = len & 0x7F;
            len = 0;
            while (count-- > 0)
                len = (len << 8) | der[pos++];
            return len;
        }

        /// <summary>
        /// Escapes characters that have meaning in an LDAP filter value as a backslash plus two hex
        /// digits, so "a*b" becomes "a\2ab". All other characters, '=' included, are copied
        /// unchanged.
        /// </summary>
        static string _escapeFilterValue(string value)
        {
            System.Text.StringBuilder escaped = new System.Text.StringBuilder();
            foreach (char ch in value)
            {
                switch (ch)
                {
                    case '\\': escaped.Append("\\5c"); break;
                    case '*': escaped.Append("\\2a"); break;
                    case '(': escaped.Append("\\28"); break;
                    case ')': escaped.Append("\\29"); break;
                    case '\0': escaped.Append("\\00"); break;
                    default: escaped.Append(ch); break;
                }
            }
            return escaped.ToString();
        }

        /// <summary>
        /// Constructs for the LDAP lookup Context Object
        /// </summary>
        internal LdapLookupContext()
        {
            // Only the defaults are set here, so the required settings must be added before
            // Lookup.
            _initializeDefaults();
        }
        internal LdapLookupContext(Hashtable initialEnv)
        {
            // Defaults go in before the null check, and the given table then overrides them entry
            // by entry.
            _initializeDefaults();
            if (null == initialEnv)
            {
                throw new ArgumentException("initialEnv cannot be null");
            }
            AddSettings(initialEnv);
        }
        /// <summary>
        /// Adds connections properties for LDAP lookup context as value pairs in a Hashtable
        /// </summary>
        /// <param name="prop"></param>
        public void AddSettings(Hashtable prop)
        {
            if (null == prop)
            {
                throw new ArgumentException("prop table cannot be null");
            }
            // Each key replaces any existing entry by removing it first, since Hashtable.Add
            // throws on a duplicate key. Keys not in prop stay as they are.
            System.Collections.IEnumerator keys = prop.Keys.GetEnumerator();
            while (keys.MoveNext())
            {
                if (_settings.ContainsKey(keys.Current))
                {
                    _settings.Remove(keys.Current);
                }
                _settings.Add(keys.Current, prop[keys.Current]);
            }
        }

        /// <summary>
        /// Adds one individual LDAP lookupContext property.
        /// If the key exists in the existing set of properties, the existing entry gets replaced
        /// with the one specified in this method. 
        /// </summary>
        /// <param name="propName"></param>
        /// <param name="propValue"></param>
        /// <returns></returns>
        public object AddSettings(string propName, Object propValue)
        {
            if (null == propName || null == propValue)
            {
                throw new ArgumentException("propName or propValue cannot be null");
            }

            // Returns the value that was replaced, or null when the key was new.
            object retval = null;

            if (_settings.ContainsKey(propName))
            {
                retval = _settings[propName];
                _settings.Remove(propName);
            }
            _settings.Add(propName, propValue);
            return retval;
        }

        /// <summary>
        /// Returns a copy of the settings of the LDAP lookup context.
        /// It is important to note that this does not create a deep copy.
        /// </summary>
        public Hashtable Settings
        {
            get
            {
                // Adding or removing entries on the returned table leaves _settings alone. The
                // values themselves, such as an LdapLookupSSLParams object, are shared.
                return new Hashtable(_settings);
            }
        }


        /// <summary>
        /// Removes the specific LDAP lookup Context Property from the list of LDAP Lookup Context 
        /// properties if it exists
        /// </summary>
        /// <param name="propName"></param>
        /// <returns></returns>
        public object RemoveSettings(string propName)
        {
            // Returns the removed value, or null when the key was absent. Removing a default such
            // as the store name can make later Lookups fail in _initialize.
            object retval = null;
            if (null == propName)
            {
                throw new ArgumentException("propName cannot be null");
            }
            if (_settings.ContainsKey(propName))
            {
                retval = _settings[propName];
                _settings.Remove(propName);
            }
            return retval;
        }

        /// <summary>
        /// Return an object bound to specified name using the LDAP lookup context 
        /// </summary>
        /// <example>Context= new LDAPLookupContext();
        /// object=context.lookup("cn=cat");
        /// </example>
        /// <param name="name"></param>
        /// <returns></returns>
        public Object Lookup(string name)
        {
            object retval = null;
            // An empty attribute list asks the server for all user attributes, which includes
            // talmeroXMLData.
            string[] returnAttrs = new string[0];

            // A null name throws NullReferenceException rather than ArgumentException.
            if (null == name)
                throw new NullReferenceException("name cannot be null");

            // Settings are re-read and checked on every call, before any network work.
            _initialize();
            // The first call always creates and binds a connection.
            if (!_createdLdapConn)
            {
                _createLdapConnection();
                _createdLdapConn = true;
            }
            // Read from the application configuration, not from _settings. The comparison is
            // case-sensitive, so only a missing value or exactly "false" turns reuse off.
            _reuseLdapConn = System.Configuration.ConfigurationManager.AppSettings["reuse_ldap_conn"];

            if (null == _reuseLdapConn || (
                null != _reuseLdapConn
                && _reuseLdapConn.Equals("false")))
            {
                // With reuse off, every call binds a new connection; on the first call this is a
                // second bind right after the one above.
                _createLdapConnection();
            }

            // The name is escaped before it goes inside the filter, so a name such as "cn=cat"
            // becomes "(&(cn=cat)(objectClass=talmeroAdministeredObject))". The '=' is not escaped
            // and stays the attribute/value separator, while '*', '(' , ')', '\' and NUL cannot
            // widen or break the filter.
            string filter = "(&(" + _escapeFilterValue(name) + ")(objectClass=talmeroAdministeredObject))";
            // Subtree is the fallback, though _initialize already limits the scope to the two
            // handled values.
            System.DirectoryServices.Protocols.SearchScope scope = System.DirectoryServices.Protocols.SearchScope.Subtree;
            if (_searchScope.Equals("subtree"))
                scope = System.DirectoryServices.Protocols.SearchScope.Subtree;
            else if (_searchScope.Equals("onelevel"))
                scope = System.DirectoryServices.Protocols.SearchScope.OneLevel;

            try
            {
                SearchResponse response = null;
                SearchRequest request = null;
                try
                {
                    request = new SearchRequest(_basedn,
                        filter,
                        scope,
                        returnAttrs);

                }
                catch (System.Exception e)
                {
                    throw new NamingException(e.Message);
                }
                try
                {
                    // The search is sent synchronously on the bound connection. Any failure,
                    // including an unsuccessful LDAP result, arrives as an exception and becomes
                    // NamingException.
                    response = (System.DirectoryServices.Protocols.SearchResponse)_ldapConnection.SendRequest((DirectoryRequest)request);
                }
                catch (System.Exception e)
                {
                    throw new NamingException(e.Message);
                }

                // Strict UTF-8: no byte order mark is emitted, and invalid bytes throw instead of
                // being replaced.
                System.Text.UTF8Encoding enc = new System.Text.UTF8Encoding(false, true);
                if (null != response)
                {
                    if (null != response.Entries)
                    {
                        if (response.Entries.Count > 0)
                        {
                            foreach (SearchResultEntry se in response.Entries)
                            {
                                foreach (DirectoryAttribute attr in se.Attributes.Values)
                                {
                                    if (attr.Name.Equals("talmeroXMLData"))
                                    {
                                        // Every value of talmeroXMLData across all matching entries
                                        // is validated and converted, and only the last one
                                        // converted is returned.
                                        foreach (object obj in attr)
                                        {
                                            // Each value is decoded as UTF-8 and validated before
                                            // conversion, so a document that does not fit the DTD
                                            // is never turned into an object.
                                            string s = enc.GetString((byte[])obj);
                                            _validateXmlWithDTD(s);
                                            retval = _checkObjectTypeAndReturnObject(s);
                                        }
                                    }
                                }
                            }
                        }
                        else
                        {
                            // An entry that matches but has no talmeroXMLData attribute does not
                            // raise this. In that case the method returns null.
                            throw new NamingException("Object " + name + " not found");
                        }
                    }
                    else
                    {
                        throw new NamingException("SearchResponse Entry is null");
                    }
                }
                else
                {
                    throw new NamingException("SearchResponse was null ");
                }
            }
            catch (System.Exception e)
            {
                // Everything, including the NamingExceptions thrown above, is rewrapped, so only
                // the message of the failure survives.
                throw new NamingException(e.Message);
            }
            return retval;
        }

        /// <summary>
        /// Factory type codes chosen in _getConnectionFactoryObject. The three XA codes are used
        /// only to reject the element.
        /// </summary>
        private static int TIBEMS_CONNECTION_FACTORY = 0;
        private static int TIBEMS_QUEUE_CONNECTION_FACTORY = 1;
        private static int TIBEMS_TOPIC_CONNECTION_FACTORY = 2;
        private static int TIBEMS_XA_CONNECTION_FACTORY = 3;
        private static int TIBEMS_XA_QUEUE_CONNECTION_FACTORY = 4;
        private static int TIBEMS_XA_TOPIC_CONNECTION_FACTORY = 5;
    }
}
