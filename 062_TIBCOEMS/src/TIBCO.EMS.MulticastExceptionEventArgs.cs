using System;

namespace TIBCO.EMS
{
    /// <summary>
    /// The EMSMulticastExceptionEventArgs class provides detailed information for EMS Exceptions
    /// raised in a EMS Multicast consumer.
    /// </summary>

    public class EMSMulticastExceptionEventArgs : EventArgs
    {
        /// <summary>
        /// The fields are set only in the constructor, and no code shown here changes them
        /// afterwards.
        /// </summary>
        private EMSException _e = null;
        private Connection _connection = null;
        private Session _session = null;
        private MessageConsumer _consumer = null;

        /// <summary>
        /// Only code inside this assembly can build the event data; callers outside receive it from
        /// the multicast consumer and cannot create it themselves.
        /// </summary>
        internal EMSMulticastExceptionEventArgs (Connection connection, Session session, MessageConsumer consumer, EMSException emse)
        {
            // The constructor stores its arguments without null checks, so any of the four
            // properties can return null if null was passed in.
            _connection = connection;
            _session = session;
            _consumer = consumer;
            _e = emse;
        }

        /// <summary>
        /// <p> Returns
        ///     <b>EMSException</b>
        ///     the exception object which caused this event
        /// </p>
        /// </summary>
        public EMSException Exception
        {
            get { return _e; }
        }

        /// <summary>
        /// <p> Returns
        ///     <b>Connection</b>
        ///     the Connection that is in progress
        /// </p>
        /// </summary>
        public Connection Connection
        {
            get { return _connection; }
        }

        /// <summary>
        /// <p> Returns
        ///     <b>Session</b>
        ///     the Session that is in progress
        /// </p>
        /// </summary>
        public Session Session
        {
            get { return _session; }
        }

        /// <summary>
        /// <p> Returns
        ///     <b>MessageConsumer</b>
        ///     the MessageConsumer that is in progress
        /// </p>
        /// </summary>
        public MessageConsumer Consumer
        {
            get { return _consumer; }
        }
    }
}
