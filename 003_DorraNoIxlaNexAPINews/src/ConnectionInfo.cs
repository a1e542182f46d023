/*
 * Holds the settings for reaching a server: target host and port, login credentials with an
 * optional new password, application name and version, session cookie, and an optional HTTP proxy
 * host, port and credentials. The two shorter constructors chain into the full one. They fix the
 * ConnectionMethod and fill the omitted proxy strings with empty strings. Every field is a
 * read-write property with no checks, and Clone makes a field-by-field copy.
 */
using System;

namespace DorraNo.IxlaNex.API.News
{
    public class ConnectionInfo : ICloneable
    {
        /// <summary>
        /// Direct connection, with all four proxy strings set to empty.
        /// </summary>
        public ConnectionInfo(string servername, string serverport,
                              string username, string password, string newpassword,
                              string appname, string appversion, string sessionCookie)
            : this(servername, serverport, username, password, newpassword,
                      appname, appversion, "", "", "", "", ConnectionMethod.Direct, sessionCookie)
        {}

        /// <summary>
        /// HTTP proxy without a proxy login. The proxy user name and password are empty, and
        /// HttpProxyConnector treats that as no Proxy-Authorization header.
        /// </summary>
        public ConnectionInfo(string servername, string serverport,
                              string username, string password, string newpassword,
                              string appname, string appversion, 
                              string proxyservername, string proxyserverport, string sessionCookie)
            : this(servername, serverport, username, password, newpassword,
                      appname, appversion, 
                      proxyservername, proxyserverport, "", "", ConnectionMethod.HttpProxy, sessionCookie)
        { }

        /// <summary>
        /// Stores every argument as given without checks, so null or empty strings pass straight
        /// through to the connectors.
        /// </summary>
        public ConnectionInfo(string servername, string serverport,
                              string username, string password, string newpassword,
                              string appname, string appversion, 
                              string proxyservername, string proxyserverport, 
                              string proxyusername, string proxypassword, ConnectionMethod method, string sessionCookie)
        {
            m_ServerName = servername;
            m_ServerPort = serverport;
            m_UserName = username;
            m_Password = password;
            m_ProxyServerName = proxyservername;
            m_ProxyServerPort = proxyserverport;
            m_ProxyUserName = proxyusername;
            m_ProxyPassword = proxypassword;
            m_CxnMethod = method;
            m_SessionCookie = sessionCookie;
            m_AppName = appname;
            m_AppVersion = appversion;
            m_NewPassword = newpassword;
        }

        public string ServerName
        {
            get { return m_ServerName;}
            set { m_ServerName = value; }
        }

        /// <summary>
        /// Kept as text; HttpProxyConnector writes it into the CONNECT line unchanged.
        /// </summary>
        public string ServerPort
        {
            get { return m_ServerPort; }
            set { m_ServerPort = value; }
        }

        public string UserName
        {
            get { return m_UserName; }
            set { m_UserName = value; }
        }

        public string Password
        {
            get { return m_Password; }
            set { m_Password = value; }
        }

        public string ProxyServerName
        {
            get { return m_ProxyServerName; }
            set { m_ProxyServerName = value; }
        }

        /// <summary>
        /// Kept as text; HttpProxyConnector parses it with Int32.Parse inside a try, so a
        /// non-numeric value yields no proxy endpoint.
        /// </summary>
        public string ProxyServerPort
        {
            get { return m_ProxyServerPort; }
            set { m_ProxyServerPort = value; }
        }

        public string ProxyUserName
        {
            get { return m_ProxyUserName; }
            set { m_ProxyUserName = value; }
        }

        public string ProxyPassword
        {
            get { return m_ProxyPassword; }
            set { m_ProxyPassword = value; }
        }

        /// <summary>
        /// The shorter constructors set this to Direct or HttpProxy, while the setter accepts any
        /// value.
        /// </summary>
        public ConnectionMethod CxnMethod
        {
            get { return m_CxnMethod; }
            set { m_CxnMethod = value; }
        }

        public string AppName
        {
            get { return m_AppName; }
            set { m_AppName = value; }
        }

        public string AppVersion
        {
            get { return m_AppVersion; }
            set { m_AppVersion = value; }
        }

        public string NewPassword
        {
            get { return m_NewPassword; }
            set { m_NewPassword = value; }
        }
        public string SessionCookie
        {
            get { return m_SessionCookie; }
            set { m_SessionCookie = value; }
        }


        #region ICloneable Members

        /// <summary>
        /// MemberwiseClone copies each field. Every field but the enum is a string, which cannot
        /// change in place, so setting a property on the copy leaves the original untouched.
        /// </summary>
        public object Clone()
        {
            return this.MemberwiseClone();
        }

        #endregion

        #region private data members

        private string m_ServerName;
        private string m_ServerPort;
        private string m_UserName;
        private string m_Password;
        private ConnectionMethod m_CxnMethod;
        private string m_ProxyServerName;
        private string m_ProxyServerPort;
        private string m_ProxyUserName;
        private string m_ProxyPassword;
        private string m_SessionCookie;
        private string m_AppName;
        private string m_AppVersion;
        private string m_NewPassword;
        #endregion
    }
}
