using System;
using System.Collections;
using EMSTrace = TIBCO.EMS.Trace;

/// <summary>
/// 
/// This class implements the JMS MessageProducer interface.
/// TopicPublisher and QueueSender inherit from this class.
/// The client uses this class to send the messages to Topic
/// or Queue. After creating the message producer, the client also
/// can set the properties like DisableMessageID, DisableTimestamp
/// deliveryMode, Priority and TimeToLive.
/// </summary>
namespace TIBCO.EMS
{
    /// <summary>
    /// 
    ///  This class implements the JMS MessageProducer interface.
    /// 
    /// An object implementing the MessageProducer interface is created by passing a
    /// <i>Destination</i> object to a message-producer creation method supplied by a
    /// session.  
    /// MessageProducer is the super type for all message producers.
    /// 
    /// After it has been created, the <c>MessageProducer</c> can be used to send
    /// messages.  It's methods are:
    /// 
    /// <list type="bullet">
    /// <item><description><c>Send</c> sends a message.  Several <c>Send</c> methods allow the user
    ///    to over-ride the producer's message properties.
    /// </description></item>
    /// <item><description><c>Close</c> closes the producer. 
    /// </description></item>
    /// </list>
    /// 
    /// The different modes of message are:  persistent, non-persistent, and reliable.
    /// For non-persistent messages, the server does not store the message, and only
    /// attempts to deliver it once.  The message is lost if the server goes down.
    /// For persistent messages, the server stores the message and will deliver it once.
    /// If the server goes down, the message is not lost, but is preserved and delivered
    /// after the server is restarted.  For reliable messages, the server attempts
    /// to deliver the message until it can be transmitted or until the message times out.
    /// 
    /// The <c>DeliveryMode</c> in a producer allows the administrator the user to set the default
    /// delivery mode for the connection.  If the delivery mode is set to 
    /// <c>Persistent</c>, the messages are sent with the <c>Persistent</c> mode
    /// regardless of what the producer sends the mode as, if the delivery mode 
    /// is <c>Reliable</c> and the producer sends with the Persistent mode, it
    /// will be sent with Persistent mode instead of Reliable mode.  However, if 
    /// the DeliveryMode is <c>Reliable</c> and the client sends with 
    /// <c>Persistent</c> or <c>Reliable</c>, the mode will be respected and the
    /// message will be sent as user requested.
    /// 
    /// The message properties <c>DisableMessageID</c>,<c>DisableMessageTimestamp</c> and the
    /// obsolete <c>DisableMessageTimestamp</c> are settable on the <c>MessageProducer</c>.  
    /// Setting them at the producer level will disable the setting of the
    /// <c>MessageId</c>, <c>Timestamp</c> and <c>Timestamp</c> values for
    /// all messages sent for the producer.
    /// Benefits for disabling the message ID and timestamp values
    /// are to increase performance and decrease message size, which will save
    /// the provider time and save it's clients' time that using the message.  
    /// TIBCO Enterprise Message Service provides these options
    /// for performance tuning purposes, however if an XA <c>Transaction</c>
    /// is used, they will not be disabled, regardless of what these flags
    /// are set to.
    /// </summary>
    /// <para>The message <c>TTL</c> and <c>Priority</c> are settable on the <c>Message</c>
    /// object, and are not on the producer.  These message properties determine
    /// how the messages are delivered to subscribers through the <c>Session</c>.</para>
    public class MessageProducer
    {
        /// <summary>
        /// The session is required: IsClosed, _Publish and the property setters all dereference it.
        /// A null destination means every send must name its own destination.
        /// </summary>
        internal MessageProducer(Session session, long prodid, Destination destination)
        {
            _session = session;
            _destination = destination;
            _prodid = prodid;
        }

        /// <summary>
        /// Returns the send-rate record for this message's destination, creating it only when
        /// create is true; with create false a missing record yields null, never a new one. A
        /// producer with a fixed destination keeps a single MRD directly in _trateData. An unbound
        /// producer keeps one Hashtable per kind (topics in _trateData, queues in _qrateData) keyed
        /// by the destination address.
        /// </summary>
        internal MRD _GetMRD(Message message, bool create)
        {
            MRD mrd = null;

            // For a bound producer the message destination is not consulted, so every send shares
            // one record.
            if (_destination != null)
            {
                if (_trateData == null && create)
                    _trateData = new MRD();
                // The cast is sound only because a bound producer never stores a Hashtable in
                // _trateData; the unbound branch below is the only place that does.
                return (MRD)_trateData;
            }

            Hashtable hash = null;
            // Anything that is not a Topic, queues included, goes to the queue table.
            if (message._Destination is Topic)
            {
                if (_trateData == null)
                {
                    if (!create)
                        return null;
                    _trateData = new Hashtable();
                }
                hash = (Hashtable)_trateData;
            }
            else
            {
                if (_qrateData == null)
                {
                    if (!create)
                        return null;
                    _qrateData = new Hashtable();
                }
                hash = (Hashtable)_qrateData;
            }

            // A Hashtable indexer returns null for a missing key rather than throwing, which is
            // what lets the null test below detect a first send to this address.
            mrd = (MRD)hash[message._Destination._address];
            if (mrd == null)
            {
                if (!create)
                    return null;
                mrd = new MRD();
                hash.Add(message._Destination._address, mrd);
            }
            return mrd;
        }

        /// <summary>
        /// Periodically trims the per-destination tables of an unbound producer. A time of 0 means
        /// "use the current clock". Bound producers hold a single record and are never trimmed.
        /// </summary>
        internal void _CleanupMRD(long time)
        {
            if (_destination != null)
                return;

            if (time == 0)
                time = Utilities.GetCurrentTimeInMillis();

            // The first call only records the starting time, so no sweep can happen until a full
            // _FC_CLEANUP_TIME has passed since then.
            if (_lastCleanupMRD == 0)
            {
                _lastCleanupMRD = time;
                return;
            }

            // Sweeps run at most once per _FC_CLEANUP_TIME (3000 ms). For example, with the last
            // sweep at 10000, a call at 12999 returns and a call at 13000 sweeps.
            if (time - _lastCleanupMRD < _FC_CLEANUP_TIME)
                return;

            _lastCleanupMRD = time;

            _CleanupMRDHash(_trateData, time);
            _CleanupMRDHash(_qrateData, time);
        }

        /// <summary>
        /// Removes records whose fc_time is at least _FC_CLEANUP_TIME older than time. A record
        /// seen with fc_time 0 is stamped and kept, so it survives at least one more sweep. Null
        /// and MRD values are ignored by the "as" cast.
        /// </summary>
        private void _CleanupMRDHash(Object obj, long time)
        {
            var hash = obj as Hashtable;
            if (hash == null)
                return;
            // Small tables are left alone; the threshold equals _FC_MAX_MSGS but is written as a
            // literal, so changing that field does not change it.
            if (hash.Count < 1024)
                return;

            IDictionaryEnumerator ie = hash.GetEnumerator();
            MRD mrd;
            // Keys are collected first and removed after the loop because modifying a Hashtable
            // while enumerating it invalidates the enumerator.
            ArrayList removed = new ArrayList();
            while (ie.MoveNext())
            {
                mrd = (MRD)ie.Value;
                if (mrd.fc_time == 0)
                {
                    mrd.fc_time = time;
                    continue;
                }

                if ((time - mrd.fc_time) < _FC_CLEANUP_TIME)
                    continue;

                removed.Add(ie.Key);
            }

            // remove from hash
            for (int i = 0; i < removed.Count; i++)
                hash.Remove(removed[i]);

        }

        // ******************************************************************
        // Internal definitions
        // ******************************************************************

        internal Destination _destination = null;
        /// <summary>
        /// The field defaults below apply to Send overloads that take no explicit mode, priority or
        /// time to live. _priority starts at 4 and _ttl at 0, meaning no expiration.
        /// </summary>
        internal Session _session = null;
        internal bool _disableMsgID = false;
        internal bool _disableMsgTimestamp = false;
        internal MessageDeliveryMode _mdeliveryMode = MessageDeliveryMode.Persistent;
        internal int _priority = 4;
        internal long _ttl = 0;
        internal long _prodid = 0;
        internal int _npsend_mode = 0;
        /// <summary>
        /// Guards _closed and the stamping and sending of a message in _Publish; Close takes it to
        /// flip _closed.
        /// </summary>
        internal Object _lock = new Object();
        internal bool _closed = false;

        /// <summary>
        /// These hold an MRD when the producer has a fixed destination, otherwise a Hashtable of
        /// address to MRD; only _GetMRD decides which.
        /// </summary>
        private Object _trateData = null;               // MRD or Hashtable
        private Object _qrateData = null;               // MRD or Hashtable
        private long _lastCleanupMRD = 0;

        /// <summary>
        /// These are static and not readonly, so changing one affects every producer in the
        /// process.
        /// </summary>
        internal static long _FC_CLEANUP_TIME = 3000; // time in msec to cleanup MRD entries
        internal static int _FC_MAX_MSGS = 1024;      // max entries in hash - cleanup if higher
        internal static int _FC_MAX_BYTES = 65536;    // max msg per sec - use FC when higher
        internal static long _FC_MAX_INTERVAL = 250;  // use FC if time bet msgs is less than this,

        // Whether a non-persistent send waits for the server's reply (the modes of
        // Tibems.SetNPSendCheckMode); unset means the connection's mode applies.
        internal const int NPSEND_UNSET = Tibems.NPSEND_CHECK_DEFAULT;
        internal const int WaitPersistentOnly = Tibems.NPSEND_CHECK_ALWAYS;
        internal const int NoWait = Tibems.NPSEND_CHECK_NEVER;
        internal const int WaitTemporary = Tibems.NPSEND_CHECK_TEMP_DEST;
        internal const int WaitTemporaryOrNonSecure = Tibems.NPSEND_CHECK_TEMP_AUTH;
        // and msg rate is exceeded.
        internal bool IsClosed
        {
            // A producer counts as closed once its session is, even if Close was never called on
            // it.
            get { return _closed || _session.IsClosed; }
        }

        internal long _ProdID
        {
            get { return _prodid; }
        }

        /// <summary>
        /// Validates and stamps the message, then hands it to the session, all under _lock, so
        /// concurrent sends on one producer are serialized. jmsdest must be null for a bound
        /// producer and non-null for an unbound one. ex only selects the trace format that includes
        /// mode, priority and time to live.
        /// </summary>
        internal void _Publish(Destination jmsdest, Message jmsmsg,
                                MessageDeliveryMode deliveryMode,
                                int priority, long timeToLive, bool ex)
        {
            Destination dest = null;
            Message msg = null;
            bool notify = false;

            // The checks run in a fixed order: closed, destination, null message, delivery mode,
            // priority, time to live. When several are wrong, the first one wins.
            lock (_lock)
            {
                if (IsClosed)
                {
                    throw new IllegalStateException("Producer is closed");
                }

                if (_destination != null && jmsdest != null)
                    throw new InvalidOperationException("Illegal to use destination for this producer");

                if (_destination == null && jmsdest == null)
                {
                    throw new InvalidDestinationException("Destination not specified");
                }

                if (jmsdest == null)
                {
                    dest = _destination;
                }
                else
                {
                    dest = jmsdest;
                }

                if (jmsmsg == null)
                {
                    throw new ArgumentException("null message object");
                }

                if (!Tibemsx.CheckDeliveryMode(deliveryMode, this))
                {
                    throw new ArgumentException("invalid delivery mode: " + deliveryMode);
                }

                // validate arguments to set msg properties
                if (priority < 0 || priority > 9)
                {
                    throw new ArgumentException("invalid priority value: " + priority);
                }
                if (timeToLive < 0)
                {
                    throw new ArgumentException("invalid time to live value: " + timeToLive);
                }

                // The caller's message object itself is modified, which is how the sender can read
                // MessageID and timestamps after Send returns.
                msg = jmsmsg;

                msg.Prodid = _prodid;
                msg.Priority = priority;
                msg.MsgDeliveryMode = deliveryMode;
                msg.Destination = dest;

                if (_disableMsgID == false)
                {
                    // The ID is the session prefix followed by a sequence value from Tibemsx, so
                    // IDs are unique only as far as that sequence is.
                    msg.MessageID = string.Concat(_session.MsgID, Tibemsx.ClientIDSeq);
                }
                else
                {
                    msg.MessageID = null;
                }

                // cts stays 0 when timestamps are disabled and no time to live is set; the session
                // receives that 0 as-is.
                long cts = 0;   // Don't fetch current timestamp unless needed
                if (_disableMsgTimestamp == false)
                {
                    cts = Utilities.GetCurrentTimeInMillis();
                    // Timestamp and Expiration both add the connection's _UTCoffset to the local
                    // clock, so the two stay comparable with each other.
                    msg.Timestamp = cts + _session._connection._UTCoffset;
                }

                // A time to live of 0 means the message never expires, and Expiration is written
                // as 0.
                if (timeToLive == 0)
                {
                    msg.Expiration = 0;
                }
                else
                {
                    if (cts == 0)
                    {
                        cts = Utilities.GetCurrentTimeInMillis();
                    }
                    // Example: with cts 1000, _UTCoffset 50 and timeToLive 500, Expiration is
                    // 1550.
                    msg.Expiration = cts + _session._connection._UTCoffset + timeToLive;
                }

                _session._Publish(this, msg, cts);

                // notify is never set in this method, so this copy-back does not run.
                if (notify)
                {
                    jmsmsg.Priority = msg.Priority;
                    jmsmsg.MsgDeliveryMode = msg.MsgDeliveryMode;
                    jmsmsg.Destination = msg.Destination;
                    jmsmsg.MessageID = msg.MessageID;
                    jmsmsg.Timestamp = msg.Timestamp;
                    jmsmsg.Expiration = msg.Expiration;
                }
            }// synchronized(this._lock)

            // log the result
            if (_session._connection._traceTarget != 0)
            {
                if (jmsdest == null && !ex)
                {
                    Trace.Write(_session._connection._traceTarget, "{0} Send conn={1,1:d} sess={2,1:d} prod={3,1:d} msgid={4}",
                                _GetTypeStr(),
                                _session._connection._connid,
                                _session._sessid,
                                _prodid,
                                msg._MessageID != null ? msg._MessageID : "{not set}");
                }
                else if (jmsdest == null && ex)
                {
                    Trace.Write(_session._connection._traceTarget, "{0} Send conn={1,1:d} sess={2,1:d} prod={3,1:d} msgid={4} dlvmode={5,1:d} pri={6,1:d} ttl={7,1:d}",
                                _GetTypeStr(),
                                _session._connection._connid,
                                _session._sessid,
                                _prodid,
                                msg._MessageID != null ? msg._MessageID : "{not set}",
                                deliveryMode, priority, timeToLive);
                }
                else if (jmsdest != null && !ex)
                {
                    Trace.Write(_session._connection._traceTarget, "{0} Send conn={1,1:d} sess={2,1:d} prod={3,1:d} dest={4} msgid={5}",
                                _GetTypeStr(),
                                _session._connection._connid,
                                _session._sessid,
                                _prodid,
                                dest._address,
                                msg._MessageID != null ? msg._MessageID : "{not set}");
                }
                else if (jmsdest != null && ex)
                {
                    Trace.Write(_session._connection._traceTarget, "{0} Send conn={1,1:d} sess={2,1:d} prod={3,1:d} dest={4} msgid={5} dlvmode={6,1:d} pri={7,1:d} ttl={8,1:d}",
                                _GetTypeStr(),
                                _session._connection._connid,
                                _session._sessid,
                                _prodid,
                                dest._address,
                                msg._MessageID != null ? msg._MessageID : "{not set}",
                                deliveryMode, priority, timeToLive);
                }
            }
        }

        /// <summary>
        /// Used only for trace output; a subclass that is neither TopicPublisher nor QueueSender
        /// reports "Producer".
        /// </summary>
        internal string _GetTypeStr()
        {
            string typeName = "";
            if (this is TopicPublisher) typeName = "TopicPublisher";
            else if (this is QueueSender) typeName = "QueueSender";
            else typeName = "Producer";
            return typeName;
        }

        // ******************************************************************
        // Public API
        // ******************************************************************

        /// <summary>
        /// Returns the default destination for this MessageProducer.
        /// If the producer is created with an unidentified destination then this value
        /// will be null. 
        /// 
        /// <para>
        /// The destination of an existing MessageProducer cannot be safely changed.  For this
        /// reason a ProducerDestination property does not exist.
        /// </para>
        /// 
        /// </summary>
        /// /// <exception cref="EMSException">If the producer has been closed or the operation fails due to an Internal Error</exception>
        /// <returns>the default destination, 
        /// if the producer has been closed.</returns>
        public Destination Destination
        {
            // Returns null for a producer created without a destination.
            get
            {
                if (IsClosed)
                {
                    throw new IllegalStateException("Producer is closed");
                }
                return _destination;
            }
        }

        /// <summary>
        /// Indicate whether the MessageProducer is allowed to disable sending the messageID.
        /// <para>It is not guaranteed that the producer will always set the JMSMessageID</para>
        /// <para>If the client calls the set operation on DisableMessageID and passes true, then the 
        /// MessageProducer is asking for permission to set the JMSMessageID false, it is defined to be false
        /// if and when setting the JMSMessageID is disabled.</para>
        /// </summary>
        /// /// <exception cref="EMSException">If the producer has been closed or the operation fails due to an Internal Error</exception>
        public bool DisableMessageID
        {
            get
            {
                if (IsClosed)
                {
                    throw new IllegalStateException("Producer is closed");
                }
                return _disableMsgID;
            }
            set
            {
                if (IsClosed)
                {
                    throw new IllegalStateException("Producer is closed");
                }

                _disableMsgID = value;
                if (_session._connection._traceTarget != 0)
                {
                    Trace.Write(_session._connection._traceTarget, "Producer Set DisableMessageId={0} conn={1,1:d} sess={2,1:d} prod={3,1:d}",
                            _disableMsgID ? "true" : "false",
                            _session._connection._connid,
                            _session._sessid,
                            _prodid);
                }
            }
        }

        /// <summary>
        /// <para>
        /// Indicate whether the <c>MessageProducer</c> is allowed to disable sending the messageID.
        /// </para>
        /// <para>
        /// It is not guaranteed that the producer 
        /// will always set the JMSTimestamp
        /// </para>
        /// </summary>
        /// /// <exception cref="EMSException">If the producer has been closed or the operation fails due to an Internal Error</exception>
        public bool DisableMessageTimestamp
        {
            get
            {
                if (IsClosed)
                {
                    throw new IllegalStateException("Producer is closed");
                }
                return _disableMsgTimestamp;
            }
            set
            {
                if (IsClosed)
                {
                    throw new IllegalStateException("Producer is closed");
                }

                _disableMsgTimestamp = value;
                if (_session._connection._traceTarget != 0)
                {
                    Trace.Write(_session._connection._traceTarget, "Producer Set DisableTimeStamp={0} conn={1,1:d} sess={2,1:d} prod={3,1:d}",
                            _disableMsgTimestamp ? "true" : "false",
                            _session._connection._connid,
                            _session._sessid,
                            _prodid);
                }
            }
        }

        /// <summary>
        /// The <c>DeliveryMode</c> value is set by the systems administrator and  may not be overwritten
        /// by the producer.
        /// 
        /// <para>
        /// This property is ignored if a <c>Session._Data notified</c> message arrives at the
        /// producer.
        /// </para>
        /// </summary>
        /// <see cref="DeliveryMode"/>
        /// /// <exception cref="EMSException">If the producer has been closed or the operation fails due to an Internal Error</exception>
        public int DeliveryMode
        {
            // Goes through MsgDeliveryMode, so the same validation and closed check apply. An int
            // that is not a defined enum value is cast without error and left for
            // CheckDeliveryMode to reject.
            get { return (int)MsgDeliveryMode; }
            set
            {
                MsgDeliveryMode = (MessageDeliveryMode)value;

                if (_session._connection._traceTarget != 0)
                {
                    Trace.Write(_session._connection._traceTarget, "Producer Set DeliveryMode={0,1:d} conn={1,1:d} sess={2,1:d} prod={3,1:d}",
                            value,
                            _session._connection._connid,
                            _session._sessid,
                            _prodid);
                }
            }
        }

        /// <summary>
        /// <para>
        /// The <c>DeliveryMode</c> value is set by the systems administrator and  may not be overwritten
        /// by the producer.
        /// 
        /// </para><para>
        /// This property is ignored if a <c>Session._Data notified</c> message arrives at the
        /// producer.
        /// </para>
        /// </summary>
        /// <seealso cref="MessageDeliveryMode"/>
        /// /// <exception cref="EMSException">If the producer has been closed or the operation fails due to an Internal Error</exception>
        public MessageDeliveryMode MsgDeliveryMode
        {
            get
            {
                if (IsClosed)
                {
                    throw new IllegalStateException("Producer is closed");
                }
                return _mdeliveryMode;
            }
            set
            {
                // The mode is validated before the closed check, so an invalid mode on a closed
                // producer raises ArgumentException rather than IllegalStateException.
                if (!Tibemsx.CheckDeliveryMode(value, this))
                {
                    throw new ArgumentException("Invalid delivery mode");
                }

                if (IsClosed)
                {
                    throw new IllegalStateException("Producer is closed");
                }
                _mdeliveryMode = value;

                if (_session._connection._traceTarget != 0)
                {
                    Trace.Write(_session._connection._traceTarget, "Producer Set DeliveryMode={0,1:d} conn={1,1:d} sess={2,1:d} prod={3,1:d}",
                            (int)_mdeliveryMode,
                            _session._connection._connid,
                            _session._sessid,
                            _prodid);
                }
            }
        }

        /// <summary>
        /// The <c>Priority</c> value is set by the systems administrator and may not be overwritten
        /// by the producer.
        /// 
        /// <para>
        /// Priorities are a number from 0 to 9, with 0 being the default.  The higher the number, the
        /// higher the priority.  The quality of service for priorities 8 and 9 are always three times
        /// higher than 6 and 7, and so forth.  For example, if you were to publish to messages to the 
        /// same destination, one with priority 8 and the other with priority 0, they are not guaranteed
        /// to leave the EMS server in any particular order.  Ten messages published with priority 8
        /// are guaranteed to get out before 1 message published with priority 0 is, however.
        /// </para>
        /// 
        /// This property is ignored if a <c>Session._Data notified</c> message arrives at the
        /// producer.
        /// 
        /// </summary>
        /// /// <exception cref="EMSException">If the producer has been closed or the operation fails due to an Internal Error</exception>
        public int Priority
        {
            get
            {
                if (IsClosed)
                {
                    throw new IllegalStateException("Producer is closed");
                }
                return _priority;
            }
            set
            {
                // Range 0 to 9 inclusive, matching the check in _Publish; the range is tested
                // before the closed state.
                if (value < 0 || value > 9)
                {
                    throw new ArgumentException("Invalid priority value: " + value);
                }

                if (IsClosed)
                {
                    throw new IllegalStateException("Producer is closed");
                }
                _priority = value;

                if (_session._connection._traceTarget != 0)
                {
                    Trace.Write(_session._connection._traceTarget, "Producer Set Priority={0,1:d} conn={1,1:d} sess={2,1:d} prod={3,1:d}",
                            _priority,
                            _session._connection._connid,
                            _session._sessid,
                            _prodid);
                }
            }
        }

        /// <summary>
        /// The <c>TimeToLive</c> value is set by the systems administrator and will be changed if it differs from
        /// the expiration in the set <c>Message</c>.
        /// 
        /// <para>
        /// If the expiration is the same as the time to live, the time to live will remain unchanged.
        /// The <c>TimeToLive</c> cannot be negative, and is measured in milliseconds.
        /// </para>
        /// 
        /// This property is ignored if a <c>Session._Data notified</c> message arrives at the
        /// producer.
        /// </summary>
        /// /// <exception cref="EMSException">If the producer has been closed or the operation fails due to an Internal Error</exception>
        public long TimeToLive
        {
            get
            {
                if (IsClosed)
                {
                    throw new IllegalStateException("Producer is closed");
                }
                return _ttl;
            }
            set
            {
                // Time to live is in milliseconds; 0 means no expiration. A negative value is
                // rejected before the closed check.
                if (value < 0)
                {
                    throw new ArgumentException("Negative value");
                }

                if (IsClosed)
                {
                    throw new IllegalStateException("Producer is closed");
                }

                _ttl = value;

                if (_session._connection._traceTarget != 0)
                {
                    Trace.Write(_session._connection._traceTarget, "Producer Set TimeToLive={0,1:d} conn={1,1:d} sess={2,1:d} prod={3,1:d}",
                            _ttl,
                            _session._connection._connid,
                            _session._sessid,
                            _prodid);
                }
            }
        }

        /// <summary>
        /// 
        /// This method sends a message to the specified topic or queue.  Since it takes a
        /// reference to a destination as a parameter, this function can be called with
        /// null instead of the Destination when using QueueSender or TopicPublisher.
        /// After the send succeeds, the client can get the message ID from the 
        /// message object that was passed in the second argument.
        /// 
        /// This send method overrides the default delivery mode, priority and
        /// time-to-live with the specified values. 
        /// 
        /// If the <c>MessageID</c> and <c>Timestamp</c> are turned off on the
        /// producer, they will still be turned off as well for the messages sent.
        /// 
        /// All message send methods block until Tibemsx acknowledges receipt of the
        /// message.  If the message is persistent, the Tibemsx will persist it
        /// to stable storage before acknowledging receipt of the message.
        /// </summary>
        /// <param name="dest">The message destination (it could be a topic
        /// or queue)
        /// </param>
        /// <param name="message">The message object
        /// </param>
        /// <exception cref="EMSException">If the producer has been closed or the operation fails due to an Internal Error</exception>
        public virtual void Send(Destination dest, Message message)
        {
            // Uses the producer defaults. Passing a non-null dest to a bound producer throws
            // InvalidOperationException.
            _Publish(dest, message, _mdeliveryMode, _priority, _ttl, false);
        }

        /// <summary>
        /// 
        /// This send method has arguments to set the delivery mode, priority
        /// and time to live.  Since it takes a reference to a destination as a parameter, this
        /// function can be called with null instead of the Destination when
        /// using QueueSender or TopicPublisher.
        /// 
        /// Setting priorities and TTL in this method does not mean that
        /// all messages sent will be kept by the server, or be delievered
        /// according to the priority.  The only guarantee for priority is that
        /// all messages with a higher priority are higher than messages with
        /// lower priorities (although priorities 8 and 9 are treated as one
        /// group, and 6 and 7 are treated as another).  Therefore, it is possible
        /// for a low-priority message never to get to the client at all. After the
        /// send succeeds, the client can get the message ID from the message object that
        /// was passed in the second argument.
        /// 
        /// This send method overrides the default delivery mode, priority and time-to-live
        /// with the specified values and the producer and sesssion settings are ignored.
        /// 
        /// If the <c>MessageID</c> and <c>Timestamp</c> are turned off on the
        /// producer, they will still be turned off as well for the messages sent.
        /// 
        /// All message send methods block until Tibemsx acknowledges receipt of the
        /// message.  If the message is persistent, the Tibemsx will persist it
        /// to stable storage before acknowledging receipt of the message.
        /// </summary>
        /// <param name="dest">The message destination (it could be a topic
        /// or queue)
        /// </param>
        /// <param name="message">The message object
        /// </param>
        /// <param name="deliveryMode">The default delivery mode
        /// </param>
        /// <param name="priority">The message priority level
        /// </param>
        /// <param name="timeToLive">The message time to live in milliseconds
        /// </param>
        /// <exception cref="EMSException">If the producer has been closed or the operation fails due to an Internal Error</exception>
        public virtual void Send(Destination dest, Message message, int deliveryMode, int priority, long timeToLive)
        {
            _Publish(dest, message, (MessageDeliveryMode)deliveryMode, priority, timeToLive, true);
        }
        /// <summary>
        /// 
        /// This send method has arguments to set the delivery mode, priority
        /// and time to live.  Since it takes a reference to a destination as a parameter, this
        /// function can be called with null instead of the Destination when
        /// using QueueSender or TopicPublisher.
        /// 
        /// Setting priorities and TTL in this method does not mean that
        /// all messages sent will be kept by the server, or be delievered
        /// according to the priority.  The only guarantee for priority is that
        /// all messages with a higher priority are higher than messages with
        /// lower priorities (although priorities 8 and 9 are treated as one
        /// group, and 6 and 7 are treated as another).  Therefore, it is possible
        /// for a low-priority message never to get to the client at all. After the
        /// send succeeds, the client can get the message ID from the message object that
        /// was passed in the second argument.
        /// 
        /// This send method overrides the default delivery mode, priority and time-to-live
        /// with the specified values and the producer and sesssion settings are ignored.
        /// 
        /// If the <c>MessageID</c> and <c>Timestamp</c> are turned off on the
        /// producer, they will still be turned off as well for the messages sent.
        /// 
        /// All message send methods block until Tibemsx acknowledges receipt of the
        /// message.  If the message is persistent, the Tibemsx will persist it
        /// to stable storage before acknowledging receipt of the message.
        /// </summary>
        /// <param name="dest">The message destination (it could be a topic
        /// or queue)
        /// </param>
        /// <param name="message">The message object
        /// </param>
        /// <param name="deliveryMode">The default delivery mode
        /// </param>
        /// <param name="priority">The message priority level
        /// </param>
        /// <param name="timeToLive">The message time to live in milliseconds
        /// </param>
        /// <exception cref="EMSException">If the producer has been closed or the operation fails due to an Internal Error</exception>
        public virtual void Send(Destination dest, Message message, MessageDeliveryMode deliveryMode, int priority, long timeToLive)
        {
            _Publish(dest, message, deliveryMode, priority, timeToLive, true);
        }

        /// <summary>
        /// 
        /// This send method uses the properties <c>DeliveryMode</c>,<c>Priority</c>,
        /// and <c>TimeToLive</c>.  Setting priorities in this method does not mean
        /// that all messages sent will be kept by the server, or be delievered
        /// according to the priority.  The only guarantee for priority is that
        /// all messages with a higher priority are higher than messages with
        /// lower priorities (although priorities 8 and 9 are treated as one
        /// group, and 6 and 7 are treated as another).  Therefore, it is possible
        /// for a low-priority message never to get to the client at all. After the
        /// send succeeds, the client can get the message ID from the message object that
        /// was passed in the second argument.
        /// 
        /// All message send methods block until Tibemsx acknowledges receipt of the
        /// message.  If the message is persistent, the Tibemsx will persist it
        /// to stable storage before acknowledging receipt of the message.
        /// </summary>
        /// <param name="message">The message object
        /// </param>
        /// <exception cref="EMSException">If the producer has been closed or the operation fails due to an Internal Error</exception>
        public virtual void Send(Message message)
        {
            // Valid only for a producer bound to a destination; on an unbound one _Publish throws
            // InvalidDestinationException.
            _Publish(null, message, _mdeliveryMode, _priority, _ttl, false);
        }

        /// <summary>
        /// 
        /// This send method let's a user pass in the desired delivery mode,
        /// priority and time to live in the message producer.  It will not
        /// use any of the control over delivery mode.  It will also use any
        /// delivery mode, priority or ttl values specified in the Producer
        /// and will use these values instead.  Setting priorities and TTL
        /// in this method does not mean that all messages sent will be kept
        /// by the server, or be delievered according to the priority.
        /// The only guarantee for priority is that all messages with a higher
        /// priority are higher than messages with lower priorities (although
        /// priorities 8 and 9 are treated as one group, and 6 and 7 are
        /// treated as another).  Therefore, it is possible for a low-priority message
        /// never to get to the client at all. After the
        /// send succeeds, the client can get the message ID from the message object that
        /// was passed in the second argument.
        /// 
        /// All message send methods block until Tibemsx acknowledges receipt of the
        /// message.  If the message is persistent, the Tibemsx will persist it
        /// to stable storage before acknowledging receipt of the message.
        /// </summary>
        /// <param name="message">The message object
        /// </param>
        /// <param name="deliveryMode">The delivery mode
        /// </param>
        /// <param name="priority">The message priority level
        /// </param>
        /// <param name="timeToLive">The message time to live in milliseconds
        /// </param>
        /// <exception cref="EMSException">If the producer has been closed or the operation fails due to an Internal Error</exception>
        public virtual void Send(Message message, int deliveryMode, int priority, long timeToLive)
        {
            _Publish(null, message, (MessageDeliveryMode)deliveryMode, priority, timeToLive, true);
        }

        /// <summary>
        /// 
        /// This send method let's a user pass in the desired delivery mode,
        /// priority and time to live in the message producer.  It will not
        /// use any of the control over delivery mode.  It will also use any
        /// delivery mode, priority or ttl values specified in the Producer
        /// and will use these values instead.  Setting priorities and TTL
        /// in this method does not mean that all messages sent will be kept
        /// by the server, or be delievered according to the priority.
        /// The only guarantee for priority is that all messages with a higher
        /// priority are higher than messages with lower priorities (although
        /// priorities 8 and 9 are treated as one group, and 6 and 7 are
        /// treated as another).  Therefore, it is possible for a low-priority message
        /// never to get to the client at all. After the
        /// send succeeds, the client can get the message ID from the message object that
        /// was passed in the second argument.
        /// 
        /// All message send methods block until Tibemsx acknowledges receipt of the
        /// message.  If the message is persistent, the Tibemsx will persist it
        /// to stable storage before acknowledging receipt of the message.
        /// </summary>
        /// <param name="message">The message object
        /// </param>
        /// <param name="deliveryMode">The delivery mode
        /// </param>
        /// <param name="priority">The message priority level
        /// </param>
        /// <param name="timeToLive">The message time to live in milliseconds
        /// </param>
        /// <exception cref="EMSException">If the producer has been closed or the operation fails due to an Internal Error</exception>
        public virtual void Send(Message message, MessageDeliveryMode deliveryMode, int priority, long timeToLive)
        {
            _Publish(null, message, deliveryMode, priority, timeToLive, true);
        }

        /// <summary>
        /// 
        /// This method closes the producer if it has not already been closed.
        /// </summary>
        /// <exception cref="EMSException">If the producer has been closed or the operation fails due to an Internal Error</exception>
        public void Close()
        {
            // Closing twice, or closing after the session has closed, is a silent no-op; only the
            // first effective call notifies the session.
            lock (_lock)
            {
                if (_closed || _session.IsClosed)
                {
                    return;
                }
                _closed = true;
            }// synchronized

            if (_session._connection._traceTarget != 0)
            {
                Trace.Write(_session._connection._traceTarget, "Producer Close conn={0,1:d} sess={1,1:d} prod={2,1:d}",
                        _session._connection._connid,
                        _session._sessid,
                        _prodid);
            }

            // The session is notified outside _lock.
            _session._CloseProducer(this);
        }

        /// <summary>
        /// Returns a string containing a description of the producer.
        /// <para>It could be null</para>
        /// <para>If there is no default destination, it returns null</para>
        /// </summary>
        /// <returns>the string description of the message</returns>
        public override string ToString()
        {
            // A property read that throws EMSException falls back to the plain "MessageProducer"
            // string.
            try
            {
                string destinationText;
                if (_destination == null)
                {
                    if (this is TopicPublisher) destinationText = "topic=null";
                    else if (this is QueueSender) destinationText = "queue=null";
                    else destinationText = "null";
                }
                else if (_destination is Topic)
                {
                    destinationText = "topic=" + ((Topic)_destination).TopicName;
                }
                else if (_destination is Queue)
                {
                    destinationText = "queue=" + ((Queue)_destination).QueueName;
                }
                else
                {
                    destinationText = "destination=" + _destination.ToString();
                }

                if (this is TopicPublisher)
                    return "TopicPublisher[" + destinationText + "]";
                else if (this is QueueSender)
                    return "QueueSender[" + destinationText + "]";

                return "MessageProducer[" + destinationText + "]";
            }
            catch (EMSException) { }  // just return common string

            return "MessageProducer";
        }
    }
}
