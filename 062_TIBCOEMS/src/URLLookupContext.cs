using System;

namespace TIBCO.EMS
{
    /// <summary> URLLookupContext is TIBCO EMS naming context that deals only
    /// with URL based lookup.
    /// 
    /// URL of JMS administrative objects are:
    ///
    /// tibjmsnaming://[user[:password]@]host-name:port-num
    ///
    /// where
    /// 
    ///	<i><b>host-name</b></i> is a valid URL name or IP address of the machine
    ///      on which the server is running.
    ///
    ///	<i><b>port-num</b></i> is the port number on which the server is listening.
    ///
    /// The URL of administrative object, be it a Connection Factory, a Destination or
    /// a user defined object, is the location where the object is
    /// stored.
    /// 
    /// </summary>
    internal class URLLookupContext:LookupContext
    {
  
        /// <summary>
        /// Separates the user from the password in the userinfo part. Only the first ':' counts, so
        /// a password may itself contain ':'.
        /// </summary>
        private const System.String USERINFO_SEPARATOR = ":";

        /// <summary>A URLLookupContext holds a LookupContext as an internal delegate, to which
        /// it delegates the bulk of the naming lookup duties.
        /// </summary>
        protected LookupContext root = null;
        
        // tibjmsnaming: scheme
        private System.String scheme = null; // "tibjmsnaming:"


        //--------------------------------------

        /// <summary>default construtor. </summary>
        public URLLookupContext()
        {
            _Create(null);
        }

        //--------------------------------------
        // Constructor and Destructor
        //--------------------------------------
        /// <summary>constructor - with a Hashtable of key, value pairs for the environment. </summary>
        public URLLookupContext(System.Collections.Hashtable env)
        {
            _Create(env);
	    }

	    private void _Create(System.Collections.Hashtable env)
	    {
            // Caller settings are applied before the scheme is set.
            if (env != null)
            {
                AddSettings(env);
            }

            // The scheme has no slashes, so Lookup's prefix test matches any "tibjmsnaming:" name.
            // The stricter format check happens in ParseURLIntoSettings.
            Scheme = "tibjmsnaming:";
	    }

        //--------------------------------------

        /// <summary> protected property holding the current scheme. </summary>
        protected System.String Scheme
        {
            set
            {
                scheme = value;
            }

	        get
	        {
	            return scheme;
	        }
        }

      
        //---------------------------------------

        /// <summary> Add a property-value to the context</summary>
        /// <param name="propName">property to add</param>
        /// <param name="propValue">value of property</param>
        /// <returns> the value that has been set</returns>
        public override System.Object AddSettings(System.String propName, System.Object propValue)
        {
            // Null and empty names are refused, but the value itself may be null.
            if ((propName == null) || propName.Length < 1)
                throw new System.ArgumentException("Environment variables must be named");


            settings.Add(propName, propValue);

            return propValue;
        }

        //---------------------------------------
    
        /// <summary> Removes a property from the context.</summary>
        /// <param name="propName">name of the property to remove from the context</param>
        /// <returns> the value of the property that has been removed.</returns>
        public override System.Object RemoveSettings(System.String propName)
        {
            System.Object obj = settings[propName];
            settings.Remove(propName);

            return obj;
        }

        //--------------------------------------

        /// <summary> Lookup an object for a given name</summary>
        /// <param name="name">name of the object to look up</param>
        /// <returns> the object that has been recovered.  If the object does not 
        /// exist, <CODE>null</CODE> is returned.  Returns an exception upon error.
        /// </returns>
         public override System.Object Lookup(System.String name)
        {
            System.String rname;
            
            if ((name == null) || name.Length < 1) {
                return new NamingException("Name to search is empty");
            }

            // Plain names go straight to root with the current settings. root is created once and
            // then reused, so the first kind of name looked up decides which LookupContext
            // constructor builds it.
            if (!name.StartsWith(scheme)) // no prefix, must be a plain name 
            {
                if (root == null)
                {
                    root = new LookupContext(settings);
                }
                
                return root.Lookup(name);
            }

            // Runs before root is created or reused. It stores the URL's server, port and
            // credentials into settings, and also into root if root already exists.
            rname = ParseURLIntoSettings(name);

            if (root == null)  // lazy creation
            {
                root = new LookupContext(settings, true);
            }

            return root.Lookup(rname);
        }

        //--------------------------------------
        /// <summary>use to look up the next context in the chain.</summary>
        /// <param name="name">the object to be looked up. </param>
        /// <returns>the object looked up.  If not found, returns null.  Returns an
        /// exception upon error.
        /// </returns>
        public virtual System.Object LookupLink(System.String name)
        {
            return Lookup(name);
        }

        //--------------------------------------
        /// <summary>close the context.</summary>
        internal override void  Close()
        {
            return ; // no connection to close
        }

        //--------------------------------------
        /// <summary>parse a very restricted subset of the RFC 2396 compatible URL
        /// (JNDI Specification, Version 1.2, Section 3, page 24-36)
        /// from '//' (second / ) to end of line. Note part of url-path (called
        /// context name) is also chopped off (from the first single forward slash) and returned as out param.
        /// </summary>
        /// <param name="url">      full url = SCHEME + URLPATH
        /// </param>
        /// <returns> context name part (all stuff after first SINGLE forward
        /// slash
        /// 
        /// </returns>
        /// <throws>  IllegalArumentException if format is bad. </throws>
        private System.String ParseURLIntoSettings(System.String url)
        {
            if (!url.StartsWith(URL_SCHEME_PREFIX))
            {
                throw new System.ArgumentException("invalid scheme name, must be: tibjmsnaming://");
            }
            
            System.String outPath = "";
            int beginIdx = URL_SCHEME_PREFIX.Length;

            // verify path
            int endIdx = url.IndexOf("/", beginIdx);
            // urlPath runs up to the first '/' after the prefix, so an '@' inside the object name
            // is not taken as userinfo.
            System.String urlPath = (endIdx < 0)?url.Substring(beginIdx):url.Substring(beginIdx, (endIdx) - (beginIdx));

            // see if the userinfo field is included
            int usrInfoSeparator = urlPath.IndexOf("@");
            if (usrInfoSeparator > 0)
            {
                System.String usrInfo = urlPath.Substring(0, (usrInfoSeparator) - (0));

                int securitySeparator = usrInfo.IndexOf(USERINFO_SEPARATOR);
                if (securitySeparator > 0)
                {
                    System.String user, pass;
                    user = usrInfo.Substring(0, (securitySeparator) - (0));
                    pass = usrInfo.Substring(securitySeparator + 1);

                    settings[SECURITY_PRINCIPAL] = user;
                    settings[SECURITY_CREDENTIALS] = pass;

                    if (root != null)
                    {
                        root.AddSettings(SECURITY_PRINCIPAL, user);
                        root.AddSettings(SECURITY_CREDENTIALS, pass);
                    }
                }
                else if (usrInfo.Length > 0)
                {
                    settings[SECURITY_PRINCIPAL] = usrInfo;
                    if (root != null)
                    {
                        root.AddSettings(SECURITY_PRINCIPAL, usrInfo);
                    }
                }
                else    // user info is empty
                {
                    throw new InvalidNameException("The URL " + url + " contains empty <userinfo> field");
                }

                // Moves past the userinfo and the '@', so hostPort starts at the host.
                beginIdx += (usrInfoSeparator + 1);
            }

            System.String hostPort = (endIdx < 0)?url.Substring(beginIdx):url.Substring(beginIdx, (endIdx) - (beginIdx));

            // check port
            int portIndex = hostPort.IndexOf(":");
            System.String host, port;
            // With no ':', the default port is used, and an empty host falls back to the default
            // server name. The port is kept as a string and is not validated here.
            if (portIndex < 0)
            {
                port = DEFAULT_SERVER_PORT.ToString();
                host = (hostPort.Length > 0)?hostPort:DEFAULT_SERVER_NAME;
            }
            else
            {
                port = hostPort.Substring(portIndex + 1);
                host = hostPort.Substring(0, (portIndex) - (0));
            }

            settings[SERVER_NAME] = host;
            settings[SERVER_PORT] = port;

            if (root != null)
            {
                root.AddSettings(SERVER_NAME, host);
                root.AddSettings(SERVER_PORT, port);
            }
            
            // retrieve the object name
            if ((endIdx > 0) && (endIdx < url.Length))
            {
                // Everything after the first '/' is the object name. A trailing '/' gives "", as
                // does a URL with no '/'.
                outPath = url.Substring(endIdx + 1);
            }
            
            return outPath;
        }
    }
}
