using System;
using System.Collections;

namespace TIBCO.EMS
{
    /// <summary> The URL class represents a <i>Uniform Resource Locator</i> - a
    /// representation of the URL path given by an application connecting
    /// to TIBCO Enterprise Message Service<sup>TM</sup>.<p>
    /// This class is immutable; the values given when a URL instance is constructed
    /// cannot be modified.
    /// <p>
    /// URLs are the means by which a client application specifies which
    /// EMS server to connect to.
    /// <p>
    /// Internally, a URL contains a protocol name as well as a <i>name string</i>
    /// that specifies the destination of the protocol. For example, the URL
    /// <code>"tcp://localhost:7222"</code> has a protocol name of "tcp" and a
    /// name string having the value "localhost:7222".
    /// </summary>
    internal class URL
    {
        /* -------------------------------------------------------------------- */

        /// <summary> Returns the name of the given protocol number, or null if the
        /// protocol is unknown.</summary>
        public static System.String getProtocolName(int protocol)
        {
            // These numbers must match the ones Parse assigns. FullURL throws for any other value.
            switch (protocol)
            {
                case 1:
                    return "TCP";
                case 3:
                    return "HTTP";
                case 4:
                    return "HTTPS";
                case 2:
                    return "SSL";
                case 10:
                    return "tibjmsnaming";
            }
            return null;
        }

        /* -------------------------------------------------------------------- */

        private System.String url = null;
        private int           protocol = 0;
        private System.String host = null;
        private int           port = 0;

        /* -------------------------------------------------------------------- */

        public URL(){}

        //-------------------------------------

        public URL(System.String fullURL, int protocol, System.String host, 
                   int port)
        {
            this.url      = fullURL;
            this.protocol = protocol;
            this.host     = host;
            this.port     = port;
        }

        // -------------------------------------------------------------------

        public System.String FullURL
        {
            get
            {
                System.String res = getProtocolName(protocol);
                if (res == null)
                    throw new EMSException("Invalid protocol");
            
                res = res.ToLower();  // csharp urls are lowercase
                res = res + "://";
            
                res += host;
                res += ":";
                res += port;
            
                return res;
            }
        }

        // -------------------------------------------------------------------

        public System.String NamingURL
        {
            get
            {
                // Always uses the naming scheme, whatever the protocol, keeping the host and port.
                System.String res = "tibjmsnaming://" + host + ":" + port;

                return res;
            }
        }

        //--------------------------------------

        /// <summary> Returns original string from which this URL was constructed.
        /// <p>
        /// 
        /// 
        /// </summary>
        /// <returns> the original URL string</returns>
        public System.String Url
        {
            get
            {
                return url;
            }
        }


        // -------------------------------------------------------------------

        /// <summary> Returns the protocol of the URL.
        /// <P>
        /// 
        /// 
        /// </summary>
        /// <returns>    the protocol as an integer
        /// </returns>
        public int Protocol
        {
            get
            {
                return protocol;
            }
        }

        // -------------------------------------------------------------------

        /// <summary>Returns the server host name/IP of the URL.
        /// 
        /// </summary>
        /// <returns> the host name or IP associated with the URL
        /// </returns>
        public System.String Host
        {
            get
            {
                return host;
            }
        }

        // -------------------------------------------------------------------

        /// <summary>Returns the port number of the URL.
        /// 
        /// </summary>
        /// <returns> the port number associated with the URL
        /// </returns>
        public int Port
        {
            get
            {
                return port;
            }
        }

        // -------------------------------------------------------------------

        /// <summary>takes URL strings separated by "," and parses it into an array of url</summary>
        public static System.Collections.ArrayList ParseMultiple(System.String specs)
        {
            System.Collections.ArrayList v;
            
            if (specs == null)
                return null;

            v = new System.Collections.ArrayList();
            
            char[] seps = {','};
            System.String[] tokens = specs.Split(seps);
            
            foreach (System.String token in tokens)
            {
                System.String str = token.Trim();
                if (str.Length == 0)
                    continue;

                v.Add(Parse(str));
            }
            
            // Returns null, not an empty list, when no entry is left.
            if (v.Count == 0)
                return null;
            
            return v;
        }

        /// <summary> Parses a path to a destination into the appropriate URL structure.</summary>
        public static URL Parse(System.String path)
        {
            int    protocol;
            int    port;
            System.String host = null;
            System.String portStr = null;


            // A null path means the local default server. That default string is also what Url
            // returns afterwards.
            if (path == null)
                path = "tcp://localhost:7222"; // use default value


            /* Parse out protocol and drop it. */
            System.String s = path.ToLower();
            int n;
            // Matching uses a lowercased copy, but the remainder is cut from the original path, so
            // the host keeps its case.
            if (s.StartsWith("tcp://"))
            {
                protocol = 1;
                s = path.Substring(6, (path.Length) - (6));
            }
            else if (s.StartsWith("ssl://"))
            {
                protocol = 2;
                s = path.Substring(6, (path.Length) - (6));
            }
            else if (s.StartsWith("http://"))
            {
                protocol = 3;
                s = path.Substring(7, (path.Length) - (7));
            }
            else if (s.StartsWith("https://"))
            {
                protocol = 4;
                s = path.Substring(8, (path.Length) - (8));
            }
            else if (s.StartsWith("tibjmsnaming:"))
            {
                protocol = 10;
                // Skips 15 characters: "tibjmsnaming", the ':' and two slashes that are assumed
                // rather than checked.
                n = "tibjmsnaming".Length + 3;
                s = path.Substring(n, (path.Length) - (n));
            }
            else if (s.IndexOf("://") >= 0)
            {
                // Any other explicit scheme is refused. A string without "://" is taken as a plain
                // tcp host[:port].
                throw new EMSException("Invalid protocol specification");
            }
            else
            {
                protocol = 1;
                s = path;
            }

            System.String defaultserverport = "7222";

            if (s.Length == 0)
            {
                host = "localhost";
                portStr = defaultserverport;
            }
            else
            {
                /* NAME [: PORT ] */
                int i = s.IndexOf(':');
                if (i < 0)
                {
                    host = s;
                    portStr = defaultserverport;
                }
                else
                {
                    // The string is split at the first ':'. "srv:" and ":7222" are then rejected
                    // below as a missing port or a missing host.
                    host = s.Substring(0, (i) - (0));
                    portStr = s.Substring(i + 1, (s.Length) - (i + 1));
                }
                
                if ((host == System.String.Empty) || (host.Length == 0))
                {
                    throw new EMSException("Invalid or missing host name");
                }
                
                if ((portStr == System.String.Empty) || (portStr.Length == 0))
                {
                    throw new EMSException("Invalid or missing port number");
                }
            }
            
            try 
            {
                // A port that does not parse, is above 65535 or is 0 is rejected with one message.
                port = Int32.Parse(portStr);
                if (port > 65535)
                {
                    port = 0;
                }
            }
            catch (System.SystemException)
            {
                port = 0;
            }
            
            if (port == 0)
                throw new EMSException("Invalid port number");
            
            // Stores the path as given, so Url and ToString return it unchanged.
            return new URL(path, protocol, host, port);
        }

        // -------------------------------------------------------------------

        /// <summary> Returns the original URL string.
        /// 
        /// </summary>
        /// <returns> an empty string if the url is null or returns the string representation
        /// of the url
        /// </returns>
        public override System.String ToString()
        {
            if (url == null) 
            {
                return "";
            }
            
            return url;
        }
    }
}
