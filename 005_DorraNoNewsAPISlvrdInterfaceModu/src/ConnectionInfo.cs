using System;
using System.Text;

namespace DorraNo.News.API.SlvrdInterfaceModule
{
    /// <summary>
    /// Connection details of the polling (slvrd) server. URIString is the login address the
    /// Authenticator asks; SessionData holds the "name=value;..." cookies sent with it.
    /// </summary>
    public class ConnectionInfo : IConnectionInfo
    {
        public ConnectionInfo(string appname, string appversion, string hostname, string port, string sessiondata)
        {
            AppName = appname;
            AppVersion = appversion;
            HostName = hostname;
            Port = port;
            SessionData = sessiondata;
        }

        public string AppName { get; set; }
        public string AppVersion { get; set; }
        public string HostName { get; set; }
        public string Port { get; set; }
        public string SessionData { get; set; }

        public bool SessionDataSpecified
        {
            get { return !string.IsNullOrEmpty(SessionData); }
        }

        public virtual string Scheme
        {
            get { return "http"; }
        }

        /// <summary>
        /// Built like the other slvrd commands: the port only when set, e.g.
        /// "http://news:8080/slvrd/login?app=ATP&amp;ver=1.0&amp;tick=...".
        /// </summary>
        public string URIString
        {
            get
            {
                StringBuilder url = new StringBuilder();
                url.Append(Scheme + "://");
                url.Append(HostName);
                if (!string.IsNullOrEmpty(Port))
                {
                    url.Append(":" + Port);
                }
                url.Append("/slvrd/login?");
                url.Append("app=" + Uri.EscapeDataString(AppName ?? string.Empty));
                url.Append("&ver=" + Uri.EscapeDataString(AppVersion ?? string.Empty));
                url.Append("&tick=" + DateTime.Now.Ticks.ToString());
                return url.ToString();
            }
        }
    }

    /// <summary>
    /// The same connection over https.
    /// </summary>
    public class SecureConnectionInfo : ConnectionInfo
    {
        public SecureConnectionInfo(string appname, string appversion, string hostname, string port, string sessiondata)
            : base(appname, appversion, hostname, port, sessiondata)
        {
        }

        public override string Scheme
        {
            get { return "https"; }
        }
    }
}
