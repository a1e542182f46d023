using System;
using System.Collections;
using EMSTrace = TIBCO.EMS.Trace;

namespace TIBCO.EMS
{
    /// <summary>
    /// This class implements the JMS MessageConsumer interface.
    /// QueueReceiver and TopicSubscriber inherit from this class.
    /// <p>A consumer holds the messages the connection has posted to it until the session hands
    /// them out, either to Receive or to the listener and handlers through the session's
    /// dispatcher. The session's dispatch queue orders consumers by the priority of their next
    /// message, which is why a consumer is a DPQMember.</p>
    /// </summary>
    public class MessageConsumer : DPQMember
    {
        /// <summary>
        /// Flow-control credit on one link: the server asks for a reply after request messages,
        /// consumed counts what has been handed out since. The session's _ReplyToRid sends the
        /// count back and resets both.
        /// </summary>
        internal class FlowCounter
        {
            internal int request = 0;
            internal int consumed = 0;
        }

        internal MessageConsumer(Session session, Destination destination, string selector,
                                 string durableName, bool noLocal)
        {
            _session = session;
            _destination = destination;
            _selector = selector;
            _durableName = durableName;
            _noLocal = noLocal;
            _isQueue = destination is Queue;
        }

        internal Session _session = null;
        internal Destination _destination = null;
        internal string _selector = null;
        internal string _durableName = null;
        internal bool _noLocal = false;
        internal bool _isQueue = false;

        internal long _consid = 0;
        internal bool _closed = false;
        private object _lock = new object();

        // receive state, kept by the session (see Session._ProcessNoPrefetch)
        internal bool _activated = false;
        internal bool _receiving = false;
        internal int _receiveId = 0;
        internal bool _noPrefetch = false;
        internal bool _newNoPrefetch = false;
        private bool _needQuery = true;

        private bool _isRouted = false;
        private bool _isWildcard = false;
        private bool _forUndelivered = false;
        private bool _isMulticast = false;
        private bool _createdAsMulticast = false;

        /// <summary>Flow counters for the server link (0) and the multicast daemon link (1).</summary>
        internal FlowCounter[] _fc = new FlowCounter[] { new FlowCounter(), new FlowCounter() };

        private IMessageListener _listener = null;
        private event EMSMessageHandler _msgHandler;

        /// <summary>Messages posted and not yet handed out, higher priority first.</summary>
        private ArrayList _messages = new ArrayList();

        #region Internal state

        internal object Lock
        {
            get { return _lock; }
        }

        internal long ConsID
        {
            get { return _consid; }
            set { _consid = value; }
        }

        internal Destination Dest
        {
            get { return _destination; }
        }

        internal Session Session
        {
            get { return _session; }
        }

        internal bool IsActivated
        {
            get { return _activated; }
            set { _activated = value; }
        }

        internal bool IsRouted
        {
            get { return _isRouted; }
            set { _isRouted = value; }
        }

        internal bool IsWildcard
        {
            get { return _isWildcard; }
            set { _isWildcard = value; }
        }

        internal bool ForUndelivered
        {
            get { return _forUndelivered; }
            set { _forUndelivered = value; }
        }

        internal bool IsMulticast
        {
            get { return _isMulticast; }
            set { _isMulticast = value; }
        }

        internal bool CreatedAsMulticast
        {
            get { return _createdAsMulticast; }
            set { _createdAsMulticast = value; }
        }

        /// <summary>
        /// Whether a receive without wait should first make a round trip to the server, so that a
        /// message the server is about to push has arrived. Only queue consumers ask. The answer
        /// alternates, so one ReceiveNoWait queries once and then gives up; handing out a message
        /// arms the query again for the next call.
        /// </summary>
        internal bool NeedQuery
        {
            get
            {
                lock (_lock)
                {
                    if (!_isQueue)
                        return false;
                    bool query = _needQuery;
                    _needQuery = !query;
                    return query;
                }
            }
        }

        internal IMessageListener Listener
        {
            get { return _listener; }
            set { _listener = value; }
        }

        /// <summary>
        /// Next receive id for an activation. Ids are negative and counted down, so a message the
        /// server sends for this activation (its response id) can be told from one sent for an
        /// earlier one.
        /// </summary>
        internal void _ChangeReceiveId(int receiveId)
        {
            if (receiveId < 0 && receiveId > int.MinValue)
                _receiveId = receiveId - 1;
            else
                _receiveId = -1;
        }

        #endregion

        #region Message queue

        /// <summary>
        /// Priority of the next message, or -1 when none is waiting; the session's dispatch queue
        /// files the consumer by it.
        /// </summary>
        internal override int DPQPriority
        {
            get
            {
                if (_messages.Count == 0)
                    return -1;
                int priority = ((Message)_messages[0])._Priority;
                if (priority < Const._PRIORITY_MIN) return Const._PRIORITY_MIN;
                if (priority > Const._PRIORITY_MAX) return Const._PRIORITY_MAX;
                return priority;
            }
        }

        /// <summary>
        /// Queues a message posted by the connection. Returns false when the consumer is closed and
        /// the message was not taken.
        /// </summary>
        internal bool _AddMessage(Message message)
        {
            lock (_lock)
            {
                if (_closed)
                    return false;

                // The message belongs to the session of the consumer that takes it: copies of one
                // server message can go to consumers of different sessions.
                message.Consumer = this;
                message.Session = _session;
                // The server's flow-control request travels with the message as "fcc".
                if (message._linkType >= 0 && message._linkType < _fc.Length &&
                    message.PropertyExists(Const.JMS_FC_COUNT))
                {
                    try
                    {
                        _fc[message._linkType].request = message.GetIntProperty(Const.JMS_FC_COUNT);
                    }
                    catch (EMSException)
                    {
                    }
                }

                // Behind every message of the same or higher priority, so order is kept within a
                // priority.
                int index = _messages.Count;
                while (index > 0 && ((Message)_messages[index - 1])._Priority < message._Priority)
                    index--;
                _messages.Insert(index, message);
                return true;
            }
        }

        /// <summary>
        /// Takes the next message, or null when none is waiting. Each one taken counts against the
        /// flow-control credit of the link it came in on.
        /// </summary>
        internal Message NextMessage
        {
            get
            {
                lock (_lock)
                {
                    if (_messages.Count == 0)
                        return null;
                    Message message = (Message)_messages[0];
                    _messages.RemoveAt(0);
                    if (message._linkType >= 0 && message._linkType < _fc.Length)
                        _fc[message._linkType].consumed++;
                    _needQuery = true;
                    return message;
                }
            }
        }

        internal void _ClearMessages()
        {
            lock (_lock)
            {
                _messages.Clear();
            }
        }

        #endregion

        #region Handlers

        internal int GetMsgHandlerCount()
        {
            EMSMessageHandler handler = _msgHandler;
            if (handler == null)
                return 0;
            return handler.GetInvocationList().Length;
        }

        internal void AddMsgHandler(EMSMessageHandler handler)
        {
            _msgHandler += handler;
        }

        internal void RemoveMsgHandler(EMSMessageHandler handler)
        {
            _msgHandler -= handler;
        }

        /// <summary>
        /// Called by the session's dispatcher: passes the message to this consumer's handlers.
        /// </summary>
        internal void OnMessage(Message message)
        {
            EMSMessageHandler handler = _msgHandler;
            if (handler != null)
                handler(this, new EMSMessageEventArgs(message));
        }

        #endregion

        #region Public API

        public bool IsClosed
        {
            get { return _closed || _session.IsClosed; }
        }

        /// <summary>
        /// The listener that receives this consumer's messages asynchronously. Setting it starts
        /// the session's dispatcher; null stops asynchronous delivery for this consumer.
        /// </summary>
        public IMessageListener MessageListener
        {
            get
            {
                if (IsClosed)
                    throw new IllegalStateException("Consumer is closed");
                return _listener;
            }
            set
            {
                if (_session._connection._traceTarget != EMSTrace.NONE)
                {
                    EMSTrace.Write(_session._connection._traceTarget,
                                   "{0} SetMessageListener conn={1,1:d} sess={2,1:d} cons={3,1:d} lsnr={4}",
                                   _GetTypeStr(), _session._connection._connid, _session._sessid, _consid,
                                   (value != null ? "{set}" : "{not set}"));
                }
                _session._SetListener(this, value);
            }
        }

        /// <summary>
        /// Handlers that receive this consumer's messages asynchronously, as an alternative to
        /// MessageListener.
        /// </summary>
        public event EMSMessageHandler MessageHandler
        {
            add { _session._SetHandler(this, value, true); }
            remove { _session._SetHandler(this, value, false); }
        }

        /// <summary>Waits until a message arrives or the consumer is closed (then null).</summary>
        public Message Receive()
        {
            return _Receive(0L);
        }

        /// <summary>Waits at most timeout milliseconds; 0 waits without limit.</summary>
        public Message Receive(long timeout)
        {
            if (timeout < 0)
                throw new ArgumentException("Negative timeout");
            return _Receive(timeout);
        }

        /// <summary>Returns a waiting message, or null at once.</summary>
        public Message ReceiveNoWait()
        {
            return _Receive(-1L);
        }

        private Message _Receive(long timeout)
        {
            if (IsClosed)
                throw new IllegalStateException("Consumer is closed");
            return _session._Receive(this, timeout);
        }

        /// <summary>
        /// Closes the consumer: a blocked Receive returns null, waiting messages are dropped and
        /// the server is told. Closing twice is a no-op.
        /// </summary>
        public void Close()
        {
            lock (_lock)
            {
                if (_closed || _session.IsClosed)
                    return;
                // Marked first, so that a Receive woken by the session sees the consumer closed.
                _closed = true;
                _messages.Clear();
            }

            if (_session._connection._traceTarget != EMSTrace.NONE)
            {
                EMSTrace.Write(_session._connection._traceTarget,
                               "{0} Close conn={1,1:d} sess={2,1:d} cons={3,1:d}",
                               _GetTypeStr(), _session._connection._connid, _session._sessid, _consid);
            }
            _session._CloseConsumer(this);
        }

        internal string _GetTypeStr()
        {
            if (this is QueueReceiver) return "QueueReceiver";
            if (this is TopicSubscriber) return "TopicSubscriber";
            return "Consumer";
        }

        #endregion
    }
}
