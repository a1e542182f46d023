using System;
using System.Collections;

namespace TIBCO.EMS
{
	/// <summary>
	/// A connection factory as the naming service describes it: which factory class, the directory
	/// entry, the server URL, the client id and the extra properties (SSL, metric, connect and
	/// reconnect attempts). ObjectFactory builds the federated factory from it.
	/// </summary>
	internal class ConnectionFactoryAttributes
	{
		private Type _factoryType = null;
		private string _entryName = null;
		private string _serverUrl = null;
		private string _clientID = null;
		private Hashtable _properties = null;

		internal ConnectionFactoryAttributes(Type factoryType, string entryName, string serverUrl,
			string clientID, Hashtable properties)
		{
			_factoryType = factoryType;
			_entryName = entryName;
			_serverUrl = serverUrl;
			_clientID = clientID;
			_properties = properties;
		}

		internal Type FactoryType { get { return _factoryType; } }
		internal string EntryName { get { return _entryName; } }
		internal string ServerUrl { get { return _serverUrl; } }
		internal string ClientID { get { return _clientID; } }
		/// <summary>May be null.</summary>
		internal Hashtable Properties { get { return _properties; } }
	}
}
