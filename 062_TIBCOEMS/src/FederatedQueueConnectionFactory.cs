/*
 * A queue connection factory that also carries a naming entry. The constructor builds contextName
 * from "$factories:" plus the JNDI name and keeps a copy of env. Name joins the reference URL base
 * taken from that copy with contextName.
 */
using System;
using System.Collections;
using System.ComponentModel;

namespace TIBCO.EMS
{
        /// <summary>
        /// This is interface for creating QueueConnection instances to the EMS server.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public class FederatedQueueConnectionFactory : QueueConnectionFactory
	{
		private Hashtable settings = null;
		private String contextName = null;

		internal FederatedQueueConnectionFactory(string jndiName, string url, string id, Hashtable properties, Hashtable env) : base (url, id, properties)
		{
			contextName = NamingUtil.Formalize("$factories:" + jndiName);

			// Hashtable(IDictionary) copies the entries, so later changes to the caller's env
			// table do not change what Name returns.
			settings = new Hashtable(env);
		}


		public string Name { get { return NamingUtil.GetReferenceURLBase(settings) + "/" + contextName; } }

	}
}
