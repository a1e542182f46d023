using System;
using System.Collections;
using System.Runtime.Serialization;
using System.Security.Permissions;

namespace TIBCO.EMS
{
	/// <summary>
	///
	///  A client uses a  <CODE>QueueConnectionFactory</CODE> object to 
	///  create <CODE>QueueConnection</CODE> objects with a
	///  provider of EMS queue implementation.<para/>
	/// 
	///  <P>Administered objects are configured by a JMS administrator. 
	///  A connection factory contains a set of configuration values 
	///  that are specific to the factory's EMS provider.<para/>
	///
	///  If a factory is stored in the provider's Domain Server, a client can access 
	///  the Domain Server via TCP/IP. If a factory is stored in a file, a client must first 
	///  retrieve the file. The client will be able to get it directly 
	///  by accessing a file system, or indirectly via some object 
	///  retrieval protocol, such as HTTP or FTP.<para/>
	///
	///  General properties are taken from the System configuration file.
	///  Property names and the corresponding system configuration file parameters 
	///  are listed below:
	///  <ul>
	///  <li> Server URL (<tt>@TIBCO_EMS_server_URL</tt>).
	///  If not set, Server URL defaults to tcp://localhost:7222.
	///  <li> Init retry max (<tt>
	///  @TIBCO_EMS_client_init_retry_max</tt>).
	///  <li> Init retry interval (<tt>
	///  @TIBCO_EMS_client_init_retry_interval</tt>).
	///  <li> Init timeout (<tt>
	///  @TIBCO_EMS_client_init_timeout</tt>).
	///  <li> Reconnect attempt count (<tt>@TIBCO_EMS_client_reconnect_retry_max</tt>).
	///  <li> Reconnect attempt delay (<tt>@TIBCO_EMS_client_reconnect_retry_interval</tt>).
	///  <li> Reconnect attempt timeout (<tt>@TIBCO_EMS_client_reconnect_timeout</tt>).<para/>
	///  If not set, reconnect will not be attempted.	
	///  <li> Protocol heartbeat in milliseconds (<tt>@TIBCO_EMS_client_heartbeat_interval</tt>)
	///  <li> Client connection service retry interval in milliseconds (<tt>@TIBCO_EMS_client_connect_retry_interval</tt>)
	///  <li> Client connection service maximum retry attempts (<tt>@TIBCO_EMS_client_connect_retry_max</tt>)
	///  </ul>
	///
	///  A client program cannot rely on properties established in an 
	///  administered object. If the object is modified by an 
	///  administrator, the properties in the client's copy will 
	///  be different from the  properties in the Domain Server.<para/>
	///
	///  Although connection factory properties can be configured and stored in files, but
	///  we recommend using domain server to configure and store administered objects. 
	///  Since TIBCO Enterprise Message Service provides a .NET API to access the domain server, .NET applications
	///  are expected to create administered objects whenever possible, instead of using files.
	///
	/// <para>
	///  See also:   <code>TopicConnectionFactory</code>
	/// </para>
	/// </summary>
	///
	///	<seealso cref="TIBCO.EMS.TopicConnectionFactory"/>
	///	<seealso cref="TIBCO.EMS.ConnectionFactory"/>
	///
	[Serializable]
	public class QueueConnectionFactory : ConnectionFactory,
			ISerializable, ICloneable
	{
		/// Auto-generated serialization number.
		private const long serialVersionUID = 7564720648769698761L;

		///
		///<summary> 
		///  Construct a default queue connection factory.
		/// Server URL, reconnect attempt count, reconnect attempt delay, 
		/// reconnect attempt timeout, protocol heartbeat,
		/// and other parameters are retrieved from the
		/// .Net configuration file. 
		///</summary>
		///
		public QueueConnectionFactory()
			: base()
		{
		}

		///
		///<summary> 
		///  Constructs a <code>QueueConnectionFactory</code> with 
		///  server URL, retrieving other parameters
		/// from the .Net configuration file.
		///
		/// <P>If argument <code>serverUrl</code> is null, the value is taken from the 
		/// configuration file.</para>
		///</summary>	
		///
		///<param name="serverUrl"> - EMS server URL. </param>
		///
		public QueueConnectionFactory(String serverUrl)
			: this(serverUrl, null, null)
		{
		}

		///
		///<summary> 
		///  Constructs a <code>QueueConnectionFactory</code> with 
		///  server URL, and clientID,
		/// retrieving other parameters from the
		/// .Net configuration file. 
		///
		/// <P>If argument <code>severUrl</code> is null, the value is taken from the 
		/// configuration file.</para>
		///</summary>	
		///
		///<param name="serverUrl"> - EMS server URL. </param>
		///<param name="clientId"> - Passed to <code>Connection.SetClientID</code> function.</param>
		///
		public QueueConnectionFactory(String serverUrl, String clientId)
			: base(serverUrl, clientId)
		{
		}

		///
		///<summary> 
		///  Constructs a <code>QueueConnectionFactory</code> with 
		///  server URL, and clientID,
		/// retrieving other parameters from the
		/// .Net configuration file.
		///
		/// <P>If argument <code>serverUrl</code> is null, the value is taken from the 
		/// configuration file.</para>
		///</summary>	
		///	
		///<param name="serverUrl"> - EMS server URL. </param>
		///<param name="clientId"> - Passed to <code>Connection.SetClientID</code> function.</param>
		///<param name="properties"> - Custom properties.</param>		
		///
		public QueueConnectionFactory(String serverUrl, String clientId, Hashtable properties)
			: base(serverUrl, clientId, properties)
		{
		}


		///
		/// <summary>
		///  Clone the object. 
		///
		/// <P>Usually you would use a factory and not modify it. You can change a user factory 
		/// by setting user credentials, for example. To assure that the factories
		/// are not accidently changed and maybe reused by other threads, the methods 
		/// that changes this object place a lock on the factory, so you cannot
		/// create connections from a locked factory. If more than one factory is required,
		/// use cloning to make a copy.
		/// 
		/// </summary>
		/// <returns> Cloned object </returns>
		///
		override public Object Clone()
		{
			// The cast throws InvalidCastException unless the base clone has this same runtime
			// type. The copy can be used to create connections when this factory is locked by a
			// change to its settings.
			QueueConnectionFactory cloned = (QueueConnectionFactory)base.Clone();
			return cloned;
		}
		/// <summary>
		/// Constructor used in deserialization.
		/// </summary>
		///
		/// <param name="info">
		/// 		SerializationInfo object.
		///	</param>
		/// <param name="context">
		/// 		StreamingContext object.
		///	</param>
		protected QueueConnectionFactory(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
		}

		///
		///	<summary>
		///  This method creates a queue connection with the default user identity.
		///  The connection isinitially created in stopped mode. 
		///	</summary>
		///
		///	<returns>
		///  QueueConnection for the given EMS server
		///	</returns>
		///
		public QueueConnection CreateQueueConnection()
		{
			// Passing null for both user name and password creates the connection with the default
			// user identity. The cast throws InvalidCastException if the returned connection is
			// not a QueueConnection. The caller must start the connection, because it is created
			// stopped.
			QueueConnection conn = (QueueConnection)_CreateConnection(null, null);
			// Formatting runs only when the connection has a nonzero trace target, so untraced
			// connections skip building the message. {2,1:d} prints the id as a decimal at least
			// one character wide: id 5 gives "conn=5". {3}{4} are empty here, so no user part
			// appears.
			if (conn._traceTarget != 0)
				Trace.Write(conn._traceTarget, "{0} Create{1}Connection conn={2,1:d} {3}{4} UTC offset={5,1:d}", ToString(), "Queue", conn._connid, "", "", conn._UTCoffset);
			// The connection is returned stopped, so no messages are delivered until it is
			// started.
			return conn;			
		}


		///
		///	<summary>
		///  This method creates a queue connection with the specified user identity. The
		///  If <code>userName</code> is <code>null</code>, <code>password</code> argument has no 
		///  effect, and connection is created with default user identity.
		///  The connection is initially in stopped mode. 
		///	</summary>
		///
		///  <param name="userName"> The caller's user name.	</param>
		///  <param name="password">  The caller's password. </param>
		/// <returns>
		///   QueueConnection
		/// </returns>
		///
		public QueueConnection CreateQueueConnection(String userName, String password)
		{
			// Both credentials go to the base factory unchanged. The cast fails in the same way as
			// the parameterless overload if the result is not a QueueConnection.
			QueueConnection conn = (QueueConnection)_CreateConnection(userName, password);
			// The trace shares one template with the parameterless overload. Here {3} is "user="
			// and {4} is the user name, or "{not set}" when it is null. Braces inside an argument
			// are printed as-is, not parsed as a format item, so a null user gives "user={not
			// set}". The password is never written to the trace.
			if (conn._traceTarget != 0)
				Trace.Write(conn._traceTarget, "{0} Create{1}Connection conn={2,1:d} {3}{4} UTC offset={5,1:d}", ToString(), "Queue", conn._connid, "user=", ((userName != null) ? userName : "{not set}"), conn._UTCoffset);
			// The connection is returned stopped, as in the parameterless overload.
			return conn;
		}
	}
}
