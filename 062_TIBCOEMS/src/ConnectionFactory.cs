using System;
using System.Collections;
using System.Runtime.Serialization;

namespace TIBCO.EMS
{
	/// <summary>
	///  A client uses a <CODE>ConnectionFactory</CODE> object to create <CODE>Connection</CODE>
	///  objects with an EMS server. The factory holds the server URL (several URLs separated by
	///  commas for fault-tolerant pairs, or by '|' for load-balanced servers), the client id and
	///  the connection properties: connect and reconnect attempts and the SSL settings used for
	///  ssl:// URLs.
	///  <para>
	///  A factory can be changed by its setters; a change applies to connections created
	///  afterwards.
	///  </para>
	/// </summary>
	///	<seealso cref="TIBCO.EMS.QueueConnectionFactory"/>
	///	<seealso cref="TIBCO.EMS.TopicConnectionFactory"/>
	[Serializable]
	public class ConnectionFactory : CFImpl
	{
		/// <summary>
		/// A factory for the default server, tcp://localhost:7222.
		/// </summary>
		public ConnectionFactory()
			: base()
		{
		}

		public ConnectionFactory(String serverUrl)
			: this(serverUrl, null, null)
		{
		}

		public ConnectionFactory(String serverUrl, String clientId)
			: this(serverUrl, clientId, null)
		{
		}

		/// <param name="serverUrl"> - EMS server URL; null means the default server. </param>
		/// <param name="clientId"> - Client id given to every connection, or null. </param>
		/// <param name="properties"> - Connection properties; the table is copied. </param>
		public ConnectionFactory(String serverUrl, String clientId, Hashtable properties)
			: base(serverUrl, clientId, properties)
		{
		}

		protected ConnectionFactory(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
		}

		/// <summary>
		/// Creates a connection with the default user identity. The connection is created stopped.
		/// </summary>
		public Connection CreateConnection()
		{
			return CreateConnection(null, null);
		}

		/// <summary>
		/// Creates a connection with the given user identity, trying the factory's URLs in turn.
		/// The connection is created stopped.
		/// </summary>
		/// <exception cref="EMSException">No server at the URL could be connected to.</exception>
		public Connection CreateConnection(String userName, String password)
		{
			Connection conn = _CreateConnection(userName, password);
			if (conn._traceTarget != 0)
				Trace.Write(conn._traceTarget, "{0} Create{1}Connection conn={2,1:d} {3}{4} UTC offset={5,1:d}", ToString(), "", conn._connid,
					(userName != null ? "user=" : ""), (userName != null ? userName : ""), conn._UTCoffset);
			return conn;
		}

		/// <summary>
		/// Sets the server URL. The address list worked out from the previous URL is dropped.
		/// </summary>
		public void SetServerUrl(String serverUrl)
		{
			lock (_lock)
			{
				_url = (serverUrl != null) ? serverUrl : Const._DEFAULT_BROKER;
				_urlStrings = null;
				_currentUrl = null;
			}
		}

		private void _SetProperty(String name, Object value)
		{
			lock (_lock)
			{
				if (_properties == null)
					_properties = new Hashtable();
				_properties[name] = value;
			}
		}

		/// <summary>
		/// How many times a connection tries to reconnect after it has lost its server.
		/// </summary>
		public void SetReconnAttemptCount(int attempts)
		{
			_SetProperty(Tibems.FACTORY_RECONNECT_ATTEMPT_COUNT, attempts);
		}

		/// <summary>
		/// Delay in milliseconds between reconnect attempts.
		/// </summary>
		public void SetReconnAttemptDelay(int delay)
		{
			_SetProperty(Tibems.FACTORY_RECONNECT_ATTEMPT_DELAY, delay);
		}

		/// <summary>
		/// Traces the SSL handshake of this factory's connections to standard error.
		/// </summary>
		public void SetSSLTrace(bool trace)
		{
			_SetProperty(EMSSSL.TRACE, trace);
		}

		/// <summary>
		/// The name the server certificate must carry.
		/// </summary>
		public void SetTargetHostName(String hostName)
		{
			_SetProperty(EMSSSL.TARGET_HOST_NAME, hostName);
		}

		/// <summary>
		/// Where this factory's SSL connections take their certificates from. The store info must
		/// match the type, as for EMSSSL.SetCertificateStoreType.
		/// </summary>
		public void SetCertificateStoreType(EMSSSLStoreType type, Object storeInfo)
		{
			if (type == EMSSSLStoreType.EMSSSL_STORE_TYPE_FILE)
			{
				if (!(storeInfo is EMSSSLFileStoreInfo))
					throw new EMSException("invalid store info for store type file");
			}
			else if (type == EMSSSLStoreType.EMSSSL_STORE_TYPE_SYSTEM)
			{
				if (!(storeInfo is EMSSSLSystemStoreInfo))
					throw new EMSException("invalid store info for store type system");
			}
			else
			{
				throw new EMSException("unknown store type " + type);
			}
			lock (_lock)
			{
				_SetProperty(EMSSSL.STORE_TYPE, type);
				_SetProperty(EMSSSL.STORE_INFO, storeInfo);
			}
		}
	}
}
