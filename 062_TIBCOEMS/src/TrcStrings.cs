/*
 * Holds the text templates for the client's trace output: composite format strings that
 * String.Format fills with connection, session, consumer, producer and message details. The short
 * literal strings near the end are fragments meant to be passed into the templates' leading slots,
 * for example "Queue" or "XA" ahead of "Connection". Most numeric slots use ",1:d", which pads to
 * a minimum width of one and prints the value as a decimal integer. With that specifier, an
 * integral argument prints as plain digits, while a floating-point argument makes String.Format
 * throw FormatException.
 */
namespace TIBCO.EMS {
using System;
/// <summary>
/// Internal class
/// </summary>
#pragma warning disable 1591 // Internal
sealed class TrcStrings
{
    // connection factory strings
    internal const string CLI_TRC_CF_CREATE_CONNECTION =   "{0} Create{1}Connection conn={2,1:d} {3}{4} UTC offset={5,1:d}";

    // connection strings
    internal const string CLI_TRC_CONNECTION_ON_EXCEPTION_BEFORE = "before exception callback conn={0,1:d} status={1}";
    /// <summary>
    /// The BEFORE and AFTER templates take the same two arguments, so a matching pair of trace
    /// lines brackets the exception callback. The status slot has no format specifier, so whatever
    /// object is passed prints through its ToString.
    /// </summary>
    internal const string CLI_TRC_CONNECTION_ON_EXCEPTION_AFTER =  "after exception callback conn={0,1:d} status={1}";
    /// <summary>
    /// Needs four arguments; slots 0 to 2 use the "d" specifier and must be integral, while the
    /// message id in slot 3 is printed as-is.
    /// </summary>
    internal const string CLI_TRC_CONN_RECEIVED_CORRUPTED_MSG =    "received corrupted message from daemon conn={0,1:d} number of consumer ids={1,1:d} seqid={2,1:d} msgid={3}";
    internal const string CLI_TRC_CONN_RECEIVED_MSG_FROM_DAEMON =  "received msg from daemon conn={0,1:d} seqid={1,1:d} msgid={2}";
    internal const string CLI_TRC_CONNECTION_CLOSE =               "{0}Connection Close conn={1,1:d}";
    /// <summary>
    /// Slots 0 and 1 take kind fragments such as CLI_TRC_QUEUE. With ("Queue", "Queue", 3, 7,
    /// false, 1), this yields "QueueConnection Create QueueSession conn=3 sess=7 transacted=False
    /// ackmode=1". A bool passed directly prints as "False", while CLI_TRC_FALSE gives the
    /// lowercase form.
    /// </summary>
    internal const string CLI_TRC_CONNECTION_CREATE_SESSION =      "{0}Connection Create {1}Session conn={2,1:d} sess={3,1:d} transacted={4} ackmode={5,1:d}";
    internal const string CLI_TRC_CONNECTION_SET_EXCEPTION_LISTENER = "Connection SetExceptionListener conn={0,1:d} Listener={1}";
    internal const string CLI_TRC_CONNECTION_START =               "{0}Connection Start conn={1,1:d}";
    internal const string CLI_TRC_CONNECTION_STOP =                "{0}Connection Stop conn={1,1:d}";
    internal const string CLI_TRC_CONNECTION_SET_CLIENT_ID =       "{0}Connection Set clientID={1} conn={2,1:d}";
    /// <summary>
    /// Pairs a connection number with the text of an exception's inner message, which goes in slot
    /// 1 unformatted.
    /// </summary>
    internal const string CLI_TRC_CONNECTION_LINKED_EXCEPTION_MESSAGE = "The underlying linked exception msg for conn={0,1:d} is: {1}";
    internal const string CLI_TRC_CONNECTION_MC_ON_EXCEPTION_BEFORE = "before multicast exception callback conn={0,1:d} status={1}";
    internal const string CLI_TRC_CONNECTION_MC_ON_EXCEPTION_AFTER =  "after multicast exception callback conn={0,1:d} status={1}";
    /// <summary>
    /// The error code in slot 1 must be integral because of ":d", while the channel name and
    /// description are printed as given.
    /// </summary>
    internal const string CLI_TRC_CONNECTION_MC_CHANNEL_STATUS = "Multicast channel status name={0} error={1,1:d} desc={2}";
    internal const string CLI_TRC_CONNECTION_MC_STATUS = "Multicast status consid={0,1:d} sessid={1,1:d} error={2,1:d} desc={3}";

    // session strings
    internal const string CLI_TRC_SESSION_ACK =                    "{0} acknowledge conn={1,1:d} sess={2,1:d} seqid={3,1:d} msgid={4} exception={5}";
    /// <summary>
    /// As with the connection templates, slot 0 takes a kind fragment, so the same template covers
    /// plain, queue, topic and XA sessions.
    /// </summary>
    internal const string CLI_TRC_SESSION_CLOSE =                  "{0}Session Close conn={1,1:d} sess={2,1:d}";
    internal const string CLI_TRC_SESSION_COMMIT =                 "{0}Session Commit conn={1,1:d} sess={2,1:d}";
    internal const string CLI_TRC_SESSION_CREATE_BROWSER =         "QueueSession Create QueueBrowser conn={0,1:d} sess={1,1:d} dest={2} msgsel=[{3}]";
    /// <summary>
    /// Slot 1 takes a consumer kind name such as CLI_TRC_QUEUE_RECEIVER. The selector is wrapped in
    /// brackets, so an empty selector still shows as "[]" rather than vanishing from the line.
    /// </summary>
    internal const string CLI_TRC_SESSION_CREATE_CONSUMER =        "{0}Session Create {1} conn={2,1:d} sess={3,1:d} cons={4,1:d} dest={5} type={6} msgsel=[{7}] nolocal={8}";
    /// <summary>
    /// Needs nine arguments, indexes 0 to 8; supplying fewer makes String.Format throw
    /// FormatException.
    /// </summary>
    internal const string CLI_TRC_SESSION_CREATE_DURABLE_SUBSCRIBER="{0}Session Create DurableSubscriber conn={1,1:d} sess={2,1:d} cons={3,1:d} dest={4} type={5} durname={6} msgsel=[{7}] nolocal={8}";
    internal const string CLI_TRC_SESSION_CREATE_PRODUCER =        "{0}Session Create {1} conn={2,1:d} sess={3,1:d} prod={4,1:d} dest={5} type={6}";
    internal const string CLI_TRC_SESSION_RECOVER =                "{0}Session Recover conn={1,1:d} sess={2,1:d}";
    internal const string CLI_TRC_SESSION_ROLLBACK =               "{0}Session Rollback conn={1,1:d} sess={2,1:d}";
    internal const string CLI_TRC_SESSION_SET_MSG_LISTENER =       "{0}Session SetMessageListener conn={1,1:d} sess={2,1:d} lsnr={3}";
    internal const string CLI_TRC_SESSION_UNSUBSCRIBE =            "{0}Session Unsubscribe conn={1,1:d} sess={2,1:d} durname={3}";
    /// <summary>
    /// The before and after templates share the same five arguments, so the two lines for one
    /// delivery can be matched by seqid and msgid.
    /// </summary>
    internal const string CLI_TRC_SESSION_BEFORE_ON_MESSAGE =      "before onMessage conn={0,1:d} sess={1,1:d} cons={2,1:d} seqid={3,1:d} msgid={4}";
    internal const string CLI_TRC_SESSION_AFTER_ON_MESSAGE =       "after onMessage conn={0,1:d} sess={1,1:d} cons={2,1:d} seqid={3,1:d} msgid={4}";
    internal const string CLI_TRC_SESSION_POST_MESSAGE =           "post msg conn={0,1:d} sess={1,1:d} cons={2,1:d} seqid={3,1:d} msgid={4}";

    // destination form of session strings
    internal const string CLI_TRC_SESSION_CREATE_DEST =            "{0}Session Create {1} conn={2,1:d} sess={3,1:d} dest={4}";

    // multicast session failover strings
    internal const string CLI_TRC_SESSION_REINIT_MULTICAST =		 "Re-initializing consumer with Server.  connid={0,1:d} sessid={1,1:d} consid={2,1:d}";
    /// <summary>
    /// The port in slot 3 has no format specifier, so it may be passed as a number or as text.
    /// </summary>
    internal const string CLI_TRC_SESSION_MDAEMON_CONNECT =		 "Connected to Multicast Daemon.  connid={0,1:d} sessid={1,1:d} consid={2,1:d} port={3}";
    internal const string CLI_TRC_SESSION_MC_INIT_FAIL =		 "Consumer multicast initializiation failure.  connid={0,1:d} sessid={1,1:d} consid={2,1:d}";
    internal const string CLI_TRC_SESSION_MC_INIT_FAIL_TCP =		 "Consumer multicast initilization failed but continuing with TCP.  connid={0,1:d} sessid={1,1:d} consid={2,1:d}";
    internal const string CLI_TRC_SESSION_MC_INIT_FAIL_CONT =		 "Consumer multicast initialization success.  connid={0,1:d} sessid={1,1:d} consid={2,1:d}";
    /// <summary>
    /// Adds a free-text reason in slot 3 to the three integral ids used by the other multicast
    /// consumer templates.
    /// </summary>
    internal const string CLI_TRC_SESSION_MC_REINIT_FAIL =		 "Consumer multicast failure occurred during failover. connid={0,1:d} sessid={1,1:d} consid={2,1:d} reason={3}";

    // message strings
    internal const string CLI_TRC_MESSAGE_ACKNOWLEDGE =            "Acknowledge Msg conn={0,1:d} sess={1,1:d} seqid={2,1:d} msgid={3}";
    /// <summary>
    /// Same four arguments as the acknowledge template, with the two integral ids first and the
    /// message id printed as-is.
    /// </summary>
    internal const string CLI_TRC_MESSAGE_RECOVER =                "Recover Msg conn={0,1:d} sess={1,1:d} seqid={2,1:d} msgid={3}";
    internal const string CLI_TRC_MESSAGE_EXPIRED =                "Msg Expired conn={0,1:d} sess={1,1:d} seqid={2,1:d} msgid={3}";

    // producer strings
    internal const string CLI_TRC_MESSAGE_PRODUCER_SEND =          "{0} Send conn={1,1:d} sess={2,1:d} prod={3,1:d} msgid={4}";
    /// <summary>
    /// Extends the plain send template with delivery mode, priority and time-to-live as trailing
    /// integral slots, so it needs eight arguments.
    /// </summary>
    internal const string CLI_TRC_MESSAGE_PRODUCER_SEND_EX =       "{0} Send conn={1,1:d} sess={2,1:d} prod={3,1:d} msgid={4} dlvmode={5,1:d} pri={6,1:d} ttl={7,1:d}";
    internal const string CLI_TRC_MESSAGE_PRODUCER_SEND_TO_DEST =  "{0} Send conn={1,1:d} sess={2,1:d} prod={3,1:d} dest={4} msgid={5}";
    /// <summary>
    /// The longest template here: nine arguments, with the destination inserted before the message
    /// id.
    /// </summary>
    internal const string CLI_TRC_MESSAGE_PRODUCER_SEND_TO_DEST_EX="{0} Send conn={1,1:d} sess={2,1:d} prod={3,1:d} dest={4} msgid={5} dlvmode={6,1:d} pri={7,1:d} ttl={8,1:d}";
    internal const string CLI_TRC_MESSAGE_PRODUCER_CLOSE =         "Producer Close conn={0,1:d} sess={1,1:d} prod={2,1:d}";
    internal const string CLI_TRC_MESSAGE_PRODUCER_SET_DELIVERY_MODE ="Producer Set DeliveryMode={0,1:d} conn={1,1:d} sess={2,1:d} prod={3,1:d}";
    /// <summary>
    /// The flag slot has no format specifier; it can take a bool, or the lowercase CLI_TRC_TRUE and
    /// CLI_TRC_FALSE constants.
    /// </summary>
    internal const string CLI_TRC_MESSAGE_PRODUCER_SET_DISABLE_MSGID ="Producer Set DisableMessageId={0} conn={1,1:d} sess={2,1:d} prod={3,1:d}";
    internal const string CLI_TRC_MESSAGE_PRODUCER_SET_DISABLE_TIMESTAMP="Producer Set DisableTimeStamp={0} conn={1,1:d} sess={2,1:d} prod={3,1:d}";
    internal const string CLI_TRC_MESSAGE_PRODUCER_SET_PRIORITY =     "Producer Set Priority={0,1:d} conn={1,1:d} sess={2,1:d} prod={3,1:d}";
    internal const string CLI_TRC_MESSAGE_PRODUCER_SET_TTL =       "Producer Set TimeToLive={0,1:d} conn={1,1:d} sess={2,1:d} prod={3,1:d}";

    // message consumer strings
    internal const string CLI_TRC_MESSAGE_CONSUMER_CLOSE =         "Consumer Close conn={0,1:d} sess={1,1:d} cons={2,1:d}";
    /// <summary>
    /// Slot 0 is appended directly to "Receive". For example, CLI_TRC_MESSAGE_CONSUMER_NOWAIT
    /// produces "before ReceiveNoWait ...", and an empty argument leaves plain "Receive". Timed
    /// receives have their own templates because they add the timeout.
    /// </summary>
    internal const string CLI_TRC_MESSAGE_CONSUMER_RECEIVE_BEFORE ="before Receive{0} conn={1,1:d} sess={2,1:d} cons={3,1:d}";
    internal const string CLI_TRC_MESSAGE_CONSUMER_RECEIVE_AFTER_MSG ="after Receive{0} conn={1,1:d} sess={2,1:d} cons={3,1:d} seqid={4,1:d} msgid={5}";
    internal const string CLI_TRC_MESSAGE_CONSUMER_RECEIVE_AFTER_NO_MSG ="after Receive{0} conn={1,1:d} sess={2,1:d} cons={3,1:d} no msg received";
    /// <summary>
    /// The timeout in slot 3 is formatted with ":d", so it must be an integral value.
    /// </summary>
    internal const string CLI_TRC_MESSAGE_CONSUMER_RECEIVE_TIMEOUT_BEFORE ="before ReceiveTimeout conn={0,1:d} sess={1,1:d} cons={2,1:d} timeout={3,1:d}";
    internal const string CLI_TRC_MESSAGE_CONSUMER_RECEIVE_TIMEOUT_AFTER_MSG ="after ReceiveTimeout conn={0,1:d} sess={1,1:d} cons={2,1:d} timeout={3,1:d} seqid={4,1:d} msgid={5}";
    internal const string CLI_TRC_MESSAGE_CONSUMER_RECEIVE_TIMEOUT_AFTER_NO_MSG ="after ReceiveTimeout conn={0,1:d} sess={1,1:d} cons={2,1:d} timeout={3,1:d} no msg received";
    internal const string CLI_TRC_MESSAGE_CONSUMER_SET_MSG_LISTENER =  "MsgConsumer SetMessageListener conn={0,1:d} sess={1,1:d} cons={2,1:d} lsnr={3}";
    internal const string CLI_TRC_MESSAGE_CONSUMER_SET_MSG_HANDLER =   "MsgConsumer SetMessageHandler conn={0,1:d} sess={1,1:d} cons={2,1:d} lsnr={3}";

    // xaresource strings
    internal const string CLI_TRC_XARESOURCE_COMMIT              = "xa commit conn={0,1:d} xid={1} onephase={2}";
    /// <summary>
    /// End and start carry both a session number and integral flags, while the other XA templates
    /// identify only the connection and the transaction id.
    /// </summary>
    internal const string CLI_TRC_XARESOURCE_END                 = "xa end conn={0,1:d} sess={1,1:d} xid={2} flags={3,1:d}";
    internal const string CLI_TRC_XARESOURCE_FORGET              = "xa forget conn={0,1:d} xid={1}";
    internal const string CLI_TRC_XARESOURCE_PREPARE             = "xa prepare conn={0,1:d} xid={1}";
    internal const string CLI_TRC_XARESOURCE_RECOVER             = "xa recover conn={0,1:d} flags={1,1:d}";
    internal const string CLI_TRC_XARESOURCE_ROLLBACK            = "xa rollback conn={0,1:d} xid={1}";
    internal const string CLI_TRC_XARESOURCE_START               = "xa start conn={0,1:d} sess={1,1:d} xid={2} flags={3,1:d}";

    // temp destination strings
    internal const string CLI_TRC_TEMP_DEST_DESTROY =              "Delete Temporary{0} conn={1,1:d} dest={2}";
    /// <summary>
    /// Slot 0 completes the word "Temporary". With ("Queue", 2, d), this gives "Create
    /// TemporaryQueue conn=2 dest=" followed by the text of d.
    /// </summary>
    internal const string CLI_TRC_TEMP_DEST_CREATE =               "Create Temporary{0} conn={1,1:d} dest={2}";

    // generic strings
    internal const string CLI_TRC_CONNECTION_FACTORY =             "ConnectionFactory";
    /// <summary>
    /// The fragments below have no placeholders. They are passed as arguments to fill the leading
    /// kind slots of the templates above.
    /// </summary>
    internal const string CLI_TRC_GENERIC =                        "";
    internal const string CLI_TRC_XA =                             "XA";
    internal const string CLI_TRC_QUEUE =                          "Queue";
    internal const string CLI_TRC_XAQUEUE =                        "XAQueue";
    internal const string CLI_TRC_TOPIC =                          "Topic";
    internal const string CLI_TRC_XATOPIC =                        "XATopic";
    /// <summary>
    /// Ends in "=", so a value written right after it reads as a labelled field.
    /// </summary>
    internal const string CLI_TRC_USER =                           "user=";
    /// <summary>
    /// Lowercase counterparts to what a bool prints through ToString, which is "True" or "False".
    /// </summary>
    internal const string CLI_TRC_TRUE =                           "true";
    internal const string CLI_TRC_FALSE =                          "false";
    /// <summary>
    /// Contains literal braces, so it works only as an argument. Used as a format string itself,
    /// String.Format would throw FormatException because "{set}" is not a valid format item.
    /// </summary>
    internal const string CLI_TRC_SET =                            "{set}";
    internal const string CLI_TRC_NOT_SET =                        "{not set}";

    /// <summary>
    /// Producer and consumer kind names that fill slot 1 of the session create-producer and
    /// create-consumer templates.
    /// </summary>
    internal const string CLI_TRC_PRODUCER =                       "Producer";
    internal const string CLI_TRC_QUEUE_SENDER =                   "QueueSender";
    internal const string CLI_TRC_TOPIC_PUBLISHER =                "TopicPublisher";
    internal const string CLI_TRC_CONSUMER =                       "Consumer";
    internal const string CLI_TRC_DURABLE =                        "Durable";
    internal const string CLI_TRC_QUEUE_RECEIVER =                 "QueueReceiver";
    internal const string CLI_TRC_TOPIC_SUBSCRIBER =               "TopicSubscriber";

    internal const string CLI_TRC_SESSION_AUTO_ACK =               "auto";
    internal const string CLI_TRC_SESSION_DUPSOK_ACK =             "dupsok";

    internal const string CLI_TRC_MESSAGE_CONSUMER_NOWAIT =        "NoWait";

    internal const string CLI_TRC_CONNECTION_RECONNECTED =         "Reconnected";
    internal const string CLI_TRC_CONNECTION_DISCONNECTED =        "Disconnected";

	// this is used for general messages that record stack traces
	internal const string CLI_TRC_STACKTRACE =						"StackTrace::\n{0}";
	/// <summary>
	/// Takes one argument, the inner exception's message, which is printed unformatted after
	/// "msg=".
	/// </summary>
	internal const string CLI_TRC_LINK_EXCEPTION_MSG =				"Link Exception: underlying exception msg={0}";
}
}
#pragma warning restore 1591 // Internal
