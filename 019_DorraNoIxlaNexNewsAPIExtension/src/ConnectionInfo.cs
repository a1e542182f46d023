/*
 * Bundles the settings for opening a connection: application name and version, separate host and
 * port pairs for streaming and polling, whether a secure scheme is used, and session cookies as
 * one string. Every property has a public setter, so any holder of the object can change the
 * values given to the constructor.
 */
namespace DorraNo.IxlaNex.NewsAPI.Extension
{
    /// <summary>
    /// Represents the information needed to create a connection.
    /// </summary>
    public class ConnectionInfo
    {
        public ConnectionInfo(
            string appname,
            string appversion,
            string streamingHostName,
            string streamingPort,
            string pollingHostName,
            string pollingPort,
            bool secureProtocolScheme,
            string sessionCookies)
        {
            this.AppName = appname;
            this.AppVersion = appversion;
            this.StreamingHostName = streamingHostName;
            this.StreamingPort = streamingPort;
            this.PollingHostName = pollingHostName;
            this.PollingPort = pollingPort;
            this.SecureProtocolScheme = secureProtocolScheme;
            this.SessionCookies = sessionCookies;

            return;
        }

        public string AppName { get; set; }
        public string AppVersion { get; set; }
        public string StreamingHostName { get; set; }
        /// <summary>
        /// Ports are kept as strings, not numbers, so no range check happens here.
        /// </summary>
        public string StreamingPort { get; set; }
        public string PollingHostName { get; set; }
        public string PollingPort { get; set; }
        public bool SecureProtocolScheme { get; set; }
        public string SessionCookies { get; set; }
    }
}
