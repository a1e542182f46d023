namespace DorraNo.IxlaNex.API.News
{
    /// <summary>
    /// Log level. OR'ing log levels will get log data from each level
    /// </summary>
    public enum LogLevel
    {
        /// <summary>
        /// log error messages
        /// </summary>
        Error = 1,

        /// <summary>
        /// log warning messages
        /// </summary>
        Warning = 2,

        /// <summary>
        /// log information messages
        /// </summary>
        Info = 4,

        /// <summary>
        /// log full detail
        /// </summary>
        Verbose = 8
    };


    /// <summary>
    /// Log module (i.e. part of the library to log on)
    /// </summary>
    public enum ModuleLogID
    {
        /// <summary>
        /// log on all modules (except trace)
        /// </summary>
        Error = 0,

        /// <summary>
        /// trace (not used in this version)
        /// </summary>
        Trace = 1,

        /// <summary>
        /// log on network connector (connection to the IxlaNex server)
        /// </summary>
        NetworkConnector = 2,

        /// <summary>
        /// log on byte transmitted on the socket
        /// </summary>
        SocketTxByte = 3,

        /// <summary>
        /// log on QUIP payload just before it is sent to the socket
        /// </summary>
        QuipTxPayload = 4,

        /// <summary>
        /// log on byte received on the socket
        /// </summary>
        SocketRxByte = 5,

        /// <summary>
        /// log on QUIP payload just after it is read from the socket
        /// </summary>
        QuipRxPayload = 6,

        /// <summary>
        /// log on message management (sockets cloning, ...)
        /// </summary>
        MessageMgr = 7,
        
        /// <summary>
        /// log on topic codes retrieval operations
        /// </summary>
        TopicCodesRetrieval = 8,

        /// <summary>
        /// log on ping retrieval operation
        /// </summary>
        PingService = 9,

        /// <summary>
        /// log errors from headline parser
        /// </summary>
        HeadlineError = 10,

        /// <summary>
        /// trace on API calls
        /// </summary>
        Application = 11,
        
        /// <summary>
        /// log on wire retrieval operations
        /// </summary>
        WireRetrieval = 12
    };

    /// <summary>
    /// Transaction state for a story
    /// </summary>
    public enum TransactionState
    {
        /// <summary>
        /// no transaction set
        /// </summary>
        None = 0,

        /// <summary>
        /// delete event
        /// </summary>
        Deleting = 1,

        /// <summary>
        /// update event
        /// </summary>
        Updating = 2,

        /// <summary>
        /// suspend event
        /// </summary>
        Suspending = 3
    };
    
}
