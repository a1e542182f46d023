using System;
using System.Collections;
using System.Runtime.Serialization;

namespace TIBCO.EMS
{
	/// <summary>
	///  A client uses a <CODE>TopicConnectionFactory</CODE> object to create
	///  <CODE>TopicConnection</CODE> objects with an EMS server.
	/// </summary>
	///	<seealso cref="TIBCO.EMS.ConnectionFactory"/>
	[Serializable]
	public class TopicConnectionFactory : ConnectionFactory
	{
		public TopicConnectionFactory()
			: base()
		{
		}

		public TopicConnectionFactory(String serverUrl)
			: this(serverUrl, null, null)
		{
		}

		public TopicConnectionFactory(String serverUrl, String clientId)
			: base(serverUrl, clientId)
		{
		}

		public TopicConnectionFactory(String serverUrl, String clientId, Hashtable properties)
			: base(serverUrl, clientId, properties)
		{
		}

		protected TopicConnectionFactory(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
		}

		/// <summary>
		/// Creates a topic connection with the default user identity, initially stopped.
		/// </summary>
		public TopicConnection CreateTopicConnection()
		{
			return CreateTopicConnection(null, null);
		}

		public TopicConnection CreateTopicConnection(String userName, String password)
		{
			TopicConnection conn = (TopicConnection)_CreateConnection(userName, password);
			if (conn._traceTarget != 0)
				Trace.Write(conn._traceTarget, "{0} Create{1}Connection conn={2,1:d} {3}{4} UTC offset={5,1:d}", ToString(), "Topic", conn._connid,
					(userName != null ? "user=" : ""), (userName != null ? userName : ""), conn._UTCoffset);
			return conn;
		}
	}
}
