/*
 * String constants that name the elements, attributes and values of an XML configuration format
 * for connection factories. They cover general and security parameters, connect and reconnect
 * attempts, multicast, SSL settings and tracing. Each constant is a fixed string, so these names
 * must stay in step with the XML they are matched against.
 */
using System;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Security;

namespace TIBCO.EMS
{
	internal abstract class XMLConsts
	{
		internal const String TIBEMS_XML_CONFACT	= "connection-factory";
		internal const String TIBEMS_XML_NAME		= "name";
		internal const String TIBEMS_XML_GENPARAMS	= "general-parameters";
		internal const String TIBEMS_XML_SECPARAMS	= "security-parameters";
		internal const String TIBEMS_XML_URL		= "URL";
		internal const String TIBEMS_XML_CLIENTID	= "client-ID";
		internal const String TIBEMS_XML_DESTTYPE	= "destination-type";
		internal const String TIBEMS_XML_XA		= "XA";
		/// <summary>
		/// Holds the value "generic" and is kept under its current name.
		/// </summary>
		internal const String TIBEMX_XML_GENERIC	= "generic";
		/// <summary>
		/// Holds the value "enabled", one of a pair with TIBEMS_XML_DISABLED.
		/// </summary>
		internal const String TIBEMS_XML_ENABLED	= "enabled";
		internal const String TIBEMS_XML_DISABLED	= "disabled";
		internal const String TIBEMS_XML_PARAM		= "parameter";
		internal const String TIBEMS_XML_VALUE		= "value";
		internal const String TIBEMS_XML_VENDOR		= "vendor";
		internal const String TIBEMS_XML_USERNAME	= "username";
		internal const String TIBEMS_XML_METRIC		= "load-balance-metric";
		/// <summary>
		/// These three hold the names for the connect attempt count, delay and timeout. The
		/// reconnect constants below follow the same pattern.
		/// </summary>
		internal const String TIBEMS_XML_CONNATTEMPTS	= "connect-attempt-count";
		internal const String TIBEMS_XML_CONNDELAY	= "connect-attempt-delay";
		internal const String TIBEMS_XML_CONNATTEMPTTIMEOUT = "connect-attempt-timeout";
		internal const String TIBEMS_XML_RECONNATTEMPTS = "reconnect-attempt-count";
		internal const String TIBEMS_XML_RECONNDELAY	= "reconnect-attempt-delay";
		internal const String TIBEMS_XML_RECONNATTEMPTTIMEOUT = "reconnect-attempt-timeout";
		internal const String TIBEMS_XML_MULTICAST	= "multicast";
		internal const String TIBEMS_XML_MULTICAST_DAEMON = "multicast-daemon";
		/// <summary>
		/// The constants from here on hold SSL-related names: certificates, host verification,
		/// ciphers, renegotiation, identity, keys and trusted entries.
		/// </summary>
		internal const String TIBEMS_XML_SSLPARAMS	= "SSL-parameters";
		internal const String TIBEMS_XML_CERTS		= "certificates";
		internal const String TIBEMS_XML_CERT		= "certificate";
		internal const String TIBEMS_XML_VERIFYHOST	= "verify-host";
		internal const String TIBEMS_XML_VERIFYHNAME	= "verify-hostname";
		internal const String TIBEMS_XML_EXPECTHNAME	= "expected-hostname";
		internal const String TIBEMS_XML_CIPHERS	= "ciphers";
		internal const String TIBEMS_XML_RENEGSIZE	= "renegotiate-size";
		internal const String TIBEMS_XML_RENEGIVL	= "renegotiate-interval";
		internal const String TIBEMS_XML_CIDENTITY	= "client-identity";
		internal const String TIBEMS_XML_AUTHORITIES	= "authorities";
		internal const String TIBEMS_XML_PKEY		= "private-key";
		internal const String TIBEMS_XML_ENCODING	= "encoding";
		internal const String TIBEMS_XML_B64DATA	= "base64-data";
		internal const String TIBEMS_XML_FILE		= "file://";
		internal const String TIBEMS_XML_PASSWORD	= "password";
		internal const String TIBEMS_XML_ISSUER		= "issuer";
		internal const String TIBEMS_XML_TRUSTED	= "trusted";
		internal const String TIBEMS_XML_AUTHONLY	= "auth-only";
		internal const String TIBEMS_XML_TRACE		= "trace";
		internal const String TIBEMS_XML_DEBUG_TRACE	= "debug-trace";
	}
}
