namespace TIBCO.EMS
{
    // ****************************************************************
    // ********* Message Related Definitions Start here ***************
    // ****************************************
    /// <summary> Defines the selector names and their types defined in TIBCO EMS </summary>
    internal enum SelectorName
    {
        /// <summary>
        /// Standard header names use 1-6, and the extension headers start at 20, leaving 7-19
        /// unused.
        /// </summary>
        NAMEDeliveryMode = 1,
        NAMEPriority = 2,
        NAMEMessageID = 3,
        NAMETimestamp = 4,
        NAMECorrelationID = 5,
        NAMEType = 6,

        // name for TIBCO-proprietary headers are prefixed with NAMEX
        NAMEXUserID = 20,
        NAMEXAppID = 21,
        NAMEXDeliveryCount = 22,
        NAMEXGroupID = 23,
        NAMEXGroupSeq = 24,
        NAMEXProducerTXID = 25,
        NAMEXConsumerTXID = 26,
        NAMEXRcvTimestamp = 27,
        NAMEXState = 28
    }

    // ****************************************

    /// <summary> Defines basic selector operand tokens </summary>
    internal enum SelectorOperand
    {
        OPERAND_UNKNOWN = 0,
        OPERAND_IDENTIFIER = 1,
        OPERAND_STRING = 2,
        OPERAND_ARITHMETIC = 3,
        OPERAND_LOGICAL = 4,
        OPERAND_NUMBER = 5,
        OPERAND_NULL = 6
    }

    // ****************************************
    
    /// <summary> selector operand types </summary>
    internal enum SelectorOperandType
    {
        OPERAND_TYPE_NULL = 0,
        OPERAND_TYPE_VALUE = 1,
        OPERAND_TYPE_OPERATION = 2
    }

    // ****************************************

    /// <summary> Defines selector operation types</summary>
    internal enum SelectorOperation
    {
        OPERATION_NOT = 1,
        OPERATION_WAS_BETWEEN = 2
    }
    // ****************************************
    /// <summary> Defines SQL-like selector tokens </summary>
    internal enum SelectorTok
    {

        /// <summary>
        /// Values are not contiguous, with 22 and 23 sitting between 17 and 30, so they cannot
        /// serve as dense array indices.
        /// </summary>
        TOK_ZERO = 0,

        TOK_NAME = 1,
        TOK_STRING = 2,
        TOK_NUMBER_INTEGER = 3,
        TOK_NUMBER_FLOAT = 4,

        TOK_COMMA = 5,
        TOK_EQUAL = 6,          //'='
        TOK_NOT_EQUAL = 7,      //'<>'

        // for operator precedence
        TOK_BEGIN = 8,          //'('
        TOK_END = 9,            //')'

        TOK_LESS = 10,          //'<'
        TOK_LESS_THAN = 11,     //'<='
        TOK_GREATER = 12,       //'>'
        TOK_GREATER_THAN = 13,  //'>='

        // numeric operators
        TOK_PLUS = 14,          //'+'
        TOK_MINUS = 15,         //'-'
        TOK_MULTIPLY = 16,      //'*'
        TOK_DIVIDE = 17,        //'/'

        // not a token, temporary for grouping mechanism when typeflag == SELECTOR_TYPE_EXPRESSION
        TOK_EXPRESSION = 22,     


        // 30s:      Keywords

        TOK_KEY_NULL = 30,      // null
        TOK_KEY_TRUE = 31,      // true
        TOK_KEY_FALSE = 32,     // false
        TOK_KEY_UNKNOWN = 33,   // unknown

        TOK_KEY_AND = 40,       // AND
        TOK_KEY_OR = 41,        // OR

        TOK_KEY_NOT = 42,       // NOT
        TOK_KEY_IS = 43,        // IS

        TOK_KEY_IN = 44,        // IN
        /// <summary>
        /// Out of numeric order: 23 follows TOK_EXPRESSION's 22, not the 40s keywords it is listed
        /// with.
        /// </summary>
        TOK_IN_ARRAY = 23,      // temporary

        TOK_KEY_BETWEEN = 45,   // BETWEEN
        TOK_KEY_LIKE = 46,      // LIKE
        TOK_KEY_ESCAPE = 47     // ESCAPE

    }
    // ****************************************
    /// <summary> Defines selector token error codes </summary>
    internal enum SelectorTokens
    {
        TOKEN_OK = 0,

        TOKEN_STRING_NOT_TERMINATED = 1,
        TOKEN_NOT_TERMINATED = 2,

        TOKEN_INVALID_SYNTAX = 3,
        /// <summary>
        /// These three reuse values 1 and 2 of the error codes above, so a number alone cannot be
        /// mapped back to one name, and Enum.ToString returns one of the duplicates.
        /// </summary>
        TOKEN_STRING_ASCII = 1,
        TOKEN_STRING_UNICODE = 2,
        TOKEN_STRING_HAS_ESCAPE = 4

    }
    // ****************************************

    //*****************************************************************
    //*********** Message Related Definitions End here ****************
    //*****************************************************************


    // -------------------------------------

    /// <summary>SessionModes that are supported by TIBCO EMS .NET </summary>
    public enum SessionMode
    {
        /// <summary>
        /// Values 0-3 are the standard acknowledge modes and 22-24 are extensions.
        /// CreateTopicSession's int overload casts straight to this enum.
        /// </summary>
        SessionTransacted = 0,
        AutoAcknowledge = 1,
        ClientAcknowledge = 2,
        DupsOkAcknowledge = 3,
        NoAcknowledge = 22,
        ExplicitClientAcknowledge = 23,
        ExplicitClientDupsOkAcknowledge = 24
    }

    // -------------------------------------
    
    /// <summary> TIBCO EMS Message delivery modes </summary>
    public enum MessageDeliveryMode
    {
        /// <summary>delivery mode is non-persistent </summary>
        NonPersistent = 1,

        /// <summary>delivery mode is persistent </summary>
        Persistent = 2,

        /// <summary>this is a TIBCO proprietary mode: Reliable Delivery mode </summary>
        ReliableDelivery = 22
    }

    // -------------------------------------

    /// <summary> SSL certificate store types </summary>
    public enum EMSSSLStoreType
    {
        EMSSSL_STORE_TYPE_FILE = 0,
        EMSSSL_STORE_TYPE_SYSTEM = 1,
        /// <summary>
        /// DEFAULT shares value 1 with SYSTEM, so the default store is the system store and the two
        /// names cannot be told apart at run time.
        /// </summary>
        EMSSSL_STORE_TYPE_DEFAULT = 1
    }

    /// <summary>Defines error codes used by the EMS .NET component layers</summary>
    internal enum Status
    {
        // client API errors
        OK = 0,
        /// <summary>
        /// Codes have gaps, such as 23-26 and 29, and a number not listed here has no name in this
        /// enum.
        /// </summary>
        ILLEGAL_STATE = 1,         /* bug in client */

        INVALID_CLIENT_ID = 2,
        INVALID_DESTINATION = 3,
        INVALID_SELECTOR = 4,

        /* EMSException for client's onException handlers: */
        EXCEPTION = 5,

        SECURITY_EXCEPTION = 6,

        /* message: */
        MSG_EOF = 7,
        MSG_INVALID_FORMAT = 8,
        MSG_NOT_READABLE = 9,
        MSG_NOT_WRITEABLE = 10,

        /* connectivity EMS errors */
        SERVER_NOT_CONNECTED = 11,
        VERSION_MISMATCH = 12,
        SUBJECT_COLLISION = 13,
        INVALID_SERVER = 14,
        INVALID_PROTOCOL = 15,
        PROTOCOL_UNSUPPORTED = 16,
        INVALID_HOSTNAME = 17,
        INVALID_PORT = 18,

        /* magical allocation failures: */
        NO_MEMORY = 19,            /* usually, no memory */

        /* argument errors: */
        INVALID_ARG = 20,

        /// <summary>
        /// The comment below this member refers to SERVER_LIMIT.
        /// </summary>
        SERVER_LIMIT = 21,
        /* max number of client sessions exceeded */

        /* applications should not get this error from the API: */
        MSG_DUPLICATE = 22,
      
        NOT_PERMITTED = 27,
      
        SERVER_RECONNECTED = 28,

        /* properties API errors */
        INVALID_NAME = 30,
        INVALID_TYPE = 31,
        INVALID_SIZE = 32,
        INVALID_COUNT = 33,

        NOT_FOUND = 35,

        ID_IN_USE = 36,
        ID_CONFLICT = 37,

        CONVERSION_FAILED = 38,


        INVALID_MSG = 42,
        INVALID_FIELD = 43,
        INVALID_INSTANCE = 44,
        CORRUPT_MSG = 45,

        TIMEOUT = 50,
        INTR = 51,

        QUEUE_LIMIT_EXCEEDED = 52,
        MEM_LIMIT_EXCEEDED = 53,

        INVALID_TIME_INTERVAL = 64,

        INVALID_IO_SOURCE = 65,

        /* OS API error */
        OS_ERROR = 68,

        INSUFFICIENT_BUFFER = 70,
        EOF = 71,
        INVALID_FILE = 72,
        FILE_NOT_FOUND = 73,
        IO_FAILED = 74,
        NOT_FILE_OWNER = 80,

        ALREADY_EXISTS = 91,

        INVALID_CONNECTION = 100,
        INVALID_SESSION = 101,
        INVALID_CONSUMER = 102,
        INVALID_PRODUCER = 103,
        INVALID_USER = 104,
        INVALID_GROUP = 105,
        TRANSACTION_FAILED = 106,   /* transaction failed (overall) */
        TRANSACTION_ROLLBACK = 107, /* transaction rolled back */
        TRANSACTION_RETRY = 108     /* transaction not fully marked */
    }

    // -------------------------------------
    // Codes in the naming service's replies (LookupContext).

    public enum EMSDestinationType
    {
        QUEUE = Const._DEST_QUEUE_,
        TOPIC = Const._DEST_TOPIC_
    }

    public enum EMSConnectionFactoryType
    {
        UNIFIED = Const._GENERIC_,
        QUEUES = Const._QUEUE_,
        TOPICS = Const._TOPIC_
    }

    public enum EMSSSLEncodingType
    {
        EMSSSL_ENCODING_PEM = EMSSSL.ENCODING_PEM,
        EMSSSL_ENCODING_PKCS12 = EMSSSL.ENCODING_PKCS12
    }
}
