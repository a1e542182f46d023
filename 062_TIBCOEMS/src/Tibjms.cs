using System;
using System.Runtime.InteropServices;
using System.Collections;
using System.Text;
using System.Diagnostics;
using System.IO;

namespace TIBCO.EMS
{
    internal class SelectorToken
    {
        internal   int 				Position   = 0;
        internal   SelectorTok 		Type       = SelectorTok.TOK_ZERO;
        internal   int 				Flags      = 0;
        internal   SelectorOperand	OperandType= SelectorOperand.OPERAND_UNKNOWN;
        internal   SelectorName		PropertyId = default(SelectorName);
        internal   Object 			Value      = null;
        /// <summary>
        /// -1 means no escape character. A value of 0 or more indexes a character of Value, which
        /// must then be a string; it is read only for TOK_STRING tokens.
        /// </summary>
        internal   int				EscapeIndex= -1;


        internal SelectorToken(SelectorTok type)
        {
            Type = type;
        }

        internal SelectorToken(int position, SelectorTok type)
        {
            Position = position;
            Type = type;
        }


        internal SelectorToken(SelectorTok type, Object val)
        {
            Type = type;
            Value = val;
        }

        internal SelectorToken(int position, SelectorTok type, Object val)
        {
            Position = position;
            Type = type;
            Value = val;
        }

        internal SelectorToken(SelectorTok type, Object val, int flags)
        {
            Type = type;
            Value = val;
            Flags = flags;
        }

        internal SelectorToken(int position, SelectorTok type, Object val, int flags)
        {
            Position = position;
            Type = type;
            Value = val;
            Flags = flags;
        }

        /// <summary>
        /// Short form for diagnostics: the value when present, otherwise the name of the token
        /// type.
        /// </summary>
        public override string ToString()
        {
            string sb;

            if (Value == null)
                sb = Selector.GetTypeName(Type);
            else
                sb = "" + Value;

            // The escape character is appended only for TOK_STRING. The cast needs Value to be a
            // non-null string with EscapeIndex inside it; for example, value "a_%" with
            // EscapeIndex 1 prints "a_% ESCAPE=[_]".
            if (  (Type == SelectorTok.TOK_STRING)
                &&(EscapeIndex >= 0))
            {
                sb = sb + " ESCAPE=["+ ((string)Value)[EscapeIndex] +"]";
            }

            return sb;
        }

        /// <summary>
        /// Verbose form that always names the type, then adds the value if present and the flags if
        /// nonzero.
        /// </summary>
        internal string ToStringEx()
        {
            string sb;

            sb = "Token: type="+Selector.GetTypeName(Type);

            if (Value != null)
                sb = sb + "  value=" + Value;

            // Zero flags are left out of the text.
            if (Flags != 0)
                sb = sb + "  flags=" + Flags;

            if ((Type == SelectorTok.TOK_STRING) && (EscapeIndex >= 0))
            {
                sb = sb + " ESCAPE=["+ ((string)Value)[EscapeIndex] +"]";
            }

            return sb;
        }
    }

    /// <summary>
    /// Represents a temporary topic.
    /// </summary>
    ///
    /// <seealso cref="Destination"/>
    /// <seealso cref="Topic"/>
    /// <seealso cref="Connection.CreateTemporaryTopic"/>
    public class TemporaryTopic : Topic, ITemporaryDestination
    {
        /// <summary>
        /// These fields are excluded from serialization. A deserialized instance has a null
        /// connection, session id 0, is not closed and has a count of zero; it keeps only the
        /// address passed to the base Topic.
        /// </summary>
        [NonSerialized]
        internal Connection _connection = null;
        [NonSerialized]
        internal long _sessid = 0;
        [NonSerialized]
        internal bool _closed = false;
        [NonSerialized]
        private int _refcount = 0;

        /// <summary>
        /// Bound to the connection and session id that created it; Delete goes through this
        /// connection.
        /// </summary>
        internal TemporaryTopic(Connection connection, long sessionID, string address) : base(address)
        {
            this._connection = connection;
            this._sessid = sessionID;
        }

        /// <summary>
        /// Creates a copy of the topic object.
        /// </summary>
        ///
        ///<returns>
        /// A copy of the topic object.
        ///</returns>
        public override Object Clone()
        {
            // Cloning always throws. Each temporary topic therefore stays a single object whose
            // closed flag is shared by Delete and IsClosed.
            throw
                new NotSupportedException();
        }

        /// <summary>
        /// Deletes the topic object.
        /// </summary>
        ///
        /// <remarks>
        /// <para>
        /// Note: The topic name object is not allocated again after calling delete.
        /// </para>
        /// </remarks>
        ///
        /// <exception cref="EMSException">
        /// If the topic being deleted is being referenced by existing producers an exception
        /// is thrown. The application has to close all producers before deleting it.
        /// </exception>
        public void Delete()
        {
            // All state here is guarded by lock(this), the same monitor that IsClosed, RefCount
            // and the count methods use.
            lock(this)
            {
                // Delete can be called repeatedly. After the first successful call, later calls
                // return without reaching the connection.
                if (_closed)
                    return;

                // The connection is asked first. If _DestroyTempDest throws, _closed stays false
                // and the count is unchanged, so Delete can be called again.
                _connection._DestroyTempDest(this);
                // The count is forced to zero whatever it was; for example, 3 open consumers still
                // leave RefCount at 0 after Delete.
                _refcount = 0;
                _closed = true;
            }
        }

        /// <summary>
        /// Gets the status if a temporary topic object has been closed.
        /// </summary>
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        public bool IsClosed
        {
            get
            {
                lock(this)
                {
                    return _closed;
                }
            }
        }

        /// <summary>
        /// Gets current count of Consumers and Browsers subscribed to this temporary topic object.
        /// </summary>
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        public int RefCount
        {
            get
            {
                lock(this)
                {
                    return _refcount;
                }
            }
        }

        /// <summary>
        /// Increases the count of Consumers and Browsers subscribed to this temporary topic (eg: reset).
        /// </summary>
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        public void _AddRefCount()
        {
            lock(this)
            {
                _refcount++;
            }
        }

        /// <summary>
        /// Reduce the count of consumers and browsers subscribed to this temporary topic (eg: close).
        /// </summary>
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        public void _SubtractRefCount()
        {
            lock(this)
            {
                // The count is decremented as is, with no floor, so its value is meaningful only
                // while calls stay paired with _AddRefCount.
                _refcount--;
            }
        }
    }


    internal class MRD
    {
        internal       int    fc_msgs = 0;
        internal       int    fc_bytes = 0;
        internal       long   fc_time = 0;
    }


    /// <summary>
    /// Topic session provides methods for creating Topic Consumers and Publishers.
    /// </summary>
    /// <seealso cref="Session"/>
    /// <seealso cref="TopicPublisher"/>
    /// <seealso cref="TopicSubscriber"/>
    public class TopicSession : Session
    {
        internal TopicSession(Connection connection, long sessid, SessionMode acknowledgeMode, bool _explicit,
            bool transacted)
            : base(connection, sessid, acknowledgeMode, _explicit, transacted)
        { }

        /// <summary>
        /// Creates a consumer object for the given topic.
        /// </summary>
        ///
        /// <remarks>
        /// A consumer is an object for receiving messages on the specified topic using either the
        /// Receive methods.
        /// </remarks>
        ///
        /// <param name="topic">
        /// A topic object.
        /// </param>
        ///
        /// <returns>
        /// The Topic Subscriber object.
        /// </returns>
        ///
        /// <exception cref="EMSException">
        /// If the operation fails because of an internal error.
        /// </exception>
        public TopicSubscriber CreateSubscriber(Topic topic)
        {
            if (topic == null)
            {
                throw new InvalidDestinationException("Invalid topic");
            }
            // A null topic is rejected first with InvalidDestinationException. The cast relies on
            // _CreateConsumer building the type named by its last argument.
            TopicSubscriber _sub = (TopicSubscriber)_CreateConsumer(topic, /* handler */ null, /* selector */ null, /* noLocal */ false, "TopicSubscriber");

            return _sub;
        }

        /// <summary>
        /// Creates a consumer for the given topic with the message selector.
        /// </summary>
        ///
        /// <remarks>
        /// A Consumer Object is an object for receiving messages on the specified topic using either
        /// the Receive methods.
        /// </remarks>
        ///
        /// <param name="topic">
        /// A topic object.
        /// </param>
        ///
        /// <param name="messageSelector">
        /// A filter expression.
        /// </param>
        ///
        /// <param name="noLocal">
        /// If it is true, it will not receive own messages.
        /// </param>
        ///
        /// <returns>
        /// The Topic Subscriber object.
        /// </returns>
        ///
        /// <exception cref="EMSException">
        /// If the operation fails because of an internal error.
        /// </exception>
        public TopicSubscriber CreateSubscriber(Topic topic, string messageSelector, bool noLocal)
        {
            if (topic == null)
            {
                throw new InvalidDestinationException("Invalid topic");
            }
            TopicSubscriber _sub = (TopicSubscriber)_CreateConsumer(topic, /* handler */ null, messageSelector, noLocal, "TopicSubscriber");

            return _sub;
        }

        /// <summary>
        /// Creates a publisher for the given topic.
        /// </summary>
        ///
        /// <remarks>
        /// A Publisher object is an object for sending messages for the specified topic using
        /// the Publish methods.
        /// </remarks>
        ///
        /// <param name="topic">
        /// A topic object.
        /// </param>
        ///
        /// <returns>
        /// The Topic Publisher object.
        /// </returns>
        ///
        /// <exception cref="EMSException">
        /// If the operation fails because of an internal error.
        /// </exception>
        public TopicPublisher CreatePublisher(Topic topic)
        {
            // Unlike CreateSubscriber, the topic is passed on without a null check, so handling of
            // null is left to _CreateProducer.
            TopicPublisher _pub = (TopicPublisher)_CreateProducer(topic);

            return _pub;
        }
    }

    /// <summary>
    /// Session whose sends and synchronous receives run inside the ambient transaction. Its
    /// enlistment state is guarded by _sessionLock, which is also the monitor for the wait in
    /// checkEnlistmentAndAmbientTxn.
    /// </summary>
    public class EMSDTCSession : XASession {
		/// <summary>
		/// State of the session's single enlistment. TXN_INACTIVE means free to enlist in the next
		/// ambient transaction; TXN_ACTIVE means enlisted. In this class TXN_INPROGRESS is set only
		/// through setTxnState, and callers under another transaction keep waiting through it.
		/// </summary>
		internal const int TXN_INACTIVE	  = 1;
		internal const int TXN_ACTIVE	  = 2;
		internal const int TXN_INPROGRESS = 3;

		internal EMSDTCResource m_emsDTCResource = null;
		internal EMSResourceEnlistment m_resourceEnlistment = null;
		
		private string m_enlistedTxnId = null;
		private int m_txnState = TXN_INACTIVE;

		/// <summary>
		/// One EMSDTCResource lasts for the session's lifetime. Each enlistment builds a new
		/// EMSResourceEnlistment around that same resource.
		/// </summary>
		internal EMSDTCSession(Connection connection, long sessid): base(connection, sessid) {
			m_emsDTCResource = new EMSDTCResource(this);
		}

		internal EMSDTCResource GetEMSDTCResource() { return m_emsDTCResource; }
	    
		internal void EnlistInDTCTransaction(System.Transactions.Transaction txn) {
			// Replaces the previous enlistment object; only the latest one is kept.
			m_resourceEnlistment = createEnlistmentObject();
			m_resourceEnlistment.enlistDurable(txn);
		}

		internal EMSResourceEnlistment createEnlistmentObject() {
			EMSResourceEnlistment enlistment = null;
			enlistment = new EMSResourceEnlistment (m_emsDTCResource, this);
			return enlistment;
		}

		/// <summary>
		/// Runs before every publish and synchronous receive. It requires an ambient
		/// System.Transactions transaction and ties the session to it on first use. The session
		/// serves one ambient transaction at a time. A call under a different transaction blocks
		/// until the current one is cleared. A call under the same transaction goes ahead without
		/// enlisting again.
		/// </summary>
		internal void checkEnlistmentAndAmbientTxn () {
			int txnState = 0;
			string localTxnId = null;
			string enlistedTxnId = null;
			// Transaction.Current belongs to the calling context, so it is read before taking the
			// lock. Two threads using this session can bring different transactions.
			System.Transactions.Transaction txn = System.Transactions.Transaction.Current;
			if (txn == null) throw new IllegalStateException("No ambient transaction for EMSDTCSession");

			// Transactions are matched by their LocalIdentifier string; equal strings are treated
			// as the same transaction.
			localTxnId = txn.TransactionInformation.LocalIdentifier;
			
			lock(_sessionLock)
			{
				txnState = m_txnState;
				enlistedTxnId = m_enlistedTxnId;
				// Only a caller under a different, still recorded transaction waits. When the ids
				// match, txnState keeps the value read above, normally TXN_ACTIVE after an earlier
				// enlistment, so the enlist block below is skipped.
				if (enlistedTxnId != null && !(enlistedTxnId.Equals(localTxnId))) {
					// need to wait
					if (_connection._traceTarget != 0)
						Trace.Write(_connection._traceTarget, 
									"Waiting in conn = {0} sess = {1} for txn = [{2}] to complete", 
									_connection._connid, _sessid, enlistedTxnId);
					// Monitor.Wait releases _sessionLock while waiting and takes it back before
					// returning, so clearEnlistment can run in the meantime. The timeout bounds
					// only a single wait. When it expires the loop just checks again, so waiting
					// ends only when the state becomes TXN_INACTIVE or the throw below fires.
					while (m_txnState != TXN_INACTIVE) {
						System.Threading.Monitor.Wait(_sessionLock, Tibemsx.MSDTCTxnWaitTimeout);

						// After clearEnlistment's PulseAll every waiter wakes. Only the first to
						// get the lock back still sees TXN_INACTIVE; it leaves the loop and
						// enlists. The others then see TXN_ACTIVE here and throw, so each release
						// hands the session to at most one waiting transaction.
						if (m_txnState == TXN_ACTIVE) throw new IllegalStateException("session already part of another ambient txn");
					
					}

					txnState = m_txnState;
					// Reached only after the loop has seen TXN_INACTIVE under the lock, so this
					// check only confirms the value read after the last wait.
					if (txnState != TXN_INACTIVE) throw new IllegalStateException("Internal Error: txn state = " + txnState);
				}

				// Enlisting happens only from TXN_INACTIVE. With a null recorded id and any other
				// state, nothing is enlisted and the call goes on.
				if (txnState == TXN_INACTIVE) {
					// The id is recorded before enlisting. The state becomes TXN_ACTIVE only after
					// enlistDurable returns without throwing.
					m_enlistedTxnId = txn.TransactionInformation.LocalIdentifier;
					EnlistInDTCTransaction(txn);
					m_txnState = TXN_ACTIVE;
				}
			}
		}
		
		/// <summary>
		/// Returns the session to the unenlisted state and wakes every thread waiting in
		/// checkEnlistmentAndAmbientTxn. The old id is captured only for the trace line.
		/// </summary>
		internal void clearEnlistment() {
			string enlistedTxnId = null;
			lock(_sessionLock) {
				enlistedTxnId = m_enlistedTxnId;
				m_enlistedTxnId = null;
				m_txnState = TXN_INACTIVE;
				if (_connection._traceTarget != 0)
					Trace.Write(_connection._traceTarget, 
								"Notifying conn = {0} sess = {1} of txn = [{2}] complete", 
								_connection._connid, _sessid, enlistedTxnId);
				// PulseAll rather than Pulse, because several callers of this session may be
				// waiting, each under its own transaction, and every one must check the state
				// again.
				System.Threading.Monitor.PulseAll(_sessionLock);
			}
		}
		
		/// <summary>
		/// Changes the state under the same lock but sends no pulse. Waiters see the new value only
		/// at their next timeout or the next clearEnlistment. TXN_INPROGRESS keeps them waiting;
		/// TXN_ACTIVE makes them throw when they wake.
		/// </summary>
		internal void setTxnState(int state) {
			lock(_sessionLock) {
				m_txnState = state;
			}
		}
	    
		/// <summary>
		/// The enlistment check runs before the base send, so a publish with no ambient transaction
		/// throws IllegalStateException and sends nothing.
		/// </summary>
		internal override void _Publish(MessageProducer producer, Message message, long currentTime)
		{
			checkEnlistmentAndAmbientTxn ();
			base._Publish(producer, message, currentTime);
		}
	    
		/// <summary>
		/// The same check runs before receiving, so a receive also needs an ambient transaction and
		/// is tied to it.
		/// </summary>
		internal override Message _Receive(MessageConsumer consumer, long timeout)
		{
			checkEnlistmentAndAmbientTxn ();
			return base._Receive(consumer, timeout);
		}
	    
		/// <summary>
		/// Asynchronous delivery is refused. Consumers on this session can only use synchronous
		/// receive, which is the path that runs the ambient-transaction check.
		/// </summary>
		internal override void _SetListener(MessageConsumer consumer, IMessageListener listener)
		{
			throw new IllegalStateException("Cannot register MessageListener:  Async receive is not allowed for EMSDTCSession consumer");
		}
	    
		internal override int _SetHandler(MessageConsumer consumer, EMSMessageHandler handler, bool toAdd)
		{
			throw new IllegalStateException("Cannot register MessageHandler:  Async receive is not allowed for EMSDTCSession consumer");
		}
	    
		/// <summary>
		/// Returns a session object for this EMSDTCSession.
		///</summary>
		public Session GetSession() 
		{
			return base.GetSession();
		}

		/// <summary>
		/// Should not be called for an EMSDTCSession.
		/// Will throw InvalidOperationException.
		/// </summary>
		public override void
			Commit()
		{
			// Local commit is refused. This session's work is bound to the ambient transaction it
			// enlisted in.
			throw new InvalidOperationException("Should not be called for an EMSDTCSession");
		}

		/// <summary>
		/// Should not be called for an EMSDTCSession.
		/// Will throw InvalidOperationException.
		/// </summary>
		public override void
			Rollback()
		{
			// Local rollback is refused for the same reason as Commit.
			throw new InvalidOperationException("Should not be called for an EMSDTCSession");
		}
    }


    /// <summary>
    /// The delivery mode supported by TIBCO Enterprise Message Service.
    /// </summary>
    /// <remarks>
    /// <ul>
    ///      <li>
    ///          PERSISTENT - The provider is required to persist the message,
    ///              and it is guaranteed to be delivered once and once only.
    ///              Once message sending completes without raising exception,
    ///              it means that the provider has successfully received and persisted it.
    ///      </li>
    ///      <li>
    ///          NON_PERSISTENT - It means the lowest overhead is required to distribute a message,
    ///              and client can tolerate the loss of message in case of provider failure.
    ///      </li>
    ///      <li>
    ///          RELIABLE_DELIVERY - It means the provider will make best effort to deliver the
    ///              message without being persisted. In case of provider failure, message may
    ///              be lost or duplicated.
    ///      </li>
    /// </ul>
    /// </remarks>
    public abstract class DeliveryMode
    {
        /// <summary>Non-persistent (default) delivery mode.</summary>
        public const int NON_PERSISTENT         =  1;
        /// <summary>Persistent delivery mode.</summary>
        public const int PERSISTENT             =  2;
        /// <summary>Reliable delivery mode.</summary>
        public const int RELIABLE_DELIVERY      = 22;
    }

    /// <summary>
    /// Contains tibco constants and provides EMS extensions for .NET.
    /// </summary>
    ///
    /// <example>
    /// <code>
    /// using System;
    /// using TIBCO.EMS;
    ///
    ///         :
    /// try
    /// {
    ///         :
    /// Message m;
    ///         :
    /// Console.WriteLine("Size of msg = "+Tibems.GetMessageSize(m));  // calling static method of "Tibems" class
    ///         :
    /// TopicSubscriber s;
    ///         :
    /// if(Tibems.IsConsumerMulticast(s))  // calling static method of Tibems class
    ///
    /// } ...
    /// </code>
    /// </example>
    public class Tibems
    {
        /// <summary>
        /// Only static members are used; the private constructor keeps instances from being
        /// created.
        /// </summary>
        private Tibems() {}

        /// <summary>
        /// Default: the provider will try to save the message only if the message is marked non-persistent and the native send fails inside the provider.
        /// </summary>
        public const int NPSEND_CHECK_DEFAULT  =   0;    // the default
        /// <summary>
        /// Always: the provider will check all the conditions listed below except temporary destinations during the native send to see if the message is to be saved if it is marked non-persistent.
        /// </summary>
        public const int NPSEND_CHECK_ALWAYS   =   1;    // always check  (except temporary destinations)
        /// <summary>
        /// Never: the provider will never save the message even if it is marked non-persistent.
        /// </summary>
        public const int NPSEND_CHECK_NEVER    =   2;    // never save
        /// <summary>
        /// Temporary Destinations: the provider will try to save the message only if it is marked non-persistent, is going to a temporary destination and the native send fails inside the provider.
        /// </summary>
        public const int NPSEND_CHECK_TEMP_DEST =   3;    // check temporary destinations only (no other checks)
        /// <summary>
        /// Authorized Destinations: the provider will try to save the message only if it is marked non-persistent, is going to a destination that is not a static destination, is going to a static destination and the native send fails inside the provider.
        /// Note: this does not apply to pending fault tolerant messages.
        /// </summary>
        public const int NPSEND_CHECK_AUTH      = 4;    // same as default (except for temporary destinations)
        /// <summary>
        /// Temporary Authorized Destinations: the provider will try to save the message only if it is marked non-persistent, the native send fails inside the provider and destination is not a static destination.
        /// Note: this does not apply to pending fault tolerant messages.
        /// </summary>
        public const int NPSEND_CHECK_TEMP_AUTH = 5;    // same as temporary destinations and authorized destinations

        public const String JMS_TIBCO_IMPORTED = "JMS_TIBCO_IMPORTED";
        public const String JMS_TIBCO_SENDER = "JMS_TIBCO_SENDER";
        public const String JMS_TIBCO_DISABLE_SENDER = "JMS_TIBCO_DISABLE_SENDER";
        public const String JMS_TIBCO_SS_SENDER = "JMS_TIBCO_SS_SENDER";
        public const String JMS_TIBCO_CM_PUBLISHER = "JMS_TIBCO_CM_PUBLISHER";
        public const String JMS_TIBCO_CM_SEQUENCE = "JMS_TIBCO_CM_SEQUENCE";
        public const String JMS_TIBCO_MSG_EXT = "JMS_TIBCO_MSG_EXT";
        public const String JMS_TIBCO_MSG_TRACE = "JMS_TIBCO_MSG_TRACE";
        public const String JMS_TIBCO_COMPRESS = "JMS_TIBCO_COMPRESS";
        public const String JMS_TIBCO_PRESERVE_UNDELIVERED = "JMS_TIBCO_PRESERVE_UNDELIVERED";

        // Properties that can be set in application configuration or by calling
        // Tibems.SetProperty. Equivalent method is listed, if exists.
        public const String PROP_MESSAGE_ENCODING = "tibco.tibjms.message.encoding";
        public const String PROP_SOCKET_RECEIVE  = "tibco.tibjms.socket.receive";
        public const String PROP_SOCKET_SEND = "tibco.tibjms.socket.send";
        public const String PROP_DAEMON_DISPATCHER = "tibco.tibjms.daemon.dispatcher";
        public const String PROP_FT_SWITCH_EXCEPTION = "tibco.tibjms.ft.switch.exception";
        public const String PROP_CLOSE_IN_CALLBACK = "tibco.tibjms.close.in.callback";
        public const String PROP_CONNECT_ATTEMPTS = "tibco.tibjms.connect.attempts";
        public const String PROP_RECONNECT_ATTEMPTS = "tibco.tibjms.reconnect.attempts";
        public const String PROP_CONNECT_ATTEMPT_TIMEOUT = "tibco.tibjms.connect.attempt.timeout";
        public const String PROP_RECONNECT_ATTEMPT_TIMEOUT = "tibco.tibjms.reconnect.attempt.timeout";
        public const String PROP_MULTICAST_ENABLED = "tibco.tibjms.multicast.enabled";
        public const String PROP_MULTICAST_DAEMON = "tibco.tibjms.multicast.daemon";
        public const String PROP_PING_INTERVAL = "tibco.tibjms.ping.interval";

        /// <summary>
        /// Factory property that is set if the comma delimited string list of server URLs is provided.
        /// </summary>
        public const String DEFAULT_FACTORY_USERNAME = "TIBCO.EMS.factory.username";

        /// <summary>
        /// Factory property that is set if the comma delimited string list of server URLs is provided.
        /// </summary>
        public const String DEFAULT_FACTORY_PASSWORD = "TIBCO.EMS.factory.password";
        /// <summary>
        /// Factory property to specify load balancing metric when connecting to multiple servers. Value can be:
        /// </summary>
        public const String FACTORY_LOAD_BALANCE_METRIC = "TIBCO.EMS.factory.metric";
        /// <summary>
        /// Constant for FACTORY_LOAD_BALANCE_METRIC value indicating no metric is specified.
        /// </summary>
        public const int FACTORY_LOAD_BALANCE_METRIC_NONE = 0;
        /// <summary>
        /// Constant for FACTORY_LOAD_BALANCE_METRIC value indicating load should be balanced by number of connections.
        /// </summary>
        public const int FACTORY_LOAD_BALANCE_METRIC_CONNECTIONS = 1;
        /// <summary>
        /// Constant for FACTORY_LOAD_BALANCE_METRIC value indicating load should be balanced by combined data rate on all connections.
        /// </summary>
        public const int FACTORY_LOAD_BALANCE_METRIC_BYTE_RATE = 2;

        /// <summary>
        /// Factory property to specify the number of attempts to connect to a list of servers..
        /// </summary>
        public const String FACTORY_CONNECT_ATTEMPT_COUNT = "TIBCO.EMS.connect.attemptcount";
        /// <summary>
        /// Factory property to specify the timeout between sets of connect attempts to a list of servers, when connecting.
        /// </summary>
        public const String FACTORY_CONNECT_ATTEMPT_DELAY = "TIBCO.EMS.connect.attemptdelay";
        /// <summary>
        /// Factory property to specify the number of attempts to reconnect to one server or to a list of servers, when reconnecting.
        /// </summary>
        public const String FACTORY_RECONNECT_ATTEMPT_COUNT = "TIBCO.EMS.reconnect.attemptcount";
        /// <summary>
        /// Factory property to specify the timeout between sets of connect attempts to a list of servers, when reconnecting.
        /// </summary>
        public const String FACTORY_RECONNECT_ATTEMPT_DELAY = "TIBCO.EMS.reconnect.attemptdelay";
        /// <summary>
        /// Factory property to specify the timeout to individual connect attempts to a list of servers, when connecting.
        /// </summary>
        public const String FACTORY_CONNECT_ATTEMPT_TIMEOUT = "TIBCO.EMS.connect.attempttimeout";
        /// <summary>
        /// Factory property to specify the timeout to individual connect attempts to a list of servers, when reconnecting.
        /// </summary>
        public const String FACTORY_RECONNECT_ATTEMPT_TIMEOUT = "TIBCO.EMS.reconnect.attempttimeout";
        /// <summary>
        /// Factory property that is set to true enabled clients using this factory to use multicast, if the behavior is set on the server.
        /// </summary>
        public const String FACTORY_MULTICAST_ENABLED = "TIBCO.EMS.multicast.enabled";
        /// <summary>
        /// Factory property that is set to properly configure multicast daemon for the client.
        /// </summary>
        public const String FACTORY_MULTICAST_DAEMON = "TIBCO.EMS.multicast.daemon";

        //
        // Properties (internal ONLY)
        //

        /// <summary>
        /// Property for fault tolerance server dups interval.
        /// </summary>
        internal const String PROP_DUPS_INTERVAL = "TIBCO.EMS.dups.interval";
        /// <summary>
        /// Property for fault tolerance server dups limit.
        /// </summary>
        internal const String PROP_DUPS_LIMIT = "TIBCO.EMS.dups.limit";

        // This collection is used for configuring some internal EMS parameters
        // May also be used from application outside the EMS library
        private static Hashtable parameters;

        // Initializes configurable client parameters
        static Tibems()
        {
            // Seeds the table with the current Tibemsx values, so GetProperty reports the defaults
            // in effect before any setter runs.
            parameters = new Hashtable();

            // Failures are swallowed so the type initializer never throws. A throwing static
            // constructor would make every later use of Tibems fail with
            // TypeInitializationException. A failure part way leaves the later keys absent from
            // the table.
            try
            {
                // Add default connection attributes
                SetProperty(PROP_SOCKET_RECEIVE, Tibemsx.SocketReceiveSize);
                SetProperty(PROP_SOCKET_SEND, Tibemsx.SocketSendSize);
                SetProperty(PROP_CONNECT_ATTEMPTS, Tibemsx.ConnectAttempts);
                SetProperty(PROP_RECONNECT_ATTEMPTS, Tibemsx.ReconnectAttempts);
                SetProperty(PROP_DUPS_INTERVAL, Tibemsx.DupsInterval);
                SetProperty(PROP_DUPS_LIMIT, Tibemsx.DupsLimit);
                SetProperty(PROP_CLOSE_IN_CALLBACK, Tibemsx.AllowCallbackClose);

                SetProperty(PROP_DAEMON_DISPATCHER, Tibemsx.IsDaemonDispatcher);
                SetProperty(PROP_FT_SWITCH_EXCEPTION, Tibemsx.FTSwitchException);
                SetProperty(PROP_PING_INTERVAL, Tibemsx.PingInterval);
                SetProperty(PROP_MESSAGE_ENCODING, Tibemsx._Encoding);

                // multicast settings
                SetProperty(PROP_MULTICAST_ENABLED, Tibemsx.MulticastEnabled);
                SetProperty(PROP_MULTICAST_DAEMON, Tibemsx.MulticastDaemon);
            }
            catch (Exception)
            {

            }
        }


        /// <summary>
        /// Gets the message size for a given message object.
        /// </summary>
        ///
        /// <param name="msg">
        /// A message object.
        /// </param>
        ///
        /// <returns>
        /// The message size for a given message object.
        /// </returns>
        public static int GetMessageSize(Message msg)
        {
            if (msg == null)
            {
                throw new ArgumentException("null or foreign message");
            }

            return msg.TotalSize;
        }


        /// <summary>
        /// Gets the message header size for a given message object.
        /// </summary>
        ///
        /// <param name="msg">
        /// A message object.
        /// </param>
        ///
        /// <returns>
        /// The message size for a given message object.
        /// </returns>
        public static int GetMessageHeadersSize(Message msg)
        {
            if (msg == null)
            {
                throw new ArgumentException("null or foreign message");
            }

            return msg.HeadersSize;
        }


        /// <summary>
        /// Gets the message properties size for a given message object.
        /// </summary>
        ///
        /// <param name="msg">
        /// A message object.
        /// </param>
        ///
        /// <returns>
        /// The message size for a given message object.
        /// </returns>
        public static int GetMessagePropertiesSize(Message msg)
        {
            if (msg == null)
            {
                throw new ArgumentException("null or foreign message");
            }

            return msg.PropsSize;
        }


        /// <summary>
        /// Gets the message body size for a given message object.
        /// </summary>
        ///
        /// <param name="msg">
        /// A message object.
        /// </param>
        ///
        /// <returns>
        /// The message size for a given message object.
        /// </returns>
        public static int GetMessageBodySize(Message msg)
        {
            if (msg == null)
            {
                throw new ArgumentException("null or foreign message");
            }

            return msg.BodySize;
        }

        /// <summary>
        /// Calculates the message size for a given message object.
        /// </summary>
        ///
        /// <remarks>
        /// Gets the flatten message size, disregarding delivery mode, priviledge mode, timestamp, etc.
        /// </remarks>
        ///
        /// <param name="msg">
        /// A message object.
        /// </param>
        ///
        /// <returns>
        /// The flatten message size for a given message object.
        /// </returns>
        public static int CalculateMessageSize(Message msg)
        {
            if (msg == null)
            {
                throw new ArgumentException("null or foreign message");
            }

            // Stream here is the library's own buffer type from this namespace, which takes
            // precedence over System.IO.Stream. The written image is not used; the size is read
            // from the message after Write.
            Stream stream = new Stream(128);
            msg.Write(stream, false);

            return msg.TotalSize;
        }

        /// <summary>
        /// Sets the flag that will allow to close from callback.
        /// </summary>
        ///
        /// <param name="allow">
        /// Allow (true) or disallow (false) close messages.
        /// </param>
        ///
        /// <example>Sample flag setting in EMSAdmin.config:
        /// <code>tibco.tibjms.close.in.callback=false</code>
        /// </example>
        public static void SetAllowCloseInCallback(bool allow)
        {
            // Tibemsx holds the value the getters return. The table write below only mirrors it
            // for GetProperty and is best-effort, so a failure there still leaves the setting
            // changed. The reverse also holds: calling SetProperty with this key does not change
            // Tibemsx.
            Tibemsx.AllowCallbackClose = allow;

            // Update configuration
            try
            {
                SetProperty(PROP_CLOSE_IN_CALLBACK, allow);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Obsolete. Use <see cref="SetAllowCloseInCallback"/>.
        /// </summary>
        ///
        /// <param name="allow">
        /// Allow (true) or disallow (false) close messages.
        /// </param>
        ///
        /// <example>Sample flag setting in EMSAdmin.config:
        /// <code> tibco.tibjms.close.in.callback=false</code>
        /// </example>
        [Obsolete("Use Tibems.SetAllowCloseInCallback instead.")]
        public static void SetAllowCallbackInClose(bool allow)
        {
            // Use recommended version
            SetAllowCloseInCallback(allow);
        }


        /// <summary>
        /// Gets the flag that will allow to close from callback.
        /// </summary>
        ///
        /// <returns>
        /// The flag for allowing callbacks. True indicates callbacks are allowed.
        /// </returns>
        public static bool GetAllowCloseInCallback()
        {
            return Tibemsx.AllowCallbackClose;
        }


        /// <summary>
        /// Obsolete. Use <see cref="GetAllowCloseInCallback"/>.
        /// </summary>
        ///
        /// <returns>
        /// The flag for allowing callbacks. True indicates callbacks are allowed.
        /// </returns>
        [Obsolete("Use Tibems.GetAllowCloseInCallback instead.")]
        public static bool GetAllowCallbackInClose()
        {
            // Use recommended version
            return GetAllowCloseInCallback();
        }

        /// <summary>
        /// Sets the flag that will tell client to raise its exception listener
        /// on FT server switch.
        /// </summary>
        ///
        /// <param name="callExceptionListener">
        /// If true, will call the exception listener on server switch.
        ///</param>
        ///
        ///<example>Sample flag setting in EMSAdmin.config:
        /// <code>tibco.tibjms.ft.switch.exception=true</code>
        /// </example>
        public static void SetExceptionOnFTSwitch(
            bool callExceptionListener)
        {
            Tibemsx.FTSwitchException = callExceptionListener;

            // Update configuration
            try
            {
                SetProperty(PROP_FT_SWITCH_EXCEPTION, callExceptionListener);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Gets the ExceptionOnFTSwitch flag.
        /// </summary>
        ///
        /// <returns>
        /// Boolean value. True if the exception listener is called when the server switch occurs.
        /// </returns>
        public static Boolean GetExceptionOnFTSwitch()
        {
            return Tibemsx.FTSwitchException;
        }

        /// <summary>
        /// Makes session dispatcher thread a daemon thread.
        /// </summary>
        /// <remarks>
        /// This is useful for applications that may shutdown without calling close on explicitly.
        /// <br>If this function is noe called, the session thread is not daemon, which means
        /// the application will be alive until session.close is called.
        /// This function does not allow to roll back (or, if it is called, will have no effect)
        /// for sessions that are already active.</br>
        /// </remarks>
        ///
        /// <param name="makeDaemon">True to make daemon thread, false otherwise.</param>
        ///
        ///<example>Sample flag setting in EMSAdmin.config:
        /// <code>	tibco.tibjms.daemon.dispatcher=true</code>
        /// </example>
        public static void SetSessionDispatcherDaemon(Boolean makeDaemon)
        {
            Tibemsx.IsDaemonDispatcher = makeDaemon;

            // Update configuration
            try
            {
                SetProperty(PROP_DAEMON_DISPATCHER, makeDaemon);
            }
            catch (Exception)
            {
            }
        }


        /// <summary>
        /// Gets the flag indicating whether session's dispatcher thread
        /// is to be daemonized upon session creation.
        /// </summary>
        ///
        /// <returns>
        /// Boolean value. True indicates dispatcher thread will be daemonized.
        /// </returns>
        public static Boolean GetSessionDispatcherDaemon()
        {
            return Tibemsx.IsDaemonDispatcher;
        }

        /// <summary>
        /// Sets the list of connect delay limits for primary and backup servers.
        /// </summary>
        ///
        /// <remarks>
        /// It is a string, where each item list is of the form
        /// <code>
        ///     count[,delay]
        /// </code>
        ///
        /// <br>If the "delay" value is given, client will pause for that many seconds
        /// after making "count" attempt, but before making "count+1" attempt.
        ///
        /// <br>If the "count" value is specified as an "-" dash symbol, client will attempt
        /// to connect for unlimited number of times.
        /// </remarks>
        ///
        /// <example> [5,15], [0,120], [5,30,0,120,-]
        /// </example>
        ///
        /// <param name="specs">
        /// A string specifying the connect attempt counts and delays.
        /// </param>
        public static void SetConnectAttempts(string specs)
        {
            Tibemsx.ConnectAttempts = specs;

            // Update configuration
            try
            {
                SetProperty(PROP_CONNECT_ATTEMPTS, specs);
            }
            catch (Exception)
            {
            }
        }


        /// <summary>
        /// Gets the configured values for connect attempt counts and delays as a string.
        /// </summary>
        ///
        /// <returns>
        /// The string of configured connect attempt counts and delays.
        /// </returns>
        public static string GetConnectAttempts()
        {
            return Tibemsx.ConnectAttempts;
        }


        /// <summary>
        /// Sets connection attempt timeout in milliseconds.
        /// </summary>
        ///
        /// <remarks>
        /// By default, it is set to 0, indicating TCP socket timeout.
        ///
        /// <br>If set to positive value, socket connection timeout will instead be ignored
        /// and connection attempts will be interrupted after the given
        /// timeout, before trying subsequent connection attempt or closing connection.
        /// </remarks>
        ///
        /// <param name="timeout">
        /// Connection attempt timeout.
        /// </param>
        public static void SetConnectAttemptTimeout(int timeout)
        {
            // No range check here; any int, negatives included, is stored as given.
            Tibemsx.ConnectAttemptTimeout = timeout;

            // Update configuration
            try
            {
                SetProperty(PROP_CONNECT_ATTEMPT_TIMEOUT, timeout);
            }
            catch (Exception)
            {
            }
        }


        /// <summary>
        /// Gets the configured connection attempt timeout value in milliseconds.
        /// </summary>
        ///
        /// <returns>
        /// The value of the configured connection attempt timeout.
        /// </returns>
        public static int GetConnectAttemptTimeout()
        {
            return Tibemsx.ConnectAttemptTimeout;
        }

        /// <summary>
        /// Sets reconnection attempt timeout in milliseconds.
        /// </summary>
        ///
        /// <remarks>
        /// By default, it is set to 0, indicating TCP socket timeout.
        ///
        /// <br>If set to positive value, socket connection timeout will instead be ignored
        /// and connection attempts will be interrupted after the given
        /// timeout, before trying subsequent connection attempt or closing connection.
        /// </remarks>
        ///
        /// <param name="timeout">
        /// Reconnection attempt timeout.
        /// </param>
        public static void SetReconnectAttemptTimeout(int timeout)
        {
            Tibemsx.ReconnectAttemptTimeout = timeout;

            // Update configuration
            try
            {
                SetProperty(PROP_RECONNECT_ATTEMPT_TIMEOUT, timeout);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Gets the configured reconnection attempt timeout value in milliseconds.
        /// </summary>
        ///
        /// <returns>
        /// The value of the configured reconnection attempt timeout.
        /// </returns>
        public static int GetReconnectAttemptTimeout()
        {
            return Tibemsx.ReconnectAttemptTimeout;
        }

        /// <summary>
        /// Sets the list of reconnect delay limits for primary and backup servers.
        /// </summary>
        ///
        /// <remarks>
        /// It is the string, where each item list is of the form
        /// <code>
        ///     count[,delay]
        /// </code>
        ///
        /// <br>If the "delay" value is given, client will pause for that many seconds
        /// after making "count" attempt, but before making "count+1" attempt.
        ///
        /// <br>If the "count" value is specified as an "-" dash symbol, client will attempt
        /// to connect for unlimited number of times.
        /// </remarks>
        ///
        /// <example> [5,15], [0,120], [5,30,0,120,-]
        /// </example>
        ///
        /// <param name="specs">
        /// A string specifying the reconnect attempt counts and delays.
        /// </param>
        public static void SetReconnectAttempts(string specs)
        {
            Tibemsx.ReconnectAttempts = specs;

            // Update configuration
            try
            {
                SetProperty(PROP_RECONNECT_ATTEMPTS, specs);
            }
            catch (Exception)
            {
            }
        }


        /// <summary>
        /// Gets the configured values for reconnect attempt counts and delays as a string.
        /// </summary>
        ///
        /// <returns>
        /// The string of configured reconnect attempt counts and delays.
        /// </returns>
        public static string GetReconnectAttempts()
        {
            return Tibemsx.ReconnectAttempts;
        }

        /// <summary>
        /// Sets the size of socket receive buffer size.
        /// </summary>
        ///
        /// <remarks>
        /// Typically, larger buffers will provide better throughput
        /// for sent data. The default value for socket receive size
        /// is too small (32k). By increasing buffers on both ends
        /// of the socket before connection is established, client
        /// can achieve network throughput and achieve better message
        /// rates.
        /// </remarks>
        ///
        /// <param name="size">
        /// The size of the buffer.
        /// </param>
        ///
        /// <example>
        /// Sample flag setting in EMSAdmin.config:
        /// <code>tibco.tibjms.socket.receive = 2000000</code>
        /// </example>
        public static void SetSocketReceiveBufferSize(int size)
        {
            // Zero is accepted. A negative size throws before either Tibemsx or the table is
            // changed.
            if (size < 0)
            {
                throw new ArgumentException("negative value");
            }

            Tibemsx.SocketReceiveSize = size;

            // Update configuration
            try
            {
                SetProperty(PROP_SOCKET_RECEIVE, size);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Gets the configured value for socket receive buffer size.
        /// </summary>
        ///
        /// <returns>
        /// The value of the configured socket receive buffer size.
        /// </returns>
        public static int GetSocketReceiveBufferSize()
        {
            return Tibemsx.SocketReceiveSize;
        }

        /// <summary>
        /// Sets the size of socket send buffer size.
        /// </summary>
        ///
        /// <remarks>
        /// Typically, larger buffers will provide better throughput
        /// for sent data. The default value for socket send size
        /// is too small (32k). By increasing buffers on both ends
        /// of the socket before connection is established, client
        /// can achieve network throughput and achieve better message
        /// rates.
        /// </remarks>
        ///
        /// <param name="size">
        /// The size of the buffer.
        /// </param>
        ///
        /// <example>
        /// Sample flag setting in EMSAdmin.config:
        /// <code>tibco.tibjms.socket.send = 2000000</code>
        /// </example>
        public static void SetSocketSendBufferSize(int size)
        {
            // Same rule as the receive buffer: zero passes, and a negative size throws before
            // anything changes.
            if (size < 0)
            {
                throw new ArgumentException("negative value");
            }

            Tibemsx.SocketSendSize = size;

            // Update configuration
            try
            {
                SetProperty(PROP_SOCKET_SEND, size);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Gets the configured value for socket send buffer size.
        /// </summary>
        ///
        /// <returns>
        /// The value of the configured socket send buffer size.
        /// </returns>
        public static int GetSocketSendBufferSize()
        {
            return Tibemsx.SocketSendSize;
        }

        /// <summary>
        /// Sets the interval in seconds for periodic pings to the server.
        /// </summary>
        ///
        /// <remarks>
        /// <br>If set to zero, periodic pings are turned off.</br>
        ///
        /// <br>If set to positive value, a ping is sent upon
        /// reading timeout within the set interval.</br>
        ///
        /// <br>A reply pong frame is expected back, and reader thread
        /// is set to wait for pong reply which in turn is
        /// signalled from reader thread. If no pong is received for
        /// 2 * ping interval seconds, connection will be
        /// marked as broken. This will harmlessly aport the currently
        /// waiting call on the connection.</br>
        /// </remarks>
        ///
        /// <param name="seconds">
        /// The interval between pings.
        /// </param>
        ///
        /// <example>
        /// Sample flag setting in EMSAdmin.config:
        /// <code>tibco.tibjms.ping.interval = 5</code>
        /// </example>
        public static void SetPingInterval(int seconds)
        {
            // Zero is accepted and, per the remarks above, turns pings off. A negative value
            // throws before anything changes.
            if (seconds < 0)
            {
                throw new ArgumentException("negative value");
            }

            Tibemsx.PingInterval = seconds;

            // Update configuration
            try
            {
                SetProperty(PROP_PING_INTERVAL, seconds);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Gets the configured interval value for periodic pings to the server.
        /// </summary>
        ///
        /// <returns>
        /// The configured interval value for periodic pings to the server.
        /// </returns>
        public static int GetPingInterval()
        {
            return Tibemsx.PingInterval;
        }

        /// <summary>
        /// Gets the property for given key name.
        /// </summary>
        ///
        /// <param name="key">
        /// A property name.
        /// </param>
        ///
        /// <returns>
        /// The object that represents the property for the given name.
        /// </returns>
        public static Object GetProperty(string key)
        {
            // Hashtable returns null both for a missing key and for a key stored with a null
            // value, so either case falls through to the prefixed forms. A null key throws from
            // the indexer before any prefix is tried.
            Object value = parameters[ key];

            if (value != null)
            {
                return value;
            }

            // Also allow fully-qualified keys with "com."
            if(!key.StartsWith("com"))
            {
                // Example: "ping.interval" is tried as is, then as "com.ping.interval",
                // "com.tibco.ping.interval" and "TIBCO.EMS.ping.interval". Last comes
                // "tibco.tibjms.ping.interval", which the static constructor stored. The tests are
                // plain, case-sensitive prefix checks, so a key such as "compress" skips the
                // "com." form.
                value = parameters[ "com." + key];
                if (value != null)
                {
                    return value;
                }
            }

            // and with "com.tibco"
            if(!key.StartsWith("com.tibco"))
            {
                value = parameters[ "com.tibco." + key];
                if (value != null)
                {
                    return value;
                }
            }

            // Also allow fully-qualified keys with "TIBCO.EMS"
            if(!key.StartsWith("TIBCO.EMS"))
              {
                value = parameters[ "TIBCO.EMS." + key];
                if (value != null)
                {
                    return value;
                }
              }

            // Also allow fully-qualified keys with "tibco.tibjms"
            if(!key.StartsWith("tibco.tibjms"))
              {
                // This is the last candidate; its result, null or not, is returned.
                value = parameters[ "tibco.tibjms." + key];
              }

            return value;
        }


        /// <summary>
        /// Sets the value of the given property.
        /// </summary>
        ///
        /// <param name="key">
        /// The property for which to set the value.
        /// </param>
        ///
        /// <param name="val">
        /// The value to be set for the property.
        /// </param>
        public static void SetProperty(string key, Object val)
        {
            // Remove then Add acts as an overwrite, since Add alone throws on an existing key. The
            // key is stored exactly as given, without the prefixes GetProperty tries. A null key
            // throws.
            if (parameters.ContainsKey(key))
            {
                parameters.Remove(key);
            }
            parameters.Add(key, val);
        }


        
        /// <summary>
        /// Sets the default encoding for messages.
        /// </summary>
        ///
        /// <remarks>
        /// <br>
        /// Encoding is set to a standard encoding name, defined in the rfc 2278,
        /// as described in
        /// http://www.iana.org/assignments/character-sets. The value is
        /// case-unsensitive.</br>
        ///
        /// <br>Default encoding is set to "ISO-8859-1". The other possible encodings
        /// include:</br>
        /// <pre>
        ///     US-ASCII, ISO-8859-1, UTF-8, UTF-16BE, UTF-16LE, UTF-16, and others.
        /// </pre>
        /// </remarks>
        ///
        /// <param name="encodingName">
        /// The name of the encoding per standard.
        /// </param>
        public static void SetEncoding(string encodingName)
        {
            // Checks that the given encoding id is valid
            Encoding enc = null;

            try
            {
                // Encoding.GetEncoding throws for a null or unknown name; both cases become
                // EMSException and leave the current encoding unchanged.
                enc =  System.Text.Encoding.GetEncoding(encodingName);
            }
            catch(Exception)
            {
                throw new EMSException("Encoding '"+encodingName+"' not supported");
            }

            // Accept the standard name
            Tibemsx._Encoding = enc.WebName;

            // Update configuration
            try
            {
                // What is stored and mirrored is the encoding's WebName, its canonical lowercase
                // name; for example, "UTF-8" and "utf-8" both store "utf-8".
                SetProperty(PROP_MESSAGE_ENCODING, Tibemsx._Encoding);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Gets the default encoding for messages.
        /// </summary>
        ///
        /// <returns>
        /// The default message encoding.
        /// </returns>
        public static string GetEncoding()
        {
            return Tibemsx._Encoding;
        }

        /// <summary>
        /// Sets the encoding for text messages.
        /// </summary>
        ///
        /// <remarks>
        /// <br>
        /// Encoding is set to a standard encoding name, defined in the rfc 2278,
        /// as described in http://www.iana.org/assignments/character-sets. The
        /// value is case-unsensitive. The default encoding is set to
        /// "ISO-8859-1". Othe possible encodings include:</br>
        /// <pre>
        ///     US-ASCII, ISO-8859-1, UTF-8, UTF-16BE, UTF-16LE, UTF-16, and others.
        /// </pre>
        /// <br>The encoding can be overriden for individual producer instances.
        /// If there is only one producer instance, consider simply producing
        /// text messages with different encoding, without setting and resetting
        /// encoding.</br>
        ///
        /// <br>Also, for outgoing messages with TextMessage or StreamMassage bodies, the
        /// received value of this property is meaningful if the receiving message
        /// was sent with some specific encoding.  In this case, encoded string content
        /// is converted into Unicode UTF-16 representation, according to
        /// incoming message encoding, so that the content can be presented
        /// in proper Unicode characters.</br>
        /// </remarks>
        ///
        /// <param name="message">
        /// The message object.
        /// </param>
        ///
        /// <param name="encodingName">
        /// The encoding name.
        /// </param>
        public static void SetMessageEncoding(Message message, string encodingName)
        {
            // Ignore reset to null, use native default instead
            if (message != null && encodingName != null)
            {
                // Check that the given encoding id is valid
                Encoding enc = null;

                // Reached only for a non-null message and name. Either null leaves the message's
                // encoding as it was, so this method cannot clear it. As in SetEncoding, the
                // canonical WebName is what gets stored.
                try
                {
                    enc = Encoding.GetEncoding(encodingName);
                }
                catch(Exception)
                {
                    throw new EMSException("Encoding '"+encodingName+"' not supported");
                }

                //	Accept the standard name
                message._encoding = enc.WebName;
            }
        }


        /// <summary>
        /// Gets the encoding set for text messages.
        /// </summary>
        ///
        /// <remarks>
        /// <br>
        /// The value of the encoding is available from the message produced at
        /// receive, only if it has been set on the incoming message which was
        /// sent by a provider.</br>
        /// </remarks>
        ///
        /// <param name="message">
        /// The message.
        /// </param>
        ///
        /// <returns>
        /// The encoding name.
        /// </returns>
        public static string GetMessageEncoding(Message message)
        {
            // Returns null for a null message and for a message with no encoding set.
            if (message != null)
            {
                if (message._encoding != null)
                    return message._encoding;
            }

            // Not set on this message
            return null;
        }

        /// <summary>
        /// Converts a message to a byte array.
        /// </summary>
        ///
        /// <remarks>
        /// <br>The byte array can be used to create a copy of the new message
        /// by calling TIBCO.EMS.Tibems.CreateFromBytes(). Resulting message
        /// is a TextMessage in all cases. If the bytes array is produced
        /// from any crafted array which did not result from call to this
        /// function, the resulting message may be corrupt and can generate
        /// exceptions. Message produced from the archived byte array has all
        /// its properties, however the message is guaranteed to be writable.
        /// </br>
        ///
        /// <br>Archived message is potentially not portable across serverss because
        /// it might contain provider-specific internal message properties.
        /// In particular, destination for archived message is not serialized.
        /// To have a truly portable message use appropriate formats, such as XML.</br>
        /// </remarks>
        ///
        /// <param name="message">
        /// A message object.
        /// </param>
        ///
        /// <returns>
        /// An array of bytes of huge enough to contain
        /// the serialized message image.
        /// </returns>
        public static byte[] GetAsBytes(Message message)
        {
            if (null == message)
                throw new ArgumentException("null message");

            // Same buffer type as in CalculateMessageSize. The result is sized to curpos, so it
            // holds only the bytes written, not any spare room in the buffer.
            Stream buffer = new Stream(256);
            message.Write(buffer, false);
            byte[] b=new byte[buffer.curpos];
            Buffer.BlockCopy(buffer.buffer,0,b,0,buffer.curpos);

            return b;
        }

        /// <summary>
        /// Creates a message from a byte array.
        /// </summary>
        ///
        /// <remarks>
        /// <br>Creates a copy of the original message from bytes produced
        /// by calling TIBCO.EMS.Tibems.GetAsBytes. Resulting message is a
        /// TextMessage in all cases.</br>
        ///
        /// <br>If the bytes array is produced from any crafted array which did
        /// not result from call to this function, the resulting message
        /// may be corrupt and can generate exceptions. Message produced
        /// from the archived byte array has all its properties, however
        /// the message is guaranteed to be writable.</br>
        ///
        /// </remarks>
        ///
        /// <param name="bytes">
        /// An array of bytes
        /// </param>
        ///
        /// <returns>
        /// A resulting message.
        /// </returns>
        public static Message CreateFromBytes(byte[] bytes)
        {
            // Creation from the byte image is left entirely to Message._CreateFromBytes; no check
            // is made here first.
            return Message._CreateFromBytes(bytes, 1);
        }


        /// <summary>
        /// Make the received message writeable, and compute accurate message length
        /// properties.
        /// </summary>
        ///
        /// <remarks>
        /// <br>If message is sent and received from the provider over the network,
        /// use this call to make the received message writable. Length properties
        /// of the received message, such as message body length, message
        /// headers length, message properties length, and message total length
        /// are initially recorded as the estimates of the message.</br>
        ///
        /// <br>Although very close to actual lengths, such estimates may result in
        /// error of several bytes. Calling this function will synchronize the lengths
        /// to their actual values. This may be somewhat expensive, as it may require
        /// to scan the message content.</br>
        /// </remarks>
        ///
        /// <param name="message">
        /// A message object.
        /// <remarks>
        /// Once the message is updated, it also becomes writeable. In other
        /// words, it is the same as message.SetWriteable().
        /// </remarks>
        /// </param>
        public static void MakeWriteable(Message message)
        {
            message._SetWriteable();
        }

        /// <summary>
        /// Returns the URL of the destination server to which the connection is active.
        /// </summary>
        ///
        /// <remarks>
        /// When fault tolerance is used with multiple server URLs that have the same values for server and port
        /// fields, this method can be used to determine to which server the connection is active when it is established,
        /// as well as determine what server the connection has switched to.
        /// </remarks>
        ///
        /// <param name="connection">
        /// An EMS Connection to get the active server URL for.
        /// </param>
        /// <returns>
        /// The URL of the destination server to which the connection is active.
        /// </returns>
        public static String GetConnectionActiveURL(Connection connection)
        {
            if(null == connection)
                throw new ArgumentNullException("NULL connection");
    
            return connection.ActiveURL;
        }

        /// <summary>
        /// Sets the mode of checking for non-persitent send.
        /// </summary>
        ///
        /// <remarks>
        /// <br>Applications can call this function to set the mode of checking
        /// for non-persistent send that may result in the message being saved.
        /// This function can be called per message producer instance. The modes
        /// are summarized in the table below:
        /// <code>
        ///     MODE                        			DESCRIPTION
        /// NPSEND_CHECK_DEFAULT     = 0;    // the default behaviour: always save it if the send fails
        /// NPSEND_CHECK_TEMP_DEST   = 3;    // no other checks, does not depend on isfail
        /// NPSEND_CHECK_AUTH        = 4;    // like the default, except for temp destinations
        /// NPSEND_CHECK_TEMP_AUTH   = 5;    // like all, except for temp destinations
        /// NPSEND_CHECK_ALWAYS      = 1;    // always check
        /// NPSEND_CHECK_NEVER       = 2;    // never check
        /// </code>
        /// </br>
        /// <b>NPSEND_CHECK_DEFAULT</b> is the mode used by default, which saves the message only if native send fails inside the provider, and if the message is not going to the static queue.
        /// <b>NPSEND_CHECK_TEMP_DEST</b>. In this mode client checks if the message is going to the temporary destination and if the native send failed. If both checks are true, save the message on the server.
        /// <b>NPSEND_CHECK_AUTH</b> . In this mode the message will be saved only if the send fails and the destination is NOT a static destination.
        /// <b>NPSEND_CHECK_TEMP_AUTH</b>. In this mode the message will be saved only if the send fails and the destination is a temporary destination.
        /// <b>NPSEND_CHECK_ALWAYS</b> .In this mode the message will be saved if the destination is not static and the send fails.
        /// <b>NPSEND_CHECK_NEVER</b> .  In this mode the message will never be saved.
        /// </remarks>
        ///
        /// <param name="mode">
        /// The mode for non-persistent send. Valid values are:
        /// Tibems.NPSEND_CHECK_DEFAULT / NPSEND_CHECK_TEMP_DEST / NPSEND_CHECK_AUTH /
        /// NPSEND_CHECK_TEMP_AUTH  / NPSEND_CHECK_ALWAYS / NPSEND_CHECK_NEVER
        /// </param>
        ///
        /// <param name="producer">
        /// The producer object for which to set the mode.
        /// </param>
        public static void SetNPSendCheckMode(MessageProducer producer, int mode)
        {
            if (producer == null)
            {
                throw new ArgumentException("null or alien producer");
            }

            // Only the six NPSEND_CHECK_* constants, 0 through 5, are accepted. Any other value,
            // such as 6 or -1, throws and leaves the producer's mode unchanged.
            switch(mode)
            {
            case  Tibems.NPSEND_CHECK_DEFAULT:
            case  Tibems.NPSEND_CHECK_ALWAYS:
            case  Tibems.NPSEND_CHECK_NEVER:
            case  Tibems.NPSEND_CHECK_TEMP_DEST:
            case  Tibems.NPSEND_CHECK_AUTH:
            case  Tibems.NPSEND_CHECK_TEMP_AUTH:
                // ok
                break;
            default:
                throw new ArgumentException("invalid mode");
            }

            producer._npsend_mode = mode;
        }


        /// <summary>
        /// Gets the mode of checking for non-persitent send.
        /// </summary>
        ///
        /// <param name="producer">
        /// The producer object.
        /// </param>
        ///
        /// <returns>
        /// The mode of checking for non-persistent send.
        /// </returns>
        public static int GetNPSendCheckMode(MessageProducer producer)
        {
            if (producer == null)
            {
                throw new ArgumentException("null or alien producer");
            }

            return producer._npsend_mode;
        }

        /// <summary>
        /// Sets tracing to a user-specified file.
        /// </summary>
        ///
        /// <param name="fileName">
        /// The name of the trace file.
        /// </param>
        public static void SetTraceFile(String fileName)
        {
            Trace.SetTraceFile(fileName);
        }

        /// <summary>
        /// Sets whether the use of multicast is enabled on the factory.
        /// </summary>
        ///
        /// <param name="enabled">
        /// Indicator whether multicast is enabled. True indicates multicast is enabled.
        /// </param>
        ///
        /// <example>Sample setting in the EMSAdmin.config or the specified configuration file.
        /// <code> tibco.tibjms.multicast.enabled=true</code>
        /// </example>
        public static void SetMulticastEnabled(bool enabled)
        {
            Tibemsx.MulticastEnabled = enabled;

            // Update configuration
            try
            {
                SetProperty(PROP_MULTICAST_ENABLED, enabled);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Gets whether the use of multicast is enabled on the factory.
        /// </summary>
        ///
        /// <returns>
        /// The indicator for multicast enabled.
        /// </returns>
        public static bool GetMulticastEnabled()
        {
            return Tibemsx.MulticastEnabled;
        }

        /// <summary>
        /// Sets the transport protocol, host and port for multicast daemon.
        /// </summary>
        ///
        /// <remarks>
        /// Setting specified through this API will render the use of
        /// <code>tibco.tibjms.multicast.daemon</code> parameter in factory URL useless in this process.
        /// </remarks>
        ///
        /// <param name="port">
        /// The port for multicast to come in on the host
        /// (ie. tcp://7222 or tcp://host:7222 or ssl://host:7243).
        /// </param>
        public static void SetMulticastDaemon(String port)
        {
            Tibemsx.MulticastDaemon = port;

            // Update configuration
            try
            {
                SetProperty(PROP_MULTICAST_DAEMON, port);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Gets the transport protocol, host and port for multicast daemon.
        /// </summary>
        ///
        /// <remarks>
        /// Setting specified through this API will render the use of
        /// <code>tibco.tibjms.multicast.daemon</code> parameter in factory URL useless.
        /// </remarks>
        ///
        /// <returns>
        /// The port string for multicast daemon.
        /// </returns>
        public static String GetMulticastDaemon()
        {
            return Tibemsx.MulticastDaemon;
        }

        /// <summary>
        /// Indicates whether the consumer is multicast.
        /// </summary>
        ///
        /// <param name="consumer">
        /// The consumer to inspect for multicast.
        /// </param>
        ///
        /// <returns>
        /// True if consumer is multicast, false otherwise.
        /// </returns>
        public static bool IsConsumerMulticast(MessageConsumer consumer)
        {
            if (consumer == null)
                throw new ArgumentException("null consumer");

            return consumer.IsMulticast;
        }

        /// <summary>
        /// Sets the global handler of multicast exceptions.
        /// </summary>
        ///
        /// <remarks>
        /// Setting the handler with multicast boolean flag set will prompt the
        /// EMS .Net client to:
        /// <ol>
        /// <li>open 2 multicast sockets instead of regular unicast socket</li>
        /// <li>use delta encoding for this connection to economize the
        ///     on the use of bandwidth</li>
        /// <li>send and receive 2 copies of each message over both sockets</li>
        /// <li>look for duplicate messages on both incoming sockets and discard duplicates</li>
        /// <li>in the event of message loss on multicast, request retransmission of the
        ///     message once by contacting the message producer</li>
        /// </ol>
        ///
        /// <br>Note that this method operates on the process-level. It applies to all
        /// multicast topic consumers created in the process. There must
        /// be only one process-level exception handler associated with
        /// the event code.</br>
        /// </remarks>
        ///
        /// <example>
        ///<code>
        ///     EMSMulticastExceptionHandler handler = ...; //specify one that can handle enums
        ///     Tibems.MulticastExceptionHandler += handler;
        /// </code>
        ///
        /// <br>
        /// <code>
        ///     EMSMulticastExceptionHandler handler = ...; //specify (or use same) one that can handle enums
        ///     MessageConsumer consumer = session.CreateConsumer(emsDest, null, noLocal, true/*multicast*/);
        ///     Tibems.MulticastExceptionHandler += handler;
        /// </code>
        /// </br>
        ///<br>
        /// <para>Code <code>emsDest</code> should represent a topic with multicast_flag property set to true.
        /// It should also represent the name of the multicast topic that the client application
        /// is expected to publish messages on.</para>
        ///
        /// <para>Published multicast topic messages through the EMS .Net client will be delivered over multicast
        /// and should be received by the subscribers on that
        /// topic with a MESSAGE_SELECTOR set to null, that are created with multicast boolean flag enabled.
        /// The creation of a multicast topic subscriber will FORCE the .Net EMS client to use
        /// multicast on ALL multicast topics where the EMS client is the consumer. All topics where the
        /// EMS client is the publisher will be published using multicast as per the above settings.</para>
        /// </br>
        /// </example>
        /// <seealso cref="MessageConsumer.IsMulticast"/>
        public static event EMSMulticastExceptionHandler MulticastExceptionHandler
        {
            add
            {
                // Null handlers are ignored on add and on remove. Handlers go onto the single
                // process-wide Tibemsx._handleMCException, so one subscription covers every
                // multicast consumer in the process.
                if (value == null)
                    return;
                Tibemsx._handleMCException += value;
            }

            remove
            {
                if (value == null)
                    return;
                Tibemsx._handleMCException -= value;
            }
        }

        /// <summary>
        /// Calls recover on given JMS message.
        /// </summary>
        ///
        /// <remarks>
        /// Recover of messages needed for MULTICAST client. Messages delivered over multicast are initially
        /// locked from modifications by the thread that enqueued them. Call to this method returns a brand
        /// new copy of the message that is writable.
        /// </remarks>
        ///
        /// <param name="msg">
        /// The message to recover.
        /// </param>
        public static void RecoverMsg(Message msg)
        {
            if(msg == null)
                throw new ArgumentException("null message");

            msg.Recover();
        }
    }

    /// <summary>
    /// Queue session provides methods for creating Queue Receivers and Queue Senders.
    /// </summary>
    ///
    /// <seealso cref="Session"/>
    /// <seealso cref="QueueSender"/>
    /// <seealso cref="QueueReceiver"/>
    public class QueueSession : Session
    {
        internal QueueSession(Connection connection, long sessid, SessionMode acknowledgeMode, bool isExplicit, bool transacted)
            :  base(connection, sessid, acknowledgeMode, isExplicit, transacted)
        {
        }

        /// <summary>
        /// Creates a receiver object for a given queue.
        /// </summary>
        ///
        /// <remarks>
        /// Receiver - an object for receiving messages on the queue being read.
        /// </remarks>
        ///
        /// <param name="queue">
        /// The queue object.
        /// </param>
        ///
        /// <returns>
        /// The Queue Receiver object.
        /// </returns>
        ///
        /// <exception cref="EMSException">
        /// If the producer fails to receive messages because of an internal error.
        /// </exception>
        public QueueReceiver CreateReceiver(Queue queue)
        {
            if (queue == null)
            {
                throw new InvalidDestinationException("Invalid queue");
            }
            // A null queue is rejected first. The cast relies on _CreateConsumer building the type
            // named "QueueReceiver".
            QueueReceiver _rec = (QueueReceiver)_CreateConsumer(queue, /* handler */ null, /* selector */ null, /* noLocal */ false, "QueueReceiver");

            return _rec;
        }

        /// <summary>
        /// Creates a receiver with the message selector.
        /// </summary>
        ///
        /// <remarks>
        /// Receiver - an object for receiving messages on the queue being read.
        /// </remarks>
        ///
        /// <param name="queue">
        /// The queue object.
        /// </param>
        ///
        /// <param name="messageSelector">
        /// The message selector.
        /// </param>
        ///
        /// <returns>
        /// The Queue Receiver object.
        /// </returns>
        ///
        /// <exception cref="EMSException">
        /// If the producer fails to receive messages because of an internal error.
        /// </exception>
        public QueueReceiver CreateReceiver(Queue queue,
                                            string      messageSelector)
        {
            if (queue == null)
            {
                throw new InvalidDestinationException("Invalid queue");
            }
            QueueReceiver _rec = (QueueReceiver)_CreateConsumer(queue, /* handler */ null, messageSelector, /* noLocal */ false, "QueueReceiver");

            return _rec;
        }

        /// <summary>
        /// Creates a sender for a given queue.
        /// </summary>
        ///
        /// <remarks>
        /// Sender - an object for sending messages on the queue.
        /// </remarks>
        ///
        /// <param name="queue">
        /// The queue object.
        /// </param>
        ///
        /// <returns>
        /// The Queue Sender object.
        /// </returns>
        ///
        /// <exception cref="EMSException">
        /// If the producer fails to receive messages because of an internal error.
        /// </exception>
        public QueueSender CreateSender(Queue queue)
        {
            // The queue is passed on without a null check, so handling of null is left to
            // _CreateProducer.
            QueueSender _snd = (QueueSender)_CreateProducer(queue);

            return _snd;
        }
    }

    /// <summary>
    /// Provides a request/reply mechanism for message producers and consumers.
    /// </summary>
    ///
    /// <remarks>
    /// RequestReply is a JMS-based request/reply class that sends a JMS message
    /// to a specified destination (topic or queue) and waits for a reply from
    /// the receiver. It then returns the reply to the caller. The reply is
    /// returned on a temporary queue, and the time out is controlled with a
    /// timeout parameter
    /// <br>This typically serves this basic design:
    /// <ul>
    /// <li>a message producer sending a message to a specified topic with
    ///     request-reply attributes set</li>
    /// <li> a message consumer (on the same or a different machine) receiving a
    ///     message on a topic in which message producer is setting the request-reply
    ///     attributes. Request-reply attributes set by the producer instruct the
    ///     consumer to send a reply to the producer.</li>
    ///</ul></br>
    ///</remarks>
    public class TopicRequestor
    {
        private TopicSession session;
        private Topic topic;
        private TemporaryTopic tempTopic;
        private TopicPublisher publisher;
        private TopicSubscriber subscriber;

        // Unlike the Java library there is no explicit call to start the connection.
        // This could be a problem if the provided session is currently stopped
        /// <summary>
        /// Constructs a payload request to a specified session and topic.
        /// </summary>
        ///
        /// <param name="session">
        /// The topic session.
        /// </param>
        ///
        /// <param name="topic">
        /// The topic object.
        /// </param>
        public TopicRequestor(TopicSession session, Topic topic)
        {
            this.session = session;
            this.topic = topic;

            // The temporary topic is created first because the subscriber is bound to it, and it
            // is the reply address every request carries.
            this.tempTopic = session.CreateTemporaryTopic();
            this.publisher = session.CreatePublisher(topic);
            this.subscriber = session.CreateSubscriber(this.tempTopic);
        }

        /// <summary>
        /// Publishes a request message to its specified topic, and waits for the response.
        /// </summary>
        ///
        /// <param name="message">
        /// The message to be published.
        /// </param>
        ///
        /// <returns>
        /// The response message.
        /// </returns>
        public Message Request(Message message)
        {
            // Sets ReplyTo on the caller's own message, so after the call that message still
            // points at this requestor's temporary topic.
            message.ReplyTo = this.tempTopic;
            this.publisher.Publish(message);
            // The reply is the next message the subscriber delivers from the temporary topic.
            // Requests and replies are matched only through that topic.
            return this.subscriber.Receive();
        }

       /// <summary>
       /// Closes the topic and deletes the temporary topic.
       /// </summary>
       ///
       /// <exception cref="EMSException">
       /// Failed to close the requestor. This does not happen in current implementation.
       /// </exception>
        public void Close()
        {
            // Closes the session passed to the constructor, which the caller may also be using;
            // that session is unusable after Close. Closing it first also closes the publisher and
            // subscriber created on it, which Delete's remarks require before the topic is
            // removed.
            this.session.Close();
            this.tempTopic.Delete();
        }
    }
}
