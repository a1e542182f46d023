/*
 * Gathers the fixed values that the client library shares: protocol and port defaults, numeric
 * codes for request and message kinds, codes for typed values and message fields, bit flags, and
 * the short string keys under which fields are named in connection, session, consumer, producer,
 * multicast and XA requests. It holds no state and runs no code. Because every member is a C#
 * const, each value is copied into the code that uses it when that code is compiled. Changing a
 * value here therefore takes effect only where the using code is rebuilt.
 */
using System;

namespace TIBCO.EMS
{
    /// <summary>
    /// The class is abstract and has only const members, so it is never instantiated and callers
    /// read values as Const.Name. With no access modifier it is internal, and each member is
    /// internal too, so nothing here is visible outside the assembly.
    /// </summary>
    abstract class Const
    {

        /// JMS specification version supported
        internal const String JMS_SPEC_VERSION = "1.0";
        /// <summary>
        /// The major and minor numbers repeat the "1.0" string above as integers. Nothing ties them
        /// together, so a version change must edit all three.
        /// </summary>
        internal const int JMS_SPEC_VERSION_MAJOR = 1;
        internal const int JMS_SPEC_VERSION_MINOR = 0;

        /// JMS provider name
        internal const String JMS_PROVIDER_NAME = "TIBCO Software Inc.";

        /// number of message priority levels
        internal const int _PRIORITY_COUNT = 10;

        /// minimum message priority
        internal const int _PRIORITY_MIN = 0;
        /// maximum message priority
        internal const int _PRIORITY_MAX = _PRIORITY_COUNT - 1;
        /// default message priority
        internal const int _PRIORITY_DEFAULT = 4;

        /// acknowledge message priority
        internal const int _ACKNOWLEDGE_PRIORITY = 5;
        /// publish message priority
        internal const int _PUBLISH_PRIORITY = 4;

        // resubmit fetch request on network exception

        internal const int _EXCEPTION_RESUBMIT_COUNT = 2;

        internal const int _MODE_MODEL_ = 0;
        internal const int _MODE_FULL_ = 1;

        /// <summary>
        /// 1000 * 60 evaluates to 60000, which is one minute if the unit is milliseconds. The
        /// default request priority below reuses the acknowledge priority of 5. That is one above
        /// the default message priority of 4 and inside the 0 to 9 range set by _PRIORITY_COUNT of
        /// 10.
        /// </summary>
        internal const int _DEFAULT_REQUEST_TIMEOUT = 1000 * 60;
        internal const int _DEFAULT_REQUEST_PRIORITY = _ACKNOWLEDGE_PRIORITY;

        /// default -- lazy connect everywhere, ACK everywhere
        internal const int NPSEND_MODE_DEFAULT = 0;
        /// never lazy connect, ACK everywhere
        internal const int NPSEND_MODE_ALWAYS = 1;
        /// always lazy connect, never ACK
        internal const int NPSEND_MODE_NEVER = 2;

        /// like DEFAULT, but for temp destinations ACK instead
        internal const int NPSEND_MODE_TEMP = 3;

        /// like DEFAULT, but for authenticated and temp destinations ACK instead
        internal const int NPSEND_MODE_AUTH = 4;

        /// like TEMP, but for authenticated and temp destinations ACK instead
        internal const int NPSEND_MODE_TEMP_AUTH = 5;

        internal const int _RECONNECT_OK = 0;
        internal const int _RECONNECT_FAILED = 1;

        // response status from operation

        internal const byte _RSTATUS_WAITING = 0;             // still waiting
        /// <summary>
        /// Apart from WAITING, which is 0, each status is a distinct single bit (1, 2, 4, 8). Any
        /// new status needs a value whose bit differs from these if statuses are ever tested bit by
        /// bit.
        /// </summary>
        internal const byte _RSTATUS_OK = 1;             // reply message
        internal const byte _RSTATUS_PUSHED = 2;             // message pushed
        internal const byte _RSTATUS_RESEND = 4;             // resend request
        internal const byte _RSTATUS_FAILED_CONN_REQUESTS = 8;             // cannot send request until reconnect

        // UINT64_NULL
        internal const Int64 _U64_NULL = unchecked(-1);

        /// <summary>
        /// _U64_NULL above is unchecked(-1) stored as a signed 64-bit value. All its bits are ones,
        /// the same pattern as UInt64.MaxValue. The packed marker 240 is outside the 120 to 122
        /// range of the size markers below, so the two kinds of marker have different byte values.
        /// </summary>
        internal const byte _U64_PACKED_NULL = 240;

        // magic stamp (cookie) on request

        internal const uint _RV_MAGIC = 0x9955EEAA;

        // _NEW_RECORD_MAGIC
        internal const int _NEW_RECORD_MAGIC = 2006559453;

        // EMSMSDTCFORMATID
        internal const int EMSMSDTCFORMATID = 84736688;

        // packing for large numbers

        // BYTE value holding the value
        internal const int _TINY_SIZE_ = 120;

        // next SHORT (2 bytes) holding the value
        internal const int _SHORT_SIZE_ = 121;

        // next LONG (8 bytes) holding the value
        internal const int _LONG_SIZE_ = 122;

        // max length of a
        // message segment encoded as 2 byte length
        internal const int _SHORT_SIZE_MAX_ = 30000;

        // destination type constants
        internal const int _GENERIC_ = 0;
        /// <summary>
        /// These values match _DEST_GENERIC_, _DEST_QUEUE_ and _DEST_TOPIC_ further down (0, 1, 2).
        /// The two sets are kept separately, so a change to one set does not carry over to the
        /// other.
        /// </summary>
        internal const int _QUEUE_ = 1;
        internal const int _TOPIC_ = 2;

        // IP protocol and port for communication with broker

        internal const int _PROTOCOL_TCP = 1;
        /// <summary>
        /// The transport codes run from 1 to 4. Naming uses 10 and goes with the "tibjmsnaming"
        /// scheme string that follows.
        /// </summary>
        internal const int _PROTOCOL_SSL = 2;
        internal const int _PROTOCOL_HTTP = 3;
        internal const int _PROTOCOL_HTTPS = 4;
        internal const int _PROTOCOL_NAMING = 10;

        internal const String _TIBJMSNAMING_PROTOCOL = "tibjmsnaming";

        // default URL for server
        internal const String _DEFAULT_BROKER = "tcp://localhost:7222";
        /// <summary>
        /// Host and port are also written out separately from _DEFAULT_BROKER. Each port exists
        /// both as a string and as an int (7222 plain, 7243 SSL). All these copies must be edited
        /// together or they will disagree.
        /// </summary>
        internal const String _DEFAULT_HOST = "localhost";
        internal const String _DEFAULT_PORT = "7222";
        internal const int _DEFAULT_PORT_NUM = 7222;
        internal const String _DEFAULT_SSL_PORT = "7243";
        internal const int _DEFAULT_SSL_PORT_NUM = 7243;

        // default user, clientID
        internal const String _DEFAULT_USER = "anonymous";
        internal const String _DEFAULT_CLIENT = "client";

        // temporary destination and service prefixes
        internal const String _TEMP_DEST_PREFIX = "$TMP$.";
        /// <summary>
        /// All three prefixes are the same "$TMP$." text. A name that starts with the prefix
        /// therefore does not show by itself whether it is a temporary topic or a temporary queue.
        /// </summary>
        internal const String _TEMP_TOPIC_PREFIX = "$TMP$.";
        internal const String _TEMP_QUEUE_PREFIX = "$TMP$.";

        // system queue for undelivered messages
        internal const String _UNDELIVERED_QUEUE = "$sys.undelivered";

        // default multicastd config
        internal const String _DEFAULT_MDAEMON_URL = "tcp://localhost:7444,tcp://localhost:7444";

        // important values from multicast configuration file
        internal const int _JMS_MC_ACTION_CONTINUE = 1;
        /// <summary>
        /// The three multicast action values 1, 2 and 3 are in the same order as the names
        /// CONTINUE, EXCEPTION and FAILOVER.
        /// </summary>
        internal const int _JMS_MC_ACTION_EXCEPTION = 2;
        internal const int _JMS_MC_ACTION_FAILOVER = 3;

        // message types

        internal const int _BYTES_MSG_ = 1;
        /// <summary>
        /// Message body kinds use 1 to 6. Confirmation and response codes start at 9, so 7 and 8
        /// are unused in this list.
        /// </summary>
        internal const int _STREAM_MSG_ = 2;
        internal const int _TEXT_MSG_ = 3;
        internal const int _OBJECT_MSG_ = 4;
        internal const int _MAP_MSG_ = 5;
        internal const int _DATA_MSG_ = 6;

        internal const int _CONFIRM_ = 9;
        internal const int _RESPONSE_OK_ = 10;
        internal const int _RESPONSE_ERR_ = 11;

        internal const int _INIT_CONNECTION_ = 12;
        internal const int _DESTROY_CONNECTION_ = 13;
        internal const int _START_CONNECTION_ = 14;
        internal const int _STOP_CONNECTION_ = 15;

        internal const int _INIT_SESSION_ = 16;
        internal const int _DESTROY_SESSION_ = 17;
        internal const int _RECOVER_SESSION_ = 18;
        internal const int _COMMIT_SESSION_ = 19;
        internal const int _ROLLBACK_SESSION_ = 20;

        internal const int _INIT_CONSUMER_ = 21;
        internal const int _DESTROY_CONSUMER_ = 22;
        internal const int _INIT_PRODUCER_ = 23;
        internal const int _DESTROY_PRODUCER_ = 24;
        internal const int _UNSUBSCRIBE_CONSUMER_ = 25;

        /// <summary>
        /// 26 is skipped between the unsubscribe code 25 and the consumer start code 27. A new code
        /// must not reuse any value already listed below.
        /// </summary>
        internal const int _START_CONSUMER_ = 27;
        internal const int _STOP_CONSUMER_ = 28;

        internal const int _RID_FLOW_REQUEST_ = 29;
        internal const int _FLOW_REQUEST_ = 30;
        internal const int _FLOW_RESPONSE_ = 31;

        internal const int _INIT_BROWSER_ = 32;
        internal const int _DESTROY_BROWSER_ = 33;
        internal const int _BROWSER_RETRIEVE_ = 34;

        internal const int _TMP_DEST_DESTROY_ = 35;
        internal const int _PURGE_RECORD_ = 36;
        internal const int _SET_CLIENTID_ = 37;

        /// <summary>
        /// Codes jump from 37 to 45 here, and from 58 to 70 after the SSL group. Each group of
        /// request kinds sits in its own band of numbers.
        /// </summary>
        internal const int _TMP_DEST_CREATE_ = 45;

        internal const int _SSL_RENEGOTIATE_PREREQUEST_ = 55;
        internal const int _SSL_RENEGOTIATE_REQUEST_ = 56;
        internal const int _SSL_RENEGOTIATE_PROCEED_ = 57;
        internal const int _SSL_RESET_TO_TCP_ = 58;

        internal const int _FT_INFO_ = 70;

        internal const int _XA_RECOVER_ = 80;
        internal const int _XA_START_ = 81;
        internal const int _XA_END_ = 82;
        internal const int _XA_PREPARE_ = 83;
        internal const int _XA_COMMIT_ = 84;
        internal const int _XA_ROLLBACK_ = 85;

        internal const int _ASYNC_CLIENT_CMD_ = 88;

        internal const int _RECOVER_MSG_ = 105;
        internal const int _RECOVER_CONSUMER_MSG_ = 106;

        internal const int _MDAEMON_INIT_CONNECTION_ = 110;
        internal const int _MDAEMON_CONNECTION_DESTROY_ = 111;
        internal const int _MDAEMON_CONNECTION_START_ = 112;
        internal const int _MDAEMON_CONNECTION_STOP_ = 113;

        internal const int _MDAEMON_CONSUMER_START_ = 114;
        internal const int _MDAEMON_CONSUMER_STOP_ = 115;
        internal const int _MDAEMON_CONSUMER_INIT_ = 116;
        internal const int _MDAEMON_CONSUMER_DESTROY_ = 117;

        internal const int _MDAEMON_STATS_ = 118;

        internal const int _ASYNC_MDAEMON_CMD_ = 119;

        internal const int _MULTICAST_CLIENT_NOTIFY_ = 120;
        internal const int _MULTICAST_CONFIG_ = 121;
        internal const int _MULTICAST_CONFIG_REQUEST_ = 122;
        internal const int _MULTICAST_CLIENT_STATUS_ = 123;
        internal const int _MULTICAST_DAEMON_STATUS_ = 124;
        
        /// <summary>
        /// Every code listed above is at most 124. The limit of 127 is the largest value a signed
        /// byte can hold.
        /// </summary>
        internal const int _LAST_TYPE_ = 127;

        // destination type to pattern

        internal const int _DEST_GENERIC_ = 0;
        internal const int _DEST_QUEUE_ = 1;
        internal const int _DEST_TOPIC_ = 2;

        // type + sequence.

        internal const int _NONE_ = 0xFF;

        /// <summary>
        /// Typed value codes run from 0 (_NULL_) to 18 (_SUBSTREAM_) with no gaps. _NONE_ is 0xFF,
        /// which is 255 and lies outside that range.
        /// </summary>
        internal const int _NULL_ = 0;
        internal const int _BOOL_ = 1;
        internal const int _BYTE_ = 2;
        internal const int _CHAR_ = 3;
        internal const int _SHORT_ = 4;
        internal const int _INT_ = 5;
        internal const int _LONG_ = 6;
        internal const int _FLOAT_ = 7;
        internal const int _DOUBLE_ = 8;
        internal const int _UTF8_ = 9;
        internal const int _BYTES_ = 10;
        internal const int _SUBMAP_ = 11;
        internal const int _SHORT_ARRAY_ = 12;
        internal const int _INT_ARRAY_ = 13;
        internal const int _LONG_ARRAY_ = 14;
        internal const int _FLOAT_ARRAY_ = 15;
        internal const int _DOUBLE_ARRAY_ = 16;
        internal const int _VARLONG_ = 17;
        internal const int _SUBSTREAM_ = 18;


        /// <summary>
        /// Field identifiers use 22 to 26 and 50 to 65. Neither band overlaps the typed value codes
        /// 0 to 18, so a field id never equals a value type code.
        /// </summary>
        internal const int _HEADER_ = 22;
        internal const int _PROPERTIES_ = 23;
        internal const int _BODY_ = 24;
        internal const int _DESTIDS_ = 25;
        internal const int _SEQ_ = 26;
        internal const int _TIMESTAMP_ = 50;
        internal const int _REDELIVERED_ = 51;
        internal const int _REPLY_ = 52;
        internal const int _MSGTYPE_ = 53;
        internal const int _MSGID_ = 54;
        internal const int _CORID_ = 55;
        internal const int _TXID_ = 60;
        internal const int _COMPRESSED_ = 61;
        internal const int _PRODUCER_ID_ = 62;
        internal const int _CLIENT_MSG_FLAGS_ = 63;
        internal const int _DELIVERY_COUNT_ = 64;
        internal const int _ENCODING_ = 65;

        // bit fields for _CLIENT_MSG_FLAGS_
        internal const int _MSGFLAG_PRESERVE_UNDELIVERED = 0x1;
        /// <summary>
        /// Each flag is a separate bit, so flags combine with bitwise OR. For example, TRACE |
        /// TRACE_BODY is 0x4 | 0x8 = 0xC, and adding IN_XA gives 0x1C.
        /// </summary>
        internal const int _MSGFLAG_DISABLE_SENDER = 0x2;
        internal const int _MSGFLAG_TRACE = 0x4;
        internal const int _MSGFLAG_TRACE_BODY = 0x8;
        internal const int _MSGFLAG_IN_XA = 0x10;

        /// <summary>
        /// Keeps the admin prefix, including its colon, as one string. Any code that compares a
        /// name against it must use the full text "&lt;$admin&gt;:".
        /// </summary>
        internal const String JMS_ADMIN_PREFIX = "<$admin>:";

        // fields for _INIT_CONNECTION_

        internal const String JMS_SESS_ID = "sessid";
        /// <summary>
        /// These are the text keys of fields, not display labels. Renaming one of these constants
        /// only changes the identifier, but editing its string value changes the key itself.
        /// </summary>
        internal const String JMS_USER = "user";
        internal const String JMS_PASS = "pass";
        internal const String JMS_CLIENTID = "clid";

        internal const String JMS_CONN_TYPE = "ctype";
        internal const String JMS_CONN_STATE = "cstate";
        internal const String JMS_CONN_STARTED = "cstarted";
        internal const String JMS_CONN_XA = "cxa";
        internal const String JMS_CONN_HAS_FT = "conft";
        internal const String JMS_CONN_ID = "conid";
        internal const String JMS_CONN_ADMIN = "admin";
        internal const String JMS_CONN_LICENSE = "lic";
        internal const String JMS_CONN_SSL = "cssl";
        /// <summary>
        /// The strings are kept short, and each key in this connection group is distinct within the
        /// group.
        /// </summary>
        internal const String JMS_REQUEST_TIMEOUT = "reqttl";

        internal const String JMS_CLIENT_HOST = "host";
        internal const String JMS_CLIENT_IPADDR = "ipaddr";

        internal const String JMS_SECURE = "secure";
        internal const String JMS_PRODUCER_FLOW_CONTROL = "pfc";
        internal const String JMS_COMPLIANT_TEMP_DESTS = "ctd";

        internal const String JMS_PING_INTERVAL = "pit";

        internal const String JMS_SERVER_HEARTBEAT_CLIENT = "shbc";
        internal const String JMS_CLIENT_TIMEOUT_SERVER = "ctms";

        internal const String JMS_PROVIDER_VERSION = "version";
        internal const String JMS_PROVIDER_VERSION_MAJOR = "major";
        internal const String JMS_PROVIDER_VERSION_MINOR = "minor";
        internal const String JMS_PROVIDER_VERSION_UPDATE = "update";

        internal const String JMS_CLIENT_TYPE = "cltype";
        internal const String JMS_SERVER_LISTEN_GROUP = "lgroup";

        internal const String JMS_CLIENT_TRACE_TARGET = "ctrc";
        internal const String JMS_CLIENT_TRACE_MILLIS = "ctrmillis";
        internal const String JMS_CLIENT_METRIC_CONNECTIONS = "conns";
        internal const String JMS_CLIENT_METRIC_BYTE_RATE = "bytes";

        internal const String JMS_COMPLIANT_CONSUMERS = "compc";

        internal const String JMS_NEW_TEMP_DESTS = "newtmp";

        internal const String JMS_SSL_AUTH_ONLY = "sau";
        internal const String JMS_CLIENT_SSL_AUTH_ONLY = "cau";

        internal const String JMS_NPSEND_MODE = "npsmd";

        internal const String JMS_SERVER_UTC = "svrutc";
        internal const String JMS_CLIENT_UTC = "cltutc";
        internal const String JMS_SERVER_NAME = "server";

        // fields for _INIT_SESSION_

        internal const String JMS_SESS_TRANSACTED = "tx";
        /// <summary>
        /// Session keys "tx" and "xa" are separate from the connection key "cxa" above. They are
        /// distinct strings for distinct settings.
        /// </summary>
        internal const String JMS_SESS_XA = "xa";
        internal const String JMS_SESS_ACKNOWLEDGE = "ac";
        internal const String JMS_SESS_TYPE = "stype";
        internal const String JMS_TXSESS_OK = "txok";

        internal const String JMS_CONSUMERS_STATE = "qcstate";

        internal const String JMS_MSG_ID_PREFIX = "msgid";
        internal const String JMS_MSG_SEQ = "msgseq";
        internal const String JMS_MSG = "msg";
        internal const String JMS_LAST_SEQ = "last";

        // fields for _ACKNOWLEDGE_MSG_

        internal const String JMS_SEQNO = "seqno";
        /// <summary>
        /// "seqno" and "seqs" differ only slightly. The constant name, not the string, is what
        /// callers should rely on.
        /// </summary>
        internal const String JMS_SEQ = "seqs";

        // fields for _INIT_PRODUCER_ and _INIT_CONSUMER_

        internal const String JMS_DEST = "dest";
        /// <summary>
        /// The destination type key goes with the numeric destination codes defined earlier in this
        /// class.
        /// </summary>
        internal const String JMS_DEST_TYPE = "dtype";
        internal const String JMS_NOLOCAL = "nolocal";
        internal const String JMS_DURABLE = "dname";
        internal const String JMS_SELECTOR = "selector";
        internal const String JMS_SELECTOR_BYTES = "selbytes";
        internal const String JMS_DELAY_RECEIVE = "delay";
        internal const String JMS_NO_PREFETCH = "nopre";
        /// <summary>
        /// Both the older "nopre" key and the "newnopre" key are defined. A caller picks one by
        /// constant name.
        /// </summary>
        internal const String JMS_NEW_NO_PREFETCH = "newnopre";

        internal const String JMS_DEST_ID = "destid";
        internal const String JMS_CONSUMER_ID = "consid";
        internal const String JMS_PRODUCER_ID = "prodid";

        /// <summary>
        /// "prodnew" is a separate key from "prodid" above. One names the producer id and the other
        /// a distinct setting.
        /// </summary>
        internal const String JMS_PRODUCER_NEW = "prodnew";

        internal const String JMS_DEST_ROUTED = "isrouted";
        internal const String JMS_ROUTED_CONSUMER_ID = "rconsid";
        internal const String JMS_CONSUMER_ACTIVE_ID = "cactid";

        // fields for _PROCESS_CMD_

        internal const String JMS_DELIVERED_LIST = "dlist";

        // fields for RESPONSE_ERR

        internal const String JMS_ERROR_CODE = "err";
        /// <summary>
        /// Error responses carry a code under "err" and text under "desc".
        /// </summary>
        internal const String JMS_ERROR_DESCRIPTION = "desc";

        // fields for _FLOW_CONTROL and _FLOW_RESPONSE_

        internal const string JMS_RID = "rid";
        /// <summary>
        /// The request id key "rid" is shared by the flow control request and the flow control
        /// response.
        /// </summary>
        internal const string JMS_FC_COUNT = "fcc";

        // fields for _MDAEMON_INIT_CONNECTION_
        internal const string JMS_MDCONN_ID = "mdconid";

        // fields for _MULTICAST_CLIENT_NOTIFY_
        internal const string JMS_MC_CLTRCLVL = "trclvl";
        /// <summary>
        /// The multicast trace level and the enabled flag use separate keys within the same notify
        /// group.
        /// </summary>
        internal const string JMS_MCAST_ENABLED = "mc_enabled";

        // fields for _MULTICAST_CONFIG_
        internal const string JMS_MC_CONFIG = "mc";
        /// <summary>
        /// "mdurl" has the same kind of content as _DEFAULT_MDAEMON_URL, a comma-separated list of
        /// tcp URLs.
        /// </summary>
        internal const string JMS_MC_MD_URL = "mdurl";
        internal const string JMS_MC_NUMCFG = "nmc";
        internal const string JMS_MC_GSI = "gsi";
        internal const string JMS_MC_SSM = "ssm";
        internal const string JMS_MC_GROUP = "grp";
        internal const string JMS_MC_SPORT = "sprt";
        internal const string JMS_MC_DPORT = "dprt";
        internal const string JMS_MC_PROPS = "props";

        // fields for _MULTICAST_CONFIG_REQUEST_
        internal const string JMS_MC_NAME = "name";

        // fields for _INIT_CONSUMER_
        internal const string JMS_OVERFLOW_POLICY = "op";
        /// <summary>
        /// The overflow policy, message limit, byte limit and prefetch keys are one or two letters.
        /// Each must stay distinct from every other key in the same request.
        /// </summary>
        internal const string JMS_MAXMSGS = "mm";
        internal const string JMS_MAXBYTES = "mb";
        internal const string JMS_PREFETCH = "pf";
        internal const string JMS_MC_ACTION = "action";

        // fields for _MULTICAST_CLIENT_STATUS_
        internal const string JMS_MC_CLIENT_EXCEPTION = "clex";

        // fields for XAXX messages
        internal const string JMS_XA_FLAGS = "xaflgs";
        /// <summary>
        /// XA fields carry flags, the transaction id and a timeout, plus a no-flush switch under
        /// "no_flush".
        /// </summary>
        internal const string JMS_XA_XID = "xid";
        internal const string JMS_XA_TIMEOUT = "xatmout";
        internal const string JMS_XA_NO_FLUSH = "no_flush";

        // internal multicast daemon protection
        internal const string JMS_CONSUMERS = "cons";
        /// <summary>
        /// Both keys here are short: "cons" for consumers and "ds" for the delivered set.
        /// </summary>
        internal const string JMS_DELIVERED_SET = "ds";
    }
}
