using System;
using System.Collections;
using System.Runtime.Serialization;

namespace TIBCO.EMS
{
	/// <summary>
	///  A factory for XA connections, whose sessions take part in distributed (DTC)
	///  transactions. CreateConnection on it still gives ordinary connections.
	/// </summary>
	///	<seealso cref="TIBCO.EMS.ConnectionFactory"/>
	[Serializable]
	public class XAConnectionFactory : ConnectionFactory
	{
		public XAConnectionFactory()
			: base()
		{
		}

		public XAConnectionFactory(String serverUrl)
			: this(serverUrl, null, null)
		{
		}

		public XAConnectionFactory(String serverUrl, String clientId)
			: base(serverUrl, clientId)
		{
		}

		public XAConnectionFactory(String serverUrl, String clientId, Hashtable properties)
			: base(serverUrl, clientId, properties)
		{
		}

		protected XAConnectionFactory(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
		}

		/// <summary>
		/// Creates an XA connection. A client id is required, from the factory or the properties.
		/// </summary>
		public EMSDTCConnection CreateXAConnection(String userName, String password)
		{
			return (EMSDTCConnection)_CreateConnection(userName, password, true);
		}
	}
}
