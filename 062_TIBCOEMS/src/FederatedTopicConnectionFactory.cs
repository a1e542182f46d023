using System.Collections;

using TIBCO.EMS;

namespace TIBCO.EMS
{
    /// <summary>
    /// <P>The <CODE>TopicConnectionFactory</CODE> is an administered object
    /// used to create <CODE>TopicConnection</CODE> objects.
    /// <P>Administrators administer <CODE>TopicConnectionFactory</CODE> objects
    /// in a JNDI namespace.  Users look them up, then use them to create
    /// <CODE>TopicConnection <CODE>objects.
    /// </summary>
    ///
    [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
    public class FederatedTopicConnectionFactory : TopicConnectionFactory
    {
        private Hashtable settings = null;
	private string contextName = null;

        /// <summary>
        /// <P>Constructs an instance of <CODE>FederatedTopicConnectionFactory</CODE>
        /// based on a server URL.
        /// <P>A server URL is a string that starts with the scheme <LI><CODE>tcp</CODE>
        /// <LI><CODE>ssl</CODE> appended with the host name and port separated by a colon, which
        /// in case of <LI><CODE>ssl</CODE> could be followed by a question mark
        /// followed by a list of SSL parameters.
        /// <P>Example URL strings:
        /// <P>tcp://host:7221
        /// <P>ssl://host:7322?ssl_trace=1;ssl_password=password;ssl_issuer=data
        /// <P>For more ssl parameter details, please refer to the
        /// <I>&quot;TIBCO Enterprise Message Service User's Guide&quot;</I>.
        /// </summary>
        /// <param name="jndiName"> The jndi name to be used as key when registering the factory in the naming service.
        /// </param>
        /// <param name="url"> Server URL associated with this connection factory.
        /// </param>
        internal FederatedTopicConnectionFactory(string jndiName, string url, string id, Hashtable properties, Hashtable env) : base(url, id, properties)
        {
	    // Key under which the factory sits in the federated naming context.
	    contextName = NamingUtil.Formalize("$factories:" + jndiName);
	    // Copied so later changes to the caller's environment table do not affect Name.
	    settings = new Hashtable(env);
        }


        /// <summary>
        /// return the url and the federated context 
        /// used to lookup in the rendezvous Active Directory.
        /// </summary>

        public string Name
        {
            get {
                // Built on every read from the stored environment and the context name.
                return (NamingUtil.GetReferenceURLBase(settings)
	                + "/" + contextName);
            }
        }
    }
}
