/*
 * Implements a messaging session on top of a Connection. It creates consumers, producers, browsers
 * and temporary destinations by sending request messages over the connection's link and checking
 * the replies, and it takes in the messages the connection posts through _PostMessage into
 * per-consumer queues. Those messages leave either through a synchronous _Receive that waits on
 * _dispatchLock, or through a Dispatcher thread that exists only while the async queue holds
 * consumers with callbacks. Each delivered message is recorded in _deliveredList or, for explicit
 * non-transacted sessions, in _deliveredMap, and those records drive the acknowledge, commit,
 * recover, rollback and close requests built in the shared _ackwire stream. Fault-tolerant
 * switches and XA rollbacks set _maxSequence so later posts can spot messages a consumer already
 * saw, and multicast consumers also register with a separate daemon link.
 */
using System;
using System.Collections;
using System.Xml.Serialization;

namespace TIBCO.EMS
{
  /// <summary>
  /// Five monitors guard the state: _sessionLock for server requests and the _closed flag,
  /// _dispatchLock for delivery waits and pulses, _localLock for the consumer list, async queue and
  /// dispatcher, _deliveredLock for delivered records, and _ackwireLock for dups-ok batches. Where
  /// they nest in this class, _dispatchLock or _sessionLock is taken before _localLock, _localLock
  /// before _deliveredLock, and _deliveredLock before _ackwireLock. Keeping that order in new code
  /// avoids introducing a lock cycle.
  /// </summary>
  public class Session
  {
    public const int SESSION_TRANSACTED = 0;
    public const int AUTO_ACKNOWLEDGE = 1;
    public const int CLIENT_ACKNOWLEDGE = 2;
    public const int DUPS_OK_ACKNOWLEDGE = 3;
    public const int NO_ACKNOWLEDGE = 22;
    public const int EXPLICIT_CLIENT_ACKNOWLEDGE = 23;
    public const int EXPLICIT_CLIENT_DUPS_OK_ACKNOWLEDGE = 24;

    /// <summary>
    /// Size threshold for the reusable send stream. After a send whose written length reaches 65536
    /// bytes, _Publish drops _sendStream, so the next publish allocates a fresh 256-byte stream
    /// instead of keeping a large buffer alive.
    /// </summary>
    private const int _maxCutoff = 65536;
    /// <summary>
    /// Mutable holder handed to ConsumerCB so the reply callback can pass the created consumer and
    /// its id back to _CreateConsumer. That method reads obj right after the request returns. obj
    /// stays null when no successful reply was processed.
    /// </summary>
    private class PTR
    {
      internal object obj = null;
      internal long long_val = 0L;
      public PTR()
      {
      }
    }
    /// <summary>
    /// Reply callback for consumer creation. On a successful reply it builds the local consumer
    /// from the reply's properties, registers it with the session and the connection, and stores it
    /// in the shared PTR.
    /// </summary>
    private class ConsumerCB : IResponseCallback
    {
      private Session     session = null;
      private Destination dest = null;
      private string      durableName = null;
      private string      messageSelector = null;
      private bool        noLocal = false;
      private PTR         ptr = null;
      internal ConsumerCB(Session session, Destination dest, string durableName,
                          string messageSelector, bool noLocal, PTR ptr)
      {
        this.session = session;
        this.dest = dest;
        this.durableName = durableName;
        this.messageSelector = messageSelector;
        this.noLocal = noLocal;
        this.ptr = ptr;
      }
      public void OnResponse(Message reply)
      {
        // A missing or non-reply response does nothing here, so ptr.obj stays null and
        // _CreateConsumer reports the failure from the response it got back.
        if (reply == null || reply.Type != Message.REPLY)
        {
        }
        else
        {
          try
          {
            bool isRouted = false;
            // consid and nopre are read before anything is created. If either read throws an
            // EMSException, the catch below leaves ptr.obj null and no consumer exists locally.
            long consid = reply.GetLongProperty("consid");
            bool noPrefetch = reply.GetBooleanProperty("nopre");
            // newnopre works as a presence flag: its value is ignored and any non-null property
            // marks the consumer for the newer no-prefetch protocol checked in
            // _StopConsumerReceive and _ProcessNoPrefetch.
            bool newNoPrefetch = (reply.GetObjectProperty("newnopre")!=null);
            //It's not an error, if the server gets consumer create request with
            //no "isrouted" property.
            try {isRouted = reply.GetBooleanProperty("isrouted");} catch(EMSException){}
            // Calls _AddConsumerLocally rather than _AddConsumer, so _sessionLock is not taken
            // inside this callback.
            MessageConsumer consumer =
              session._AddConsumerLocally(consid, session, dest,
                                          durableName, messageSelector, noLocal);
            consumer.IsRouted = isRouted;
            consumer._newNoPrefetch = newNoPrefetch;
            consumer._noPrefetch = noPrefetch;
            // Registering with the connection as well lets it find the consumer by id later, as
            // _ClearConsumerMessages(Hashtable) does through _GetConsumer.
            session.Connection._AddConsumer(consumer);
            // Writing into the shared holder is the only way the result reaches _CreateConsumer.
            ptr.obj = consumer;
            ptr.long_val = consid;
          }
          catch (EMSException)
          {
          }
        }
      }
    }
    /// <summary>
    /// Session-wide handler delegate. Its invocation-list length, read through
    /// _GetInvocationListLength, counts as a session callback in _Receive, _CreateConsumer,
    /// _AddConsumerLocally and _ProcessAsyncQueueChange.
    /// </summary>
    private event EMSMessageHandler _msgHandler;
    public Connection Connection { get{ return _connection; } }
    internal SessionMode AckMode { get { return _ackMode; } }
    internal bool FTMode { get { return _ftmode;}set{_ftmode=value;} }
    public bool IsClosed { get { return _closed; } }
    public long SessID { get { return _sessid; } }
    internal string MsgID{get{return _msgid;}set{_msgid=value;}}

    internal bool IsStarted{get{return _started;}set{_started=value;}}
    internal bool IsTxStarted{get{return _tx_started;}}

    internal Connection    _connection  = null;
    internal bool          _transacted  = false;
    internal bool          _tx_started  = false;
    internal SessionMode   _ackMode     = SessionMode.AutoAcknowledge;
    /// <summary>
    /// When true on a non-transacted session, _AddDelivered stores records in _deliveredMap keyed
    /// by CmID so single messages can be acknowledged or recovered. Otherwise they go into the
    /// ordered _deliveredList.
    /// </summary>
    internal bool          _explicit    = false;
    internal string        _uniqueid    = null;
    internal string        _msgid       = null;

    internal long    _sessid              = 0L;
    internal bool    _ftmode              = false;
    /// <summary>
    /// Upper bound for redelivery checks. It is copied from _deliveredMax on a fault-tolerant
    /// switch or XA rollback, and _PostMessage only looks for repeats among sequence ids at or
    /// below it.
    /// </summary>
    internal long    _maxSequence         = 0L;
    /// <summary>
    /// Highest sequence id handed out by _GetSyncMessage or _NextAsyncMessage. It is tracked for
    /// both delivery paths, not only the synchronous one.
    /// </summary>
    internal long    _deliveredMax        = 0L; //for synchronous receive
    internal bool    _closed              = false;
    /// <summary>
    /// Set by _Close. A synchronous receive that finds the session closed then throws with the
    /// connection's termination text instead of returning null.
    /// </summary>
    internal bool    _disconnected        = false;
    /// <summary>
    /// Sessions start in the started state. _Stop clears it, so _GetSyncMessage and
    /// _NextAsyncMessage hand out nothing until _Start sets it again and pulses the waiters.
    /// </summary>
    internal bool    _started             = true;
    /// <summary>
    /// True while a Recover request is outstanding. _PostMessage drops arriving messages and
    /// _DispatchAsyncMessage dispatches nothing during that window.
    /// </summary>
    internal bool    _recover             = false;
    /// <summary>
    /// Session-wide listener. _SetMessageIListener refuses to set a consumer listener while this is
    /// set, so the two never coexist.
    /// </summary>
    internal IMessageListener _listener   = null;
    internal string  UniqueID{get{return _uniqueid;}set{_uniqueid=value;}}
    internal object  _LocalLock{get{return _localLock;}}
    internal bool    _IsRecover{get{return _recover;}set{_recover=value;}}
    /// <summary>
    /// Reply callback for recovering a single message. It removes the first delivered record whose
    /// sequence id equals the reply's seqno. With no map or no match nothing changes, and an error
    /// reply is ignored.
    /// </summary>
    private class RecoverOneMsgCB : IResponseCallback
    {
      private Session thisSession = null;
      internal RecoverOneMsgCB(Session sessionInstance)
      {
        thisSession = sessionInstance;
      }
      public void OnResponse(Message reply)
      {
        IEnumerator  myenum = null;
        MsgId        mid = null;
        if (reply == null || reply.Type != Message.REPLY)
        {
          return;
        }
        long lvalue = reply.GetLongProperty("seqno");
        lock (thisSession._LocalLock)
        {
          // _LocalLock is taken before _deliveredLock, the same nesting used wherever both are
          // held.
          lock (thisSession._deliveredLock)
          {
            if (thisSession._deliveredMap != null)
              myenum = thisSession._deliveredMap.Values.GetEnumerator();
            if (myenum != null)
            {
              while (myenum.MoveNext())
              {
                mid = (MsgId)myenum.Current;
                if (lvalue == mid.SequenceID)
                {
                  // The break right after Remove stops further use of the Values enumerator, which
                  // a Hashtable invalidates once it has been changed.
                  thisSession._deliveredMap.Remove(mid.CmID);
                  break;
                }
              }
            }
          }
        }
      }
    }



    /// <summary>
    /// Shared reply callback for Recover and Rollback. On a successful reply it forgets every
    /// delivered record and empties every consumer's pending queue.
    /// </summary>
    private class RecoverCB : IResponseCallback
    {
      private Session thisSession = null;
      internal RecoverCB(Session sessionInstance)
      {
        thisSession = sessionInstance;
      }
      public void OnResponse(Message reply)
      {
        // _recover is cleared before the reply check, so even an error reply ends the recovering
        // state and lets dispatch resume.
        thisSession._IsRecover = false;
        if (reply == null || reply.Type != Message.REPLY)
        {
          return;
        }
        lock (thisSession._LocalLock)
        {
          thisSession._ClearDelivered();
          thisSession._ClearConsumerMessages();
        }
      }
    }
    /// <summary>
    /// Synchronized wrapper, yet additions and removals in this class are also made under
    /// _localLock, and index loops over it run under that lock.
    /// </summary>
    internal ArrayList _consumers = ArrayList.Synchronized(new ArrayList());
    internal ArrayList Consumers {get{return _consumers;}}
    /// <summary>
    /// Consumers that have asynchronous callbacks. It is null when there are none, and its size
    /// decides whether a Dispatcher thread exists (see _ProcessAsyncQueueChange). PositionMember
    /// moves a consumer according to whether it holds pending messages.
    /// </summary>
    private DPQueue   _asyncQueue = null;
    private object    _deliveredLock = new Object();
    /// <summary>
    /// Only one of these two stores is created, by _AddDelivered. _deliveredList keeps records in
    /// delivery order for transacted and non-explicit sessions. _deliveredMap keys them by CmID for
    /// explicit non-transacted sessions. Most helpers below check the list first and fall back to
    /// the map.
    /// </summary>
    private ArrayList _deliveredList = null;
    private Hashtable _deliveredMap = null;
    /// <summary>
    /// Redelivery index built by _buildRedeliveredMap after a switch. Each value is either one
    /// MsgId or an ArrayList of MsgIds when several consumers received the same sequence id.
    /// </summary>
    private Hashtable _redeliveredMap = null;
    /// <summary>
    /// Whoever is waiting on _dispatchLock: a consumer blocked in a synchronous receive, this
    /// session while the dispatcher waits, or null. _PostMessage pulses only when the new message
    /// matters to that owner, and _GetAsyncMessage refuses to run while a consumer owns it.
    /// </summary>
    private object    _dispatchOwner = null;

    /// <summary>
    /// Reply callback passed with the commit wire. On success it clears the delivered records. On
    /// an error reply carrying err 107 it also empties every consumer's queue under _LocalLock.
    /// </summary>
    class CommitCB : IResponseCallback
    {
      private Session thisSession = null;
      public CommitCB(Session sessionInstance)
      {
        thisSession = sessionInstance;
      }
      public void OnResponse(Message reply)
      {
        // If reading err from the error reply throws an EMSException, the catch leaves all state
        // unchanged.
        if (reply != null && reply.Type != Message.REPLY)
        {
          int err = -1;
          try
          {
            //FT_SWITCHED failed unacknowledged messages
            //invalidated their sequence id.
            err = reply.GetIntProperty("err");
            if (err == 107)
            {
              //Type of Consumer is not known, therefore will rely on
              //seqid to remove msg from messages cache
              lock (thisSession._LocalLock)
              {
                thisSession._ClearDelivered();
                thisSession._ClearConsumerMessages();
              }
            }
          }
          catch (EMSException)
          {
          }
        }
        else if (reply != null && reply.Type == Message.REPLY)
        {
          // Unlike the error branch, this clear runs without _LocalLock and takes only
          // _deliveredLock inside _ClearDelivered.
          thisSession._ClearDelivered();
        }
      }
    }
    /// <summary>
    /// Held while a request is sent to the server, together with the _closed check that must come
    /// right before it.
    /// </summary>
    internal object _sessionLock = new Object();
    /// <summary>
    /// Guards _consumers, _asyncQueue and _dispatcher, and is the lock under which consumers pop
    /// their next message.
    /// </summary>
    private  object    _localLock = new Object();
    private  Dispatcher _dispatcher = null;
    /// <summary>
    /// Monitor for delivery. Synchronous receivers and the dispatcher wait on it. Posting, _Start,
    /// _Close, _CloseConsumer and the end of each dispatch pulse it.
    /// </summary>
    private  object     _dispatchLock = new Object();
    private  CommitCB   _commitCB = null;
    /// <summary>
    /// _ackwire is the reusable buffer for acknowledge and commit wires. _ackwireStart is the
    /// offset of its control header, _ackwireSeqLenPos is where the length of the sequence list is
    /// patched in, _ackwireSeqLenStart is where the list entries begin, and _ackCount counts
    /// batched dups-ok entries not yet flushed.
    /// </summary>
    internal object     _ackwireLock  = new object();
    internal Stream     _ackwire = null;
    internal int        _ackCount = 0;
    internal int        _ackwireStart = 0;
    internal int        _ackwireSeqLenPos = 0;
    internal int        _ackwireSeqLenStart = 0;
    /// <summary>
    /// Consumer whose callback is running on the dispatch path. _CloseConsumer, _Stop and _Close
    /// wait on _dispatchLock while it is set, and the end of _DispatchAsyncMessage resets it and
    /// pulses all waiters.
    /// </summary>
    internal object     _inConsumerSubmit = null;

    private bool        _xarollback = false;
    internal bool       _xa = false;
    /// <summary>
    /// Set by _OnFTSwitch during an XA transaction. _Publish then refuses to send until
    /// _endXATransaction clears it.
    /// </summary>
    bool _xafailedover = false;
    EMSXid _currentXID = null;
    /// <summary>
    /// Reusable output stream for _Publish. It is only touched under _sessionLock.
    /// </summary>
    Stream _sendStream = null;

    /// <summary>
    /// Owns the background thread that calls _DispatchAsyncMessage in a loop until IsValid is
    /// cleared. The constructor starts the thread at once.
    /// </summary>
    class Dispatcher
    {
      private System.Threading.Thread _thread = null;
      private Session thisSession = null;
      /// <summary>
      /// Cleared by _Close, by _ProcessAsyncQueueChange when the async queue goes away, or by an
      /// interrupted wait. Both Run and _GetAsyncMessage check it, so the thread ends after its
      /// current wait or dispatch.
      /// </summary>
      internal bool    IsValid = true;
      internal Dispatcher(Session sessionInstance)
      {
        thisSession = sessionInstance;
        _thread = new System.Threading.Thread(
                      new System.Threading.ThreadStart(this.Run));
        _thread.Name = "EMS Session Dispatcher (" + thisSession.SessID + ")";
        // If reading the daemon setting throws, the thread simply stays a foreground thread.
        try {if (Tibemsx.IsDaemonDispatcher){_thread.IsBackground=true;}}
        catch(Exception){}
        Start();
      }
      internal System.Threading.Thread Thread{get{ return _thread; }}
      internal void Start()
      {
        _thread.Start();
      }
      public void Run()
      {
        System.Threading.Thread.SetData(
        System.Threading.Thread.GetNamedDataSlot("name"),
        "EMS Session Dispatcher (" + thisSession.SessID + ")");
        while (IsValid)
        {
          try
          {
            // Passing false makes each call block on _dispatchLock until a message is ready or the
            // dispatcher is invalidated.
            thisSession._DispatchAsyncMessage(this, false);
          }
          catch (EMSException)
          {
          }
          catch (Exception e)
          {
            // Non-EMS exceptions are printed and the loop goes on, so one failing dispatch does
            // not end the thread.
            Console.Error.WriteLine(
            "Exception has been thrown while dispatching messages:");
            Console.Error.WriteLine(e.StackTrace);
          }
        }
      }
    }

    /// <summary>
    /// Locked wrapper around _AddConsumerLocally for callers that are not on the creation reply
    /// path.
    /// </summary>
    internal MessageConsumer _AddConsumer(long consid, Session session,
                                          Destination dest, string durableName,
                                          string messageSelector, bool noLocal)
    {
      lock (_sessionLock)
      {
        return _AddConsumerLocally(consid, session, dest, durableName,
                                   messageSelector, noLocal);
      }
    }


    /// <summary>
    /// Captures the action code from a multicast status reply. It stays at 2 when the reply is an
    /// error or carries no action, and _processMulticastFailureAction treats 2 as failing consumer
    /// creation.
    /// </summary>
    class multicastStatusResponseCB : IResponseCallback
    {
      internal int action = 2;
      public void OnResponse(Message reply)
      {
        if (reply == null || reply.Type != Message.REPLY)
        {
          return;
        }
        try
        {
          this.action = reply.GetIntProperty("action");
        }
        catch
        {
          Console.WriteLine("Error - no action in multicast status response");
        }
      }
    }

    /// <summary>
    /// Returns the single consumer of a session used as a server-session client: null when there is
    /// none, and an exception when there is more than one.
    /// </summary>
    internal MessageConsumer _TempConsumer
    {
      get
      {
        lock (_localLock)
        {
          if (_consumers.Count > 1)
          {
            throw new EMSException("More than one consumer for ServerSession client");
          }
          if (_consumers.Count == 0)
          {
            return null;
          }
          return (MessageConsumer)_consumers[0];
        }
      }
    }

    /// <summary>
    /// While _currentXID is set on an XA session, _Publish marks outgoing messages as in XA and
    /// _shouldWait stops waiting for send replies.
    /// </summary>
    internal void _startXATransaction(EMSXid xid)
    {
      lock (_localLock){ _currentXID = xid;}
    }
    internal void _endXATransaction()
    {
      lock (_localLock)
      {
        // Ending the transaction also clears the failover flag, so sends that _Publish was
        // refusing after a switch are allowed again.
        _xafailedover = false;
        _currentXID = null;
      }
    }


    /// <summary>
    /// Builds the local consumer for a server-assigned id: a TopicSubscriber for topics, otherwise
    /// a QueueReceiver. It flags consumers of $sys.undelivered, adds the consumer to _consumers
    /// and, when a session callback already exists, to the async queue, and takes a reference on a
    /// temporary destination.
    /// </summary>
    private MessageConsumer _AddConsumerLocally(long consid, Session session,
                                                Destination dest, string durableName,
                                                string messageSelector, bool noLocal)
    {
      MessageConsumer consumer = null;
      Topic    topic = null;
      Queue    queue = null;
      if ((topic = (dest as Topic)) != null)
      {
        consumer = new TopicSubscriber(session, topic, messageSelector,
                                       durableName, noLocal);
      }
      else
      {
        // Every destination that is not a Topic takes the queue path.
        queue = (dest as Queue);
        consumer = new QueueReceiver(session, queue, messageSelector);
      }
      consumer.ConsID = consid;
      if (queue != null)
      {
        if ((queue.Address != null)&&queue.Address.Equals("$sys.undelivered"))
        {
          consumer.ForUndelivered = true;
        }
      }
      lock (_localLock)
      {
        _consumers.Add(consumer);
        // With a session-wide listener or handler, each new consumer must join the async queue, or
        // the dispatcher would never serve it.
        if (_asyncQueue != null &&
           (_listener != null || _GetInvocationListLength() > 0 ))
        {
          _asyncQueue.Add(consumer);
          _ProcessAsyncQueueChange();
        }
      }
      ITemporaryDestination temp = dest as ITemporaryDestination;
      if (temp != null)
      {
        // Each consumer on a temporary destination holds one reference, released again in
        // _CloseConsumer or _Close.
        temp._AddRefCount();
      }
      return consumer;
    }

    /// <summary>
    /// Creates a consumer on the server and locally. It builds the request (destination, type,
    /// session id, durable name, nolocal and compiled selector), then under _sessionLock checks the
    /// session and any temporary destination, sends the request and waits. ConsumerCB builds the
    /// consumer from the reply. Afterward the consumer is marked as wildcard and multicast setup
    /// runs if the reply asks for it. Tracing happens after the lock is released.
    /// </summary>
    internal MessageConsumer _CreateConsumer(Destination p_dest, string durableName,
                                           string messageSelector, bool noLocal,
                                           string consumerTypeStr)
    {
      Connection connection = _connection;
      if (p_dest == null)
      {
        throw new InvalidDestinationException("Destination is null");
      }
      Destination dest = p_dest;

      Message req = new Message(21,
                                Tibemsx.ResponseID,
                                Message.MEDIUM_PRIORITY);
      req.SetStringProperty("dest", dest.Address);
      if (dest is Queue)
      {
        req.SetByteProperty("dtype", Message.DEST_TYPE_QUEUE);
      }
      else
      {
        req.SetByteProperty("dtype", Message.DEST_TYPE_TOPIC);
      }
      req.SetLongProperty("sessid", _sessid);
      // delay is true exactly when the session has neither a listener nor a handler at request
      // time. Example: a plain CreateConsumer on a fresh session sends delay=true.
      if (connection != null && connection.ProtocolVersion > 2)
      {
        req.SetBooleanProperty("delay",
                               ((_listener==null && _GetInvocationListLength() <= 0)
                                 ?true:false));
      }
      if (durableName != null)
      {
        req.SetStringProperty("dname", durableName);
      }
      if (noLocal)
      {
        req.SetBooleanProperty("nolocal", noLocal);
      }
      _ProcessSelector(req, messageSelector);
      MessageConsumer consumer = null;

      lock (_sessionLock)
      {
        if (_closed)
        {
          throw new IllegalStateException("Session is closed");
        }
        if (dest is ITemporaryDestination)
        {
          if ((dest as ITemporaryDestination).IsClosed)
          {
            throw new IllegalStateException("Deleted temporary destination");
          }
          // With the newer temporary-destination scheme, the connection must also accept the
          // destination through _isValidTempDest.
          if (_connection._newTempDests)
            if (!_connection._isValidTempDest(dest))
              throw new InvalidDestinationException("Not a valid temporary destination");
        }
        PTR ptr = new PTR();
        ConsumerCB cb = new ConsumerCB(this, dest, durableName,
                                       messageSelector, noLocal, ptr);
        // ptr.obj is read right after this call, so a successful reply depends on ConsumerCB
        // having already stored the consumer. A null obj is reported as a creation failure.
        Message response =_connection._Link.SendRequestMsg(
                                             req,
                                             _connection.RequestTimeout,cb);
        if (response == null ||
            response.Type != Message.REPLY)
        {
          throw Tibemsx.BuildException(response);
        }
        consumer = (MessageConsumer)ptr.obj;
        if (consumer == null)
        {
          throw new EMSException("Failed to create consumer");
        }
        // Addresses containing > or * are wildcard subscriptions. For example, orders.* sets
        // IsWildcard and so does orders.>.
        if ((dest._address.IndexOf('>') > -1)||
            (dest._address.IndexOf('*') > -1))
        {
          consumer.IsWildcard = true;
        }

        // An mc property in the reply starts multicast setup. If that setup throws, the half-built
        // consumer is closed before the exception propagates.
        if (response.PropertyExists("mc"))
        {
          try
          {
            _initializeMulticastConsumer(consumer, dest, response);
            consumer.CreatedAsMulticast = true;
          }
          catch (EMSException e)
          {
            try
            {
              consumer.Close();
            }
            catch
            {
            }
            throw e;
          }
        }
      }
      if (_connection._traceTarget != Trace.NONE)
      {
        string destTypeStr = "";

        if (dest is Queue)
          destTypeStr = "Queue";
        else
          destTypeStr = "Topic";

        if (durableName == null)
        {
          Trace.Write(_connection._traceTarget,
                      "{0}Session Create {1} conn={2,1:d} sess={3,1:d} cons={4,1:d} dest={5} type={6} msgsel=[{7}] nolocal={8}",
                      _GetTypeStr(),
                      consumerTypeStr,
                      _connection._connid,
                      _sessid,
                      consumer._consid,
                      dest.ToString(),
                      destTypeStr,
                      (messageSelector != null ? messageSelector : "{not set}"),
                      (noLocal ? "true" : "false"));
        }
        else
        {
          Trace.Write(_connection._traceTarget,
                      "{0}Session Create DurableSubscriber conn={1,1:d} sess={2,1:d} cons={3,1:d} dest={4} type={5} durname={6} msgsel=[{7}] nolocal={8}",
                      _GetTypeStr(),
                      _connection._connid,
                      _sessid,
                      consumer._consid,
                      dest.ToString(),
                      destTypeStr,
                      durableName,
                      (messageSelector != null ? messageSelector : "{not set}"),
                      (noLocal ? "true" : "false"));
        }
      }
      return consumer;
    }

    /// <summary>
    /// Tells the server, and the multicast daemon for multicast consumers, that the consumer wants
    /// messages, tagged with its receive id. It does nothing for a consumer already receiving or
    /// for protocol versions below 3. _receiving is checked again under _sessionLock because two
    /// threads can pass the first check together.
    /// </summary>
    private void _StartConsumerReceive(MessageConsumer consumer)
    {
      Connection connection = _connection;
      if (consumer._receiving ||
          (connection != null && connection.ProtocolVersion < 3))
          return;
      lock (_sessionLock)
      {
        // _activated is set before the closed checks, so it stays true even if one of them throws.
        consumer._activated = true;
        if (_closed)
        {
          throw new IllegalStateException("Session is closed");
        }
        if (consumer.IsClosed)
        {
          throw new IllegalStateException("Consumer is closed");
        }

        if (consumer._receiving)
          return;
        lock (consumer.Lock)
        {
          consumer._receiving = true;
          // The activation below carries the receive id as it stands after _ChangeReceiveId, and
          // _ProcessNoPrefetch later matches incoming response ids against it.
          consumer._ChangeReceiveId(consumer._receiveId);
        }
        Message activate = new Message(27);
        activate.SetLongProperty("sessid", _sessid);
        activate.SetLongProperty("consid", consumer._consid);
        activate.SetIntProperty("cactid",  consumer._receiveId);
        try
        {
          _connection._link.Send(activate,
                                 Link.ResendMode._ResendReconnectResend);
        }
        catch (Exception)
        {
          //nothing much we can do, but to wait for reconnect
        }
        // The same activation object is reused for the daemon, and _StartConsumerReceiveMd changes
        // its type there.
        _StartConsumerReceiveMd(consumer, activate);
      }
    }

    /// <summary>
    /// Withdraws an outstanding activation, for example after a synchronous receive timed out. Only
    /// consumers with both _newNoPrefetch and _noPrefetch are affected. enforce skips the first
    /// _receiving check, but the check under the lock still applies. Whatever is queued locally for
    /// the consumer is discarded at the end.
    /// </summary>
    private void _StopConsumerReceive(MessageConsumer consumer, int receiveId, bool enforce)
    {
      if (consumer == null ||
          !consumer._newNoPrefetch ||
          !consumer._noPrefetch)
              return;
      if (!enforce &&
          !consumer._receiving)
              return;

      Connection connection = _connection;
      lock (_sessionLock)
      {
        if (connection == null ||
            _closed ||
            consumer.IsClosed)
                return;

        // Rechecked under _sessionLock, since another thread may have started or stopped receiving
        // after the unlocked check.
        if (!consumer._receiving ||
            !consumer._newNoPrefetch ||
            !consumer._noPrefetch)
                return;

        consumer._receiving = false;

        Message deactivate = new Message(28);
        deactivate.SetLongProperty("sessid", _sessid);
        deactivate.SetLongProperty("consid", consumer._consid);
        deactivate.SetIntProperty("cactid",  receiveId);
        try
        {
          connection._link.Send(deactivate,
                                Link.ResendMode._ResendReconnectResend);
        }
        catch (Exception)
        {
          //nothing much we can do, but to wait for reconnect
        }

        //Send deactivate through multicast link, only if
        //connected to the multicast daemon.
        if (consumer.IsMulticast)
        {
          lock (_connection._md_lock)
          {
            if (_connection._isConnectedToMulticastDaemon())
            {
              //Since Message objects can be reused, we have to set type back to proper one
              deactivate.Type = 115;
              try
              {
                _connection._md_link.Send(deactivate, Link.ResendMode._ResendReconnectResend);
              }catch{}
            }
          }
        }
        // Any messages still queued locally for this consumer are discarded once it stops
        // receiving.
        _ClearConsumerMessagesInternal(consumer);
      }
    }

    /// <summary>
    /// Decides whether an arriving queue message may be posted, updating the consumer's no-prefetch
    /// state. A non-negative response id puts the consumer back into prefetch state. A negative id
    /// turns no-prefetch on the first time; after that only one message per activation is accepted,
    /// and with _newNoPrefetch its id must equal _receiveId. Example: no-prefetch, receiving,
    /// _receiveId 5: a message with id 5 is accepted and _receiving becomes false, then a second
    /// one returns false.
    /// </summary>
    private bool _ProcessNoPrefetch(MessageConsumer consumer, Message msg)
    {
      if (consumer == null ||
          !consumer._isQueue ||
          msg == null)
              return true;
      if (msg._responseID >= 0)
      {
        lock (consumer.Lock)
        {
          consumer._noPrefetch = false;
          consumer._receiving = true;
          consumer._receiveId = -1;
          return true;
        }
      }
      else
      {
        if (!consumer._noPrefetch)
        {
          lock (consumer.Lock)
          {
            consumer._noPrefetch = true;
            consumer._receiving = false;
            // The first negative response id seen becomes the receive id that later messages must
            // match.
            consumer._receiveId = msg._responseID;
          }
        }
        else
        {
          lock (consumer.Lock)
          {
            if (!consumer._receiving)
            {
              return false;
            }
            if (consumer._newNoPrefetch)
            {
              if (msg._responseID != consumer._receiveId)
                return false;
            }
            consumer._receiving = false;
          }
        }
        return true;
      }
    }

    /// <summary>
    /// Older-style activation without a receive id. It sets IsActivated once under _sessionLock and
    /// sends the request, ignoring send failures.
    /// </summary>
    private void _ActivateConsumer(MessageConsumer consumer)
    {
      Connection connection = _connection;
      if (consumer.IsActivated ||
         (connection != null && connection.ProtocolVersion < 3)) return;

      lock (_sessionLock)
      {
        if (_closed)
        {
          throw new IllegalStateException("Session is closed");
        }
        if (consumer.IsClosed)
        {
          throw new IllegalStateException("Consumer is closed");
        }
        if (consumer.IsActivated)
        {
          return;
        }
        consumer.IsActivated = true;

        Message activate = new Message(27);
        activate.SetLongProperty("sessid", _sessid);
        activate.SetLongProperty("consid", consumer.ConsID);
        try
        {
          _connection._Link.Send(
              activate, Link.ResendMode._ResendReconnectResend);
        }
        catch (Exception)
        {
          //nothing much we can do, but to wait for reconnect
        }
      }
    }

    /// <summary>
    /// Closes one consumer in two phases. Under _dispatchLock it waits until the consumer's
    /// callback is not running, removes it from the async queue and removes it from the connection.
    /// Under _sessionLock it removes it from _consumers, gathers or drops its delivered records,
    /// releases any temporary-destination reference, and tells the server and, for multicast, the
    /// daemon.
    /// </summary>
    internal void _CloseConsumer(MessageConsumer consumer)
    {
      Connection connection = null;
      Link       link = null;

      lock (_dispatchLock)
      {
        if (_closed)
        {
          return;
        }
        while (_inConsumerSubmit == consumer)
        {
          // On the dispatcher thread inside this consumer's own callback, the wait would never
          // end. With AllowCallbackClose the loop breaks; without it only a warning is printed and
          // the wait continues.
          if (System.Threading.Thread.CurrentThread == _dispatcher.Thread)
          {
            if (Tibemsx.AllowCallbackClose)
              break;
            else
              Console.Error.WriteLine("Warning: attempt to close consumer from consumer's callback caused a deadlock");
          }
          connection = _connection;
          if (connection != null)
          {
            link = connection._link;
            // A link in state 3 ends the wait without waiting for the callback to finish.
            if (link != null && link._state == 3)
                break;
          }
          try{System.Threading.Monitor.Wait(_dispatchLock);}
          catch(System.Threading.ThreadInterruptedException){}
        }
        // If this consumer's synchronous receive is the one waiting, wake it so it can observe the
        // close and return.
        if (_dispatchOwner == consumer)
          System.Threading.Monitor.Pulse(_dispatchLock);
        lock (_localLock)
        {
          if (_asyncQueue != null)
          {
            _asyncQueue.Remove(consumer);
            _ProcessAsyncQueueChange();
          }
        }
        if (_connection != null)
        {
          _connection._RemoveConsumer(consumer);
        }
      }
      lock (_sessionLock)
      {
        if (_closed)
        {
          return;
        }
        lock (_localLock)
        {
          _consumers.Remove(consumer);
        }
        Stream bootstrap = null;
        bool   hdr_bootstrap             = false;
        byte[] msgsel_syncstate_bootstrap = new byte[0];
        bool   compliant = _connection._compliantConsumers;
        // NoAcknowledge sessions keep no delivered records (see _AddDelivered), so the compliant
        // path is skipped for them.
        if (!_transacted && _ackMode == SessionMode.NoAcknowledge) compliant = false;
        if (compliant)
        {
          // With compliant consumers, the sequence ids this consumer received but did not
          // acknowledge travel with the close request in dlist, and the close then waits for a
          // reply.
          ArrayList booty = _GetDeliveredMessages(consumer);
          if (booty != null && booty.Count > 0)
          {
            hdr_bootstrap= true;
            bootstrap = new Stream(booty.Count * 9);
            foreach (MsgId l2 in booty)
            {
              bootstrap.WriteLong(l2.SequenceID);
            }
          }

        }
        else
        {
          // Without compliance, the consumer's delivered records are dropped locally and nothing
          // about them is sent.
          _RemoveConsumerMessages(consumer);
        }
        // Durable topic subscribers always close with a response id, so the server's reply is
        // awaited even with no delivered records.
        if ((consumer._destination is Topic) && (consumer._durableName != null))
          hdr_bootstrap = true;

        ITemporaryDestination temp = consumer._destination as ITemporaryDestination;
        if (temp != null)
        {
          temp._SubtractRefCount();
        }
        Message request;
        // A response id is attached only when a reply will be awaited; otherwise the close is sent
        // without waiting.
        if(hdr_bootstrap)
        {
          request = new Message(22,
                                Tibemsx.ResponseID,
                                Message.MEDIUM_PRIORITY);
        }
        else
        {
          request = new Message(22);
        }
        request.SetLongProperty("sessid", _sessid);
        request.SetLongProperty("consid", consumer.ConsID);
        if (bootstrap != null)
        {
          request._SetBytesProperty("dlist", bootstrap.Buffer, 0,
                                    bootstrap.Position);
        }
        // ds is always present on the close request, here as an empty byte range.
        request._SetBytesProperty("ds", msgsel_syncstate_bootstrap, 0,0);
        try
        {
          Message response = null;
          if (hdr_bootstrap)
          {
            response =_connection._Link.SendRequestMsg(
                                            request, _connection.RequestTimeout);
          }
          else
          {
            _connection._Link.Send(
                request, Link.ResendMode._ResendReconnectResend);
          }
        }
        catch (Exception)
        {
        }
        // Multicast consumers also close at the daemon, reusing the request with its type changed.
        // While the daemon is connected, the consumer's hold on the daemon connection is released.
        if (consumer.IsMulticast)
        {
          lock (_connection._md_lock)
          {
            //Only send close, if MD is still connected. (maybe daemon was shutdown(graceful) or was killed)
            //Ultimately, cleaning up (and unJoining) of mlink happens at mlink close.
            if (_connection._isConnectedToMulticastDaemon())
            {
              //Since Message objects can be reused, we have to set type back to proper one
              request.Type = 117;
              try
              {
                if (hdr_bootstrap) _connection._md_link.SendRequestMsg(request,
                                            _connection.RequestTimeout, null);
                else _connection._md_link.Send(request, Link.ResendMode._ResendReconnectResend);
              }catch{}
              _connection._releaseMulticastDaemonConnection();
            }
          }
        }
      }
    }

    /// <summary>
    /// Registers a producer with the server and returns the matching local type. destType is 2 for
    /// a topic or any producer on a TopicSession, 1 for a queue or a QueueSession, and 0 only for a
    /// null destination on a plain session. prodid stays 0 when the reply lacks it, and
    /// _CloseProducer sends nothing for such a producer.
    /// </summary>
    internal MessageProducer _CreateProducer(Destination dest)
    {
      Message req = new Message(23,
                                Tibemsx.ResponseID,
                                Message.MEDIUM_PRIORITY);
      byte  destType = 0;
      Topic topic = null;
      Queue queue = null;
      if (dest != null)
      {
        if ((topic = (dest as Topic)) == null && (queue = (dest as Queue)) == null)
        {
          throw new InvalidDestinationException("Invalid or foreign destination");
        }
      }
      // Examples: a null destination on a TopicSession gives 2 and a TopicPublisher with no
      // destination; on a plain Session it gives 0 and a plain MessageProducer; a queue on a plain
      // Session gives 1 and a QueueSender.
      if (topic != null || this is TopicSession)
      {
        destType = 2;
      }
      else if (queue != null || this is QueueSession)
      {
        destType = 1;
      }
      if (dest != null)
      {
        req.SetStringProperty("dest", dest.Address);
      }
      req.SetByteProperty("dtype", destType);
      req.SetLongProperty("sessid", _sessid);
      req.SetBooleanProperty("prodnew", true);
      MessageProducer producer = null;
      long prodid = 0L;
      lock (_sessionLock)
      {
        if (_closed)
        {
          throw new IllegalStateException("Session is closed");
        }
        ITemporaryDestination temp = dest as ITemporaryDestination;
        if (temp != null)
        {
          if (temp.IsClosed)
          {
            throw new IllegalStateException("Deleted temporary destination");
          }
        }
        Message response = _connection._Link.SendRequestMsg(
                                             req,
                                             _connection.RequestTimeout);
        if (response == null ||
            response.Type != Message.REPLY)
        {
          throw Tibemsx.BuildException(response);
        }
        // prodid is optional in the reply; without it the producer keeps id 0.
        if (response.PropertyExists("prodid"))
        {
          prodid = response.GetLongProperty("prodid");
        }
        if (destType == 0)
        {
          producer = new MessageProducer(this, prodid, dest);
        }
        else if (destType == 2)
        {
          producer = new TopicPublisher(this, prodid, (Topic)dest);
        }
        else
        {
          producer = new QueueSender(this, prodid, (Queue)dest);
        }
      }
      if (_connection._traceTarget != Trace.NONE)
      {
        // Unset destinations are traced as {not set} for both the destination and its type.
        string destTypeStr = "{not set}";
        if (dest != null)
          destTypeStr = (destType == 1 ? "Queue" : "Topic");
        Trace.Write(_connection._traceTarget,
                    "{0}Session Create {1} conn={2,1:d} sess={3,1:d} prod={4,1:d} dest={5} type={6}",
                    _GetTypeStr(),
                    producer._GetTypeStr(),
                    _connection._connid,
                    _sessid,
                    producer._prodid,
                    (dest != null ? dest.ToString() : "{not set}"),
                    destTypeStr,
                    "false");
      }
      return producer;
    }

    /// <summary>
    /// Sends the producer close without waiting for a reply. It does nothing on a closed session or
    /// for a producer whose id is 0.
    /// </summary>
    internal void _CloseProducer(MessageProducer producer)
    {
      lock (_sessionLock)
      {
        if (_closed)
        {
          return;
        }
        if (producer._ProdID != 0L)
        {
          Message request = new Message(24);
          request.SetLongProperty("sessid", _sessid);
          request.SetLongProperty("prodid", producer._ProdID);
          try
          {
            _connection._Link.Send(
                request, Link.ResendMode._ResendReconnectResend);
          }
          catch (Exception)
          {
          }
        }
      }
    }

    /// <summary>
    /// Registers a queue browser with the server and builds the local QueueBrowser. The selector is
    /// not sent with this request; it is handed to the QueueBrowser, and each _QueryBrowser call
    /// can carry a selector.
    /// </summary>
    internal QueueBrowser _CreateBrowser(Queue queue, string messageSelector)
    {
      QueueBrowser qbrowser = null;
      if (this is TopicSession)
      {
        throw new IllegalStateException("Invalid session");
      }
      Message req = new Message(32,
                                Tibemsx.ResponseID,
                                Message.MEDIUM_PRIORITY);
      // Public CreateBrowser rejects a null queue before this point.
      req.SetStringProperty("dest", queue.Address);
      req.SetLongProperty("sessid", _sessid);
      lock (_sessionLock)
      {
        if (_closed)
        {
          throw new IllegalStateException("Session is closed");
        }
        ITemporaryDestination temp = queue as ITemporaryDestination;
        if (temp != null)
        {
          if (temp.IsClosed)
          {
            throw new IllegalStateException("Deleted TemporaryQueue");
          }
        }
        Message response =_connection._Link.SendRequestMsg(
                                              req,
                                              _connection.RequestTimeout);
        if (response == null ||
            response.Type != Message.REPLY)
        {
          throw Tibemsx.BuildException(response);
        }
        qbrowser = new QueueBrowser(this, queue, messageSelector, null);
        if (queue != null)
        {
          if ((queue.Address != null)&&queue.Address.Equals("$sys.undelivered"))
          {
            qbrowser.ForUndelivered = true;
          }
        }
        if (temp != null)
        {
          // The browser holds a temporary-destination reference until _CloseBrowser subtracts it.
          temp._AddRefCount();
        }
      }
      if (_connection._traceTarget != Trace.NONE)
      {
        Trace.Write(_connection._traceTarget,
                    "QueueSession Create QueueBrowser conn={0,1:d} sess={1,1:d} dest={2} msgsel=[{3}]",
                    _connection._connid,
                    _sessid,
                    queue.ToString(),
                    (messageSelector != null ? messageSelector : "{not set}"));
      }
      return qbrowser;
    }
    internal void _CloseBrowser(QueueBrowser browser)
    {
      lock (_sessionLock)
      {
        ITemporaryDestination temp =
            (browser._Queue as ITemporaryDestination);
        if (temp != null)
        {
            temp._SubtractRefCount();
        }
      }
    }
    /// <summary>
    /// Asks the server for a batch of browse results. msgseq and last are sent only when non-zero,
    /// and the selector text and compiled bytes only when both are present. An error reply is
    /// thrown, and a good reply is returned for the caller to decode.
    /// </summary>
    internal Message _QueryBrowser(Queue queue,
                                   long  seqno, long last_seqno,
                                   string selector, Stream selectorWire)
    {
      Message query = new Message(34,
                                  Tibemsx.ResponseID,
                                  Message.MEDIUM_PRIORITY);
      query.SetStringProperty("dest", queue.Address);
      query.SetLongProperty("sessid", _sessid);
      if (seqno != 0L)
      {
        query.SetLongProperty("msgseq", seqno);
      }
      if (last_seqno != 0L)
      {
        query.SetLongProperty("last", last_seqno);
      }
      if (selector != null && selectorWire != null)
      {
        query.SetStringProperty("selector", selector);
        query._SetBytesProperty("selbytes", selectorWire.Buffer, 0, selectorWire.Position);
      }
      Message response = null;
      lock (_sessionLock)
      {
        if (_closed)
        {
          throw new IllegalStateException("Session is closed");
        }

        response =_connection._Link.SendRequestMsg(
                                        query,
                                        _connection.RequestTimeout);
        if (response == null ||
            response.Type != Message.REPLY)
        {
          throw Tibemsx.BuildException(response);
        }
      }
      return response;
    }


    /// <summary>
    /// Creates a temporary topic or queue whose address joins $TMP$., the session's unique id and
    /// the next Tibemsx.TempIDSeq value. Example: unique id abc and sequence 7 give $TMP$.abc.7.
    /// The server is told only when the connection uses compliant or new-style temporary
    /// destinations; otherwise nothing is sent. Any other destType throws.
    /// </summary>
    internal Destination _CreateTempDest(int destType)
    {
      string            address   = null;
      Destination       dest      = null;
      String            op        = "Create Temporary";
      lock (_sessionLock)
      {
        if (_closed)
        {
          throw new IllegalStateException("Session is closed");
        }

        if (destType == Message.DEST_TYPE_TOPIC)
        {
          op += "Topic";
          address = "$TMP$." + _uniqueid + "." + Tibemsx.TempIDSeq;
          dest = new TemporaryTopic(_connection, _sessid, address);
        }
        else if (destType == Message.DEST_TYPE_QUEUE)
        {
          op += "Queue";
          address = "$TMP$." + _uniqueid + "." + Tibemsx.TempIDSeq;
          dest = new TemporaryQueue(_connection, _sessid, address);
        }
        else
        {
          throw new EMSException("Invalid session");
        }

        bool temporary = false;
        // Either connection flag is enough to announce the destination to the server.
        temporary = (_connection._compliantTempDests || _connection._newTempDests);

        if (temporary)
        {
          Message msg = new Message(45);
          msg.SetStringProperty("dest", address);
          msg.SetIntProperty("dtype",  destType);
          msg.SetLongProperty("sessid", _sessid);
          msg.SetLongProperty("conid", _connection.ConnID);
          _connection._Link.Send(
               msg, Link.ResendMode._ResendReconnectResend);
        }

        // Registered so that later _isValidTempDest checks in _CreateConsumer accept it.
        if (_connection._newTempDests)
          _connection._addTempDest(dest);

        if (_connection._traceTarget != Trace.NONE)
        {
          Trace.Write(_connection._traceTarget,
                      "{0} conn={1,1:d} dest={2}",
                      op,
                      _connection._connid,
                      address);
        }
        return dest;
      }
    }
    /// <summary>
    /// Decides whether a send waits for a server reply, checking in this order: transacted, XA with
    /// a current XID, persistent, reliable, then the producer's non-persistent send mode, or the
    /// connection's when the producer's is unset. Temporary destinations are recognized by the
    /// $TMP$. prefix. Example: a non-persistent send with WaitTemporary to $TMP$.abc.7 returns
    /// true, while the same send to orders breaks out of the switch and returns false.
    /// </summary>
    private bool _shouldWait(MessageProducer producer, Message msg)
    {
      if (_transacted) return false; //for transacted session, sender always wait for reply (if submitted successfully to server). i.e. sync send.
      if (_xa) //if in XA transaction
        if (_currentXID != null) return false; //and we have XID we do not wait.

      MessageDeliveryMode mode = msg.MsgDeliveryMode;
      if (mode == MessageDeliveryMode.Persistent) return true; //for persistent messages sender always wait for reply (if submitted successfully to server)
      if (mode == MessageDeliveryMode.ReliableDelivery) return false; //if we are sending ReliableDelivery message, do not wait for reply.

      int send_mode = producer._npsend_mode;
      if (send_mode == MessageProducer.NPSEND_UNSET)
        send_mode = _connection._npsend_mode;

      switch (send_mode) //if we are sending NON_PERSISTENT message...
      {
        case MessageProducer.WaitPersistentOnly: //1..if client's environment is set not to wait for NON_PERSISTENT and TD messages, then ...
          return true;
        case MessageProducer.NoWait: //2..if client's environment is set not to wait for all sends
          return false;
        case MessageProducer.WaitTemporary: //3..if NON_PERSISTENT messages should wait for reply if we are sending them to temporary destinations.
          if (msg.Destination._address.StartsWith("$TMP$.")) return true;
          break;
        case MessageProducer.WaitTemporaryOrNonSecure: //5..if NON_PERSISTENT messages should be sent with acknowlegment to all of non secure connections and temporary destinations by default
          if (_connection.IsServerSecure) return true;
          if (msg.Destination._address.StartsWith("$TMP$.")) return true;
          break;
        default:       //0..if client's environment doesn't set, then check server's setting
          if (_connection.IsServerSecure) return true;
          break;
      }
      return false;            //non secure connection - do not wait for reply
    }

    /// <summary>
    /// Serializes and sends one message under _sessionLock. The message's sequence id, response id,
    /// session, session id, redelivered flag and XA flag are overwritten only while it is written,
    /// then restored so the caller's object is unchanged and reusable. A reply is awaited when
    /// _shouldWait asks for one or when flow control turns this send into a request.
    /// </summary>
    internal virtual void _Publish(MessageProducer producer,
                           Message message, long currentTime)
    {
      int err   = 0;

      lock (_sessionLock)
      {
        if (_closed)
        {
          throw new IllegalStateException("Session is closed");
        }
        if (_xafailedover)
        {
          throw new EMSException("Send failed due to fault-tolerant switch");
        }
        if (message.Destination == null) throw new EMSException("Message has no destination");
        // _tx_started is set before anything is written, so even a send that fails afterward
        // counts as activity.
        _tx_started = true;
        long    seqno = message.SequenceID;
        int     respid = message.ResponseID;
        Session sess = message.Session;
        long    sid = message.SessID;
        bool    redeliv = message._Redelivered;

        //keep old state so it can be restored after the message is written
        bool savestate = message._inXA,
             generateNotify = false; //flag for async request & reply for flow control

         //if we are sending in a transaction, and there is XID...
        message._inXA = (_xa && _currentXID != null);


        if (_shouldWait(producer, message))
        {
          // err doubles as the wire response id: 0 means send without waiting, anything else is a
          // fresh id from Tibemsx.ResponseID that the reply will carry.
          err = Tibemsx.ResponseID;
        }
        MessageDeliveryMode redeliveryMode = message.MsgDeliveryMode; //store original delivery mode

        message.ResponseID = err;
        message.Session = this;
        message.SessID = _sessid;
        message._Redelivered = false;

        // The stream is reused between sends; StartWriting prepares it for the next message.
        if (_sendStream == null)
          _sendStream = new Stream(256);
        else
          _sendStream.StartWriting();
        Stream outStream = _sendStream;
        message.Write(outStream, false);

        // With flow control, sends that do not wait are counted per MRD. Once fc_msgs reaches
        // _FC_MAX_MSGS or fc_bytes reaches _FC_MAX_BYTES, this send becomes a request: a fresh id
        // is written at offset 9 of the already serialized stream and the counters restart. A send
        // that waits anyway restarts its counters as well.
        if (_connection._flowControl)
        {
          MRD mrd = null;
          //is there response required to producer's control
          if (err != 0)           //if response required
          {
            mrd = producer._GetMRD(message, false);
            if (mrd != null)
            {
              mrd.fc_msgs = 0;
              mrd.fc_bytes =0;
              mrd.fc_time = 0L;
            }
          }
          else            //no response required..
          {
            mrd = producer._GetMRD(message, true);
            mrd.fc_msgs++;
            mrd.fc_bytes += outStream.curpos;   //message size
            if (mrd.fc_msgs >= MessageProducer._FC_MAX_MSGS ||
                mrd.fc_bytes >= MessageProducer._FC_MAX_BYTES)
              generateNotify = true;
            if (generateNotify)
            {
              err = Tibemsx.ResponseID;
              outStream.WriteIntAt(9, err);
              message._responseID = err;
              mrd.fc_msgs = 0;
              mrd.fc_bytes =0;
              mrd.fc_time =0L;
            }
          }
          if (producer._destination == null)
            producer._CleanupMRD(currentTime);
        }
        message.SequenceID = seqno;
        message.ResponseID = respid;
        message.Session = sess;
        message.SessID = sid;
        message._Redelivered = redeliv;
        message._inXA = savestate; //restore state of the message object to intial state so it would be re-usable
        if (err == 0)                   //no response from server required, just send the message
        {
          _connection._Link.Send(
              outStream, (_xa ? Link.ResendMode._ResendNoReconnectIgnore :
                                Link.ResendMode._ResendNoReconnectKeepMsg));  //if we are in XA transaction we do not want to reconnect
          // Oversized buffers are dropped so one large message does not keep a big stream
          // allocated.
          if(outStream.curpos >= _maxCutoff)
            _sendStream = null;
        }
        else
        {
          Message reply = _connection._Link.SendRequest(outStream, err, _connection.RequestTimeout, null, !_xa);  //if in XA no re-connect is needed
          if(outStream.curpos >= _maxCutoff)
            _sendStream = null;
          // A failed reply is thrown only when waiting came from _shouldWait. A request added by
          // flow control ignores the reply's outcome.
          if (!generateNotify && (reply == null || reply.Type != Message.REPLY))
          {
            throw Tibemsx.BuildException(reply);    //if reply not received or recived with an error - throw exception
          }
        }
      }
    }

    /// <summary>
    /// Indexes delivered records by sequence id for redelivery checks after a switch. With fewer
    /// than 10 records it leaves the index null, and _isRedelivered scans the store instead.
    /// Example: records (consumer 4, seq 10) and (consumer 5, seq 10) share key 10 and end up as an
    /// ArrayList holding both.
    /// </summary>
    private void _buildRedeliveredMap()
    {
      int counter = 0;
      IEnumerator listEnum = null;
      lock (_deliveredLock)
      {
        _redeliveredMap = null;
        if (_deliveredList != null) counter = _deliveredList.Count;
        else if (_deliveredMap != null) counter = _deliveredMap.Count;
        if (counter < 10) return;
        _redeliveredMap = new Hashtable();
        listEnum = null;
        if (_deliveredList != null)
          listEnum = _deliveredList.GetEnumerator();
        else if (_deliveredMap != null)
          listEnum = _deliveredMap.Values.GetEnumerator();
        if (listEnum != null)
        {
          while (listEnum.MoveNext())
          {
            MsgId thisMsg = (MsgId)listEnum.Current;
            long thisKey = thisMsg.SequenceID;
            object delivered = _redeliveredMap[thisKey];
            if (delivered == null)
            {
              _redeliveredMap.Add(thisKey, thisMsg);
            }
            else if (delivered is ArrayList)
            {
              ((ArrayList)delivered).Add(thisMsg);
            }
            else
            {
              ArrayList newList = new ArrayList();
              newList.Add(delivered);
              newList.Add(thisMsg);
              _redeliveredMap[thisKey] = newList;
            }
          }
        }
      }
    }
    /// <summary>
    /// True when this consumer already received a message with the same sequence id, looked up in
    /// _redeliveredMap when it exists, otherwise by scanning the delivered list or map. Null
    /// arguments give false.
    /// </summary>
    private bool _isRedelivered(Message message, MessageConsumer consumer)
    {
      IEnumerator      listEnum = null;
      MsgId            currMsgId = null;
      if (message == null || consumer == null) return false;

      lock (_deliveredLock)
      {
        if (_redeliveredMap != null)
        {
          object delivered = _redeliveredMap[message._sequenceID];
          if (delivered == null) return false;
          if (delivered is MsgId)
          {
            currMsgId = (MsgId)delivered;
            if (message._sequenceID == currMsgId.SequenceID &&
                consumer._consid == currMsgId.ConsumerID)
              return true;
          }
          else if (delivered is ArrayList)
          {
            ArrayList potentialMessages = ((ArrayList)delivered);
            // Every entry in this list shares the key's sequence id, so only the consumer id needs
            // comparing.
            for (int i = 0; i < potentialMessages.Count; i++)
            {
              currMsgId = (MsgId)potentialMessages[i];
              if (consumer._consid == currMsgId.ConsumerID)
                return true;
            }
          }
        }
        else
        {
          if (_deliveredList != null)
            listEnum = _deliveredList.GetEnumerator();
          else if (_deliveredMap != null)
            listEnum = _deliveredMap.Values.GetEnumerator();
          if (listEnum != null)
          {
            while (listEnum.MoveNext())
            {
              currMsgId = (MsgId)listEnum.Current;
              if (message._sequenceID == currMsgId.SequenceID &&
                  consumer._consid == currMsgId.ConsumerID)
                return true;
            }
          }
        }
      }
      return false;
    }

    /// <summary>
    /// Prepares the session for a fault-tolerant switch under _localLock, then writes to consids,
    /// for each open queue consumer, its id, activated flag, receiving flag and receive id. Closed
    /// consumers and topic consumers are skipped, and with a null stream nothing is written. Each
    /// consumer's own lock is held while its fields are read.
    /// </summary>
    internal void _OnFTSwitch(Stream consids)
    {
      int         count = 0;
      MessageConsumer co = null;
      lock (_localLock)
      {
        _ClearConsumerMessages();     //1. Clear consumer queues
        _maxSequence = _deliveredMax; //2. Update max sequence number for the session
        if (_xa)                      //3. set XA failover flag(XA session ONLY)
          if (_currentXID != null)      //if in XA transaction
            _xafailedover = true;
        _buildRedeliveredMap();       //4. Rebuild delivered msgs map

        if (_consumers != null && consids != null)
        {
          for (count = 0; count < _consumers.Count; count++)
          {
            co = (MessageConsumer)_consumers[count];
            lock (co.Lock)
            {
              if (co.IsClosed || !co._isQueue) continue;
              consids.WriteVarLong(co._consid);
              consids.WriteBoolean(co._activated);
              consids.WriteBoolean(co._receiving);
              consids.WriteInt(co._receiveId);
            }
          }
        }
      }//end lock _localLock
    }

    /// <summary>
    /// Handles a rollback reply for one XID. It removes that transaction's delivered records,
    /// empties the queues of the listed consumers, and sets _maxSequence and _xarollback so
    /// _PostMessage starts checking for repeats. It returns the sequence ids it removed.
    /// </summary>
    internal ArrayList _OnXARollbackReply(EMSXid xid, Hashtable consumerIds)
    {
      ArrayList    deliveredSeqnos = null;
      lock (_dispatchLock)
      {
        lock (_localLock)
        {
          deliveredSeqnos = _ClearDeliveredForXid(xid);
          _ClearConsumerMessages(consumerIds);
          _maxSequence = _deliveredMax;
          _xarollback = true;
        }
      }
      return deliveredSeqnos;
    }

    /// <summary>
    /// Variant given sequence numbers. It passes a non-empty list to _ClearDelivered(ArrayList),
    /// then turns on repeat checking the same way.
    /// </summary>
    internal void _OnXARollbackReply(ArrayList sn)
    {
      lock (_dispatchLock)
      {
        lock (_localLock)
        {
          if (sn.Count > 0)
            _ClearDelivered(sn);
          _maxSequence = _deliveredMax;
          _xarollback = true;
        }
      }
    }
    /// <summary>
    /// Entry point for a message arriving for a consumer. It first marks repeats after a switch or
    /// rollback, then under _dispatchLock drops the message during recovery or close, applies the
    /// no-prefetch gate, queues it on the consumer, repositions the consumer in the async queue,
    /// and with kick wakes a waiter only if that waiter can use the message.
    /// </summary>
    internal void _PostMessage(MessageConsumer consumer,
                               Message message, bool kick)
    {
      bool       posted = false;
      bool       result = false;
      if (_connection._traceTarget != Trace.NONE)
      {
        Trace.Write(_connection._traceTarget,
                    "post msg conn={0,1:d} sess={1,1:d} cons={2,1:d} seqid={3,1:d} msgid={4}",
                    _connection._connid,
                    _sessid,
                    consumer._consid,
                    message._sequenceID,
                    (message._MessageID != null ? message._MessageID : "{not set}"));
      }
      // Only sequence ids at or below _maxSequence can be repeats, and only after a switch or XA
      // rollback. A repeat for the same consumer gets expiration 1; _IsMsgExpired finds 1 not
      // later than now, so the message is treated as expired and skipped unless its consumer reads
      // $sys.undelivered.
      if (message._sequenceID <= _maxSequence&&(_ftmode||_xarollback))
      {
        if(_isRedelivered(message, consumer))
        {
          message._Expiration = 1L;
        }
      }
      else
      {
        // A sequence id beyond the bound drops the index, so later repeat checks scan the
        // delivered records instead.
        _redeliveredMap = null;
      }
      lock (_dispatchLock)
      {
        if (_recover || _closed || consumer.IsClosed)
        {
          return;
        }
        lock (_localLock)
        {
          posted = _ProcessNoPrefetch(consumer, message);
          if (posted)
          {
            _tx_started = true;
            result = consumer._AddMessage(message);
            // _AddMessage returns false for a message it rejects as expired. That message is then
            // neither positioned in the async queue nor announced.
            if(!result) return;//message expired, should not proceed
            if (_asyncQueue != null && consumer.List != null)
              _asyncQueue.PositionMember(consumer, true);
          }
        }
        // A message rejected by the no-prefetch gate empties everything queued for that consumer.
        if (!posted)
        {
          lock (_localLock)
          {
            _ClearConsumerMessagesInternal(consumer);
          }
          return;
        }
        if (kick)
        {
          // Pulse wakes one waiter: the consumer blocked in a receive, or the dispatcher when this
          // consumer has a List.
          if (_dispatchOwner == consumer ||
              (_dispatchOwner == this && consumer.List != null))
          {
            System.Threading.Monitor.Pulse(_dispatchLock);
          }
        }
      }
    }

    /// <summary>
    /// Synchronous receive. A timeout of -1 means no wait, 0 waits until a message arrives, and a
    /// positive value is milliseconds. Each round starts receiving if needed, takes a message under
    /// _dispatchLock and records it as delivered, then auto-acknowledges it under _sessionLock. If
    /// the acknowledgement throws IllegalStateException, the message is dropped and another round
    /// runs with the time left.
    /// </summary>
    internal virtual Message _Receive(MessageConsumer consumer, long timeout)
    {
      int replyId = 0;
      if (consumer == null)
      {
        return null;
      }
      if (_listener != null || _GetInvocationListLength() > 0 )
      {
        throw new IllegalStateException(
            "Illegal to call receive when session listener or message handler is set");
      }
      bool sync = true;
      Message msg = null;
      bool requery = true;
      long startTime = 0L;
      do
      {
        if (!consumer._receiving)
          _StartConsumerReceive(consumer);
        replyId = consumer._receiveId;
        lock (_dispatchLock)
        {
          // sync is true only on the first round, so a close during a later round yields null from
          // _GetSyncMessage instead of this exception.
          if (sync && _closed)
          {
            throw new IllegalStateException("Session is closed");
          }
          // Only one receiver at a time. A waiting owner is rejected, and while a dispatcher
          // exists only its own thread (inside a callback) may call receive.
          if (_dispatchOwner != null ||
              (_dispatcher != null &&
               (System.Threading.Thread.CurrentThread != _dispatcher.Thread)))
          {
            throw new IllegalStateException(
                "Illegal use of receive() from multiple threads");
          }
          sync = false;
          requery = true;
          startTime = Utilities.GetCurrentTimeInMillis();
          msg = _GetSyncMessage(consumer, timeout);
          if (_closed || consumer.IsClosed)
          {
            return null;
          }
          if (msg != null)
          {
            _AddDelivered(consumer, msg);
            if (msg._responseID < 0)
            {
              // Negative response ids from the no-prefetch path are reset to 0 once the message is
              // handed to the caller.
              msg._responseID = 0;
            }
          }
        }
        if (msg == null)
        {
          // A timed-out receive in the newer no-prefetch mode withdraws its activation, using the
          // receive id captured before the wait.
          if (consumer._newNoPrefetch)
          {
            _StopConsumerReceive(consumer, replyId, false);
          }
        }
        else
        {
          lock (_sessionLock)
          {
            try
            {
              _DoAutoAcknowledge(msg);
              return msg;
            }
            catch (IllegalStateException)
            {
              msg = null;
              requery = false;
            }
          }
        }
        // For -1, another round runs only when _ProcessNoWait got an answer to its query;
        // otherwise the call returns null.
        if (timeout == -1L)
        {
          if (_ProcessNoWait(consumer)) continue;
          else return null;
        }
        else
        {
          // requery is false only when a message was lost to an acknowledgement failure. The loop
          // then retries with the time left. Example: timeout 1000 with 300 ms spent in the round
          // gives a next round of 700, while a timeout of 0 retries without limit.
          if (!requery)
          {
            if (timeout > 0L)
            {
              long now = Utilities.GetCurrentTimeInMillis();
              timeout -= (now - startTime);
              if (timeout < 0L) return null;
            }
            continue;
          }
          return null;
        }
      } while (true);
    }
    /// <summary>
    /// Called with _dispatchLock held. It pulls the consumer's next message, skipping expired ones
    /// after flow-control bookkeeping unless the consumer reads $sys.undelivered, and waits on
    /// _dispatchLock as the dispatch owner while nothing is there. While the session is stopped the
    /// inner loop is skipped and the call waits. A negative timeout never waits, 0 waits until
    /// pulsed, and a positive one uses an absolute deadline.
    /// </summary>
    private Message _GetSyncMessage(MessageConsumer consumer, long timeout)
    {
      Message message = null;
      long timer = 0L;
      long remaining = 0L;
      if (timeout > 0L)
      {
        // Example: timeout 500 at time 10000 gives deadline 10500; waking at 10300 leaves 200 for
        // the next wait, and waking at 10500 returns null.
        timer = Utilities.GetCurrentTimeInMillis() + timeout;
      }
      while (message == null)
      {
        while (_started)
        {
          lock (_localLock)
          {
            message = consumer.NextMessage;
            if (message != null)
            {
              if (_deliveredMax < message.SequenceID)
              {
                _deliveredMax = message.SequenceID;
              }
            }
          }
          if (message != null && _IsMsgExpired(message))
          {
            if (!consumer.ForUndelivered)
            {
              _ReplyToRid(message);
              if (_connection._traceTarget != Trace.NONE)
              {
                Trace.Write(_connection._traceTarget,
                    "Msg Expired conn={0,1:d} sess={1,1:d} seqid={2,1:d} msgid={3}",
                    _connection._connid, _sessid, message._sequenceID,
                    (message._MessageID != null ? message._MessageID : "{not set}"));
              }
              // An expired message is consumed and skipped, and the inner loop pulls the next one.
              continue;
            }
          }
          break;
        }
        if (timeout < 0L || message != null)
        {
          return message;
        }
        if (timeout > 0L)
        {
          remaining = timer - Utilities.GetCurrentTimeInMillis();
          if (remaining < 1L)
          {
            return null;
          }
        }
        if (_closed || consumer.IsClosed)
        {
          if (_disconnected)
          {
            throw new EMSException(_connection._getTerminatedText());
          }
          return null;
        }
        try
        {
          // Setting the owner tells _PostMessage and _CloseConsumer to pulse for this consumer.
          _dispatchOwner = consumer;
          if (timeout == 0L)
          {
            System.Threading.Monitor.Wait(_dispatchLock);
          }
          else
          {
            System.Threading.Monitor.Wait(_dispatchLock, (int)remaining);
          }
          _dispatchOwner = null;
        }
        catch (System.Threading.ThreadInterruptedException)
        {
          _dispatchOwner = null;
          throw new EMSException("Thread has been interrupted");
        }
        if (_closed || consumer.IsClosed)
        {
          if (_disconnected)
          {
            throw new EMSException(_connection._getTerminatedText());
          }
          return null;
        }
      }
      return null;  /*We should never get here - just for compiler to stop complaining*/
    }

    /// <summary>
    /// Called with _dispatchLock held. It returns the next async message, or null when the
    /// dispatcher is invalid, the session is closed or disconnected, or doNotWait is set and
    /// nothing is ready. Otherwise it waits with the session as dispatch owner. An interrupt
    /// invalidates the dispatcher so its loop ends.
    /// </summary>
    private Message _GetAsyncMessage(Dispatcher dispatcher,
                                     bool doNotWait)
    {
      Message msg;
      while (true)
      {
        if (dispatcher != null)
        {
          if (!dispatcher.IsValid)
          {
            return null;
          }
        }
        // A non-null owner here means a synchronous receive is waiting on this same session.
        if (_dispatchOwner != null)
        {
          throw new IllegalStateException(
              "Detected illegal concurrent use of session from multiple threads");
        }
        if (_closed || _disconnected)
        {
          return null;
        }
        msg = _NextAsyncMessage();
        if (msg != null || doNotWait)
        {
          return msg;
        }
        try
        {
          _dispatchOwner = this;
          System.Threading.Monitor.Wait(_dispatchLock);
          _dispatchOwner = null;
        }
        catch (System.Threading.ThreadInterruptedException)
        {
          _dispatchOwner = null;
          Dispatcher d = _dispatcher;
          if (d != null)
          {
            d.IsValid = false;
          }
          return null;
        }
      }
    }
    /// <summary>
    /// One dispatch step. Under _dispatchLock it takes a message, picks the callbacks, and marks
    /// the consumer as in submission with the message recorded as delivered. Outside the lock it
    /// sends any due flow-control reply, calls the session handler or the consumer's own OnMessage,
    /// then any listener, and auto-acknowledges. It finally clears _inConsumerSubmit, wakes all
    /// waiters and, for no-prefetch consumers with a callback, asks for the next message. It
    /// returns false when nothing was dispatched.
    /// </summary>
    private bool _DispatchAsyncMessage(Dispatcher dispatcher, bool doNotWait)
    {
      IMessageListener sessionListener = null;
      int countMsgHandlers = 0;

      EMSMessageHandler sessionHandler = null;
      bool useSessionListener = false;

      Message msg =null;

      MessageConsumer consumer = null;

      lock (_dispatchLock)
      {
        if (_closed || _recover)
        {
          return false;
        }
        msg  = _GetAsyncMessage(dispatcher, doNotWait);
        if (msg == null)
        {
          return false;
        }
        if (msg._responseID < 0)
        {
          msg.ResponseID = 0;
        }

        consumer = msg.Consumer;
        if (consumer == null)//this is never expected
        {
          return false;
        }
        useSessionListener = false;
        // With no session handler, useSessionListener routes the message to consumer.OnMessage
        // through the consumer branch of _Submit.
        if (_msgHandler != null)
        {
          sessionHandler = _msgHandler;
        }
        else
        {
          useSessionListener = true;
        }
        // A session listener takes precedence over the consumer's own listener.
        if (_listener != null)
        {
          sessionListener = _listener;
        }
        else
        {
          sessionListener = consumer.Listener;
        }
        if (sessionListener == null && sessionHandler == null && !useSessionListener)
        {
          return false;
        }
        if (!consumer.IsClosed)
        {
          _inConsumerSubmit = consumer;
          _AddDelivered(consumer, msg);
        }
        else
        {
          // A message for a consumer closed in the meantime is dropped but still reported as
          // dispatched, so the caller's loop continues.
          _inConsumerSubmit = null;
          return true;
        }
      }

      try
      {
        lock (_sessionLock)
        {
          // Flow-control credit is returned before the callback runs; errors here are ignored.
          _ReplyToRid(msg);
        }
      }
      catch (EMSException)
      {
      }
      if (_connection._traceTarget != Trace.NONE)
      {
        Trace.Write(_connection._traceTarget,
                    "before onMessage conn={0,1:d} sess={1,1:d} cons={2,1:d} seqid={3,1:d} msgid={4}",
                    _connection._connid,
                    _sessid,
                    consumer._consid,
                    msg._sequenceID,
                    (msg._MessageID != null ? msg._MessageID : "{not set}"));
      }
      if (sessionHandler != null || useSessionListener)
      {
        _Submit(sessionHandler, msg, (useSessionListener ? consumer : null));
      }
      if (sessionListener != null)
      {
        _Submit(sessionListener, msg);
      }
      if (_connection._traceTarget != Trace.NONE)
      {
        Trace.Write(_connection._traceTarget,
                    "after onMessage conn={0,1:d} sess={1,1:d} cons={2,1:d} seqid={3,1:d} msgid={4}",
                    _connection._connid,
                    _sessid,
                    consumer._consid,
                    msg._sequenceID,
                    (msg._MessageID != null ? msg._MessageID : "{not set}"));
      }
      try
      {
        lock (_sessionLock)
        {
          if (!_closed)
          {
            _DoAutoAcknowledge(msg);
          }
        }
      }
      catch (EMSException e)
      {
        throw e;
      }
      finally
      {
        // The finally block releases waiters in _CloseConsumer, _Stop and _Close even when the
        // acknowledgement throws.
        lock (_dispatchLock)
        {
          _inConsumerSubmit = null;
          System.Threading.Monitor.PulseAll(_dispatchLock);
        }
        // A no-prefetch consumer gets only one message per activation, so after each dispatch it
        // asks for the next one whenever a listener or handler is still set.
        if (consumer._noPrefetch)
        {
          bool sendAsyncPrefetch = false;
          if (_listener != null)
            sessionListener = _listener;
          else
            sessionListener = consumer.Listener;
          if (_msgHandler != null)
          {
            sendAsyncPrefetch = true;
          }
          else
          {
            countMsgHandlers = consumer.GetMsgHandlerCount();
            if (countMsgHandlers > 0)
              sendAsyncPrefetch = true;
          }
          if (sessionListener != null || sendAsyncPrefetch)
          {
            try
            {
              _StartConsumerReceive(consumer);
            } catch (Exception) {}
          }
        }
      }
      return true;
    }
    /// <summary>
    /// Drains ready messages on the caller's thread without waiting, for a session with a session
    /// listener or handler. It returns once no message is ready, and prints and swallows any
    /// exception.
    /// </summary>
    internal void _Run()
    {
      try
      {
        if (_listener == null && _GetInvocationListLength() == 0)
        {
          Console.Error.WriteLine("***Error*** Session's run method is called when no session listener is set");
          return;
        }
        while (_DispatchAsyncMessage(null, true))
        {
        }
      }
      catch (Exception e)
      {
        Console.Error.WriteLine(e.StackTrace);
      }
    }
    /// <summary>
    /// Sets or clears the session-wide listener under _dispatchLock after the closed check.
    /// </summary>
    private void _SetSessionListener(IMessageListener listener, bool toAdd)
    {
      lock (_dispatchLock)
      {
        if (_closed)
        {
          throw new IllegalStateException("Session is closed");
        }
        _SetMessageIListener(null, listener);
      }
    }
    /// <summary>
    /// Sets a consumer listener, then starts receiving after _dispatchLock has been released.
    /// </summary>
    internal virtual void _SetListener(MessageConsumer consumer, IMessageListener listener)
    {
      lock (_dispatchLock)
      {
        if (_closed)
        {
          throw new IllegalStateException("Session is closed");
        }
        _SetMessageIListener(consumer, listener);
      }
      if (consumer != null && !consumer._receiving)
        _StartConsumerReceive(consumer);
    }

    /// <summary>
    /// Adds or removes a handler, first starting receive for a consumer that is not yet activated.
    /// It returns the handler count after the change.
    /// </summary>
    internal virtual int _SetHandler(MessageConsumer consumer, EMSMessageHandler handler, bool toAdd)
    {
      if (consumer != null && !consumer.IsActivated)
      {
        _StartConsumerReceive(consumer);
      }
      lock (_dispatchLock)
      {
        if (_closed)
        {
          throw new IllegalStateException("Session is closed");
        }
        return _SetMessageHandler(consumer, handler, toAdd);
      }
    }

    private int _GetInvocationListLength()
    {
      if (_msgHandler == null) return 0;
      else return _msgHandler.GetInvocationList().Length;
    }
    /// <summary>
    /// Adds or removes a handler on a consumer or, with a null consumer, on the session event, and
    /// returns the new count. The async queue changes only when the count crosses between zero and
    /// non-zero; every other change returns early. Example: a consumer's first handler takes the
    /// count from 0 to 1 and joins the queue, and a second add returns 2 without touching it.
    /// </summary>
    private int _SetMessageHandler(MessageConsumer consumer, EMSMessageHandler handler, bool toAdd)
    {
      int counter = 0;
      if (consumer != null)
      {
        // A consumer handler cannot be added while the session has its own handler.
        if (toAdd && _GetInvocationListLength() > 0)
        {
          throw new IllegalStateException("Can not set consumer message handler when session has a handler");
        }
        int countMsgHandlers;
        lock (consumer.Lock)
        {
          if (consumer.IsClosed)
          {
            throw new IllegalStateException("Consumer is closed");
          }
          countMsgHandlers = consumer.GetMsgHandlerCount();
          if (countMsgHandlers == 0 && !toAdd)
          {
            return 0;
          }
          if (countMsgHandlers > 0)
          {
            if (toAdd)
            {
              consumer.AddMsgHandler(handler);
              return consumer.GetMsgHandlerCount();
            }
            else
            {
              consumer.RemoveMsgHandler(handler);
              if (consumer.GetMsgHandlerCount() > 0)
                return consumer.GetMsgHandlerCount();
            }
          }
          else
          {
            if (toAdd)
            {
              consumer.AddMsgHandler(handler);
            }
            else
            {
              return 0;
            }
          }
          counter = consumer.GetMsgHandlerCount();
        }
      }
      else
      {
        if (_GetInvocationListLength() == 0 && !toAdd)
        {
          return 0;
        }
        if (_GetInvocationListLength() != 0)
        {
          if (toAdd)
          {
            _msgHandler += handler;
            return _GetInvocationListLength();
          }
          else
          {
            _msgHandler -= handler;
            if ((counter = _GetInvocationListLength()) > 0)
              return counter;
          }
        }
        else if (toAdd)
        {
          _msgHandler += handler;
        }
        counter = _GetInvocationListLength();
      }
      _RegisterToAsyncQueue(consumer, !toAdd);
      return counter;
    }
    /// <summary>
    /// Sets or clears a listener on a consumer or, with a null consumer, on the session. Swapping
    /// one listener for another only replaces the reference; setting from null or clearing to null
    /// also updates the async queue.
    /// </summary>
    private void _SetMessageIListener(MessageConsumer consumer, IMessageListener listener)
    {
      if (consumer != null)
      {
        if (_listener != null && listener != null)
        {
          throw new IllegalStateException("Can not set consumer listener when session has a listener");
        }
        lock (consumer.Lock)
        {
          if (consumer.IsClosed)
          {
            throw new IllegalStateException("Consumer is closed");
          }
          if (consumer.Listener == null && listener == null) return;
          if (consumer.Listener != null && listener != null)
          {
            consumer.Listener = listener;
            return;
          }
          consumer.Listener = listener;
        }
      }
      else
      {
        if (_listener != null && listener != null)
        {
          _listener = listener;
          return;
        }

        if (_listener == null && listener == null) return;
        _listener = listener;
      }
      _RegisterToAsyncQueue(consumer, (listener == null));
    }
    /// <summary>
    /// Adds or removes one consumer, or with null all consumers, in the async queue, then lets
    /// _ProcessAsyncQueueChange start or stop the dispatcher. A session callback cannot be
    /// registered while the queue already exists.
    /// </summary>
    private void _RegisterToAsyncQueue(MessageConsumer consumer, bool toClear)
    {
      int index;
      lock (_localLock)
      {
        if (toClear)
        {
          if (_asyncQueue != null)
          {
            if (consumer != null)
            {
              _asyncQueue.Remove(consumer);
            }
            else
            {
              // Clearing the session callback empties the whole queue, since it was serving every
              // consumer.
              _asyncQueue.Clear();
            }
          }
        }
        else
        {
          if (consumer == null && _asyncQueue != null)
          {
            throw new IllegalStateException("Can not set session listener when consumers have listeners");
          }

          if (_asyncQueue == null)
          {
            _asyncQueue = new DPQueue(10);
          }
          if (consumer != null)
          {
            _asyncQueue.Add(consumer);
          }
          else
          {
            // A session callback serves every consumer that exists now; later ones are added by
            // _AddConsumerLocally.
            for (index = 0; index < _consumers.Count; index++)
              _asyncQueue.Add((MessageConsumer)_consumers[index]);
          }
        }
        _ProcessAsyncQueueChange();
      }
    }

    /// <summary>
    /// Asks the server to redeliver everything not yet acknowledged. NoAcknowledge sessions return
    /// at once, and a call while another recover is outstanding returns quietly. Pending dups-ok
    /// acks are flushed before the request, which carries the delivered sequence ids. RecoverCB
    /// clears local state when the reply is good.
    /// </summary>
    private void _Recover()
    {
      if (_ackMode == SessionMode.NoAcknowledge)
      {
        return;
      }
      Message request = null;
      lock (_sessionLock)
      {
        if (_closed)
        {
          throw new IllegalStateException("Session is closed");
        }
        if (_recover)
        {
          return;
        }
        _recover = true;
        _ProcessDupsOkAcks();
        request = new Message(18, Tibemsx.ResponseID, Message.MEDIUM_PRIORITY);
        request.SetLongProperty("sessid", _sessid);
        InsertDeliveredSet(request);
        Message response = _connection._Link.SendRequestMsg(
                                         request,
                                         _connection.RequestTimeout,
                                         new RecoverCB(this));
        if (response == null ||
            response.Type != Message.REPLY)
        {
          throw Tibemsx.BuildException(response);
        }
        // Cleared here after a good reply as well as by RecoverCB.
        _recover = false;
      }
    }

    /// <summary>
    /// Works only in the explicit acknowledge modes. It looks the message up in _deliveredMap by
    /// CmID, throws if it was not delivered, and asks the server to redeliver that one sequence id.
    /// RecoverOneMsgCB then drops the record.
    /// </summary>
    internal void _RecoverOneMsg(Message msg)
    {
      MsgId mid = null;
      if (_ackMode != SessionMode.ExplicitClientAcknowledge &&
          _ackMode != SessionMode.ExplicitClientDupsOkAcknowledge)
      {
        throw new IllegalStateException("Illegal acknowledge mode");
      }
      lock (_sessionLock)
      {
        if (_closed)
        {
          throw new IllegalStateException("Session is closed");
        }
        if (_recover)
        {
          return;
        }
        _ProcessDupsOkAcks();
        lock (_deliveredLock)
        {
          mid = (MsgId)_deliveredMap[msg.CmID];
        }
        if (mid == null)
        {
          throw new EMSException("Message not delivered");
        }
        Message request = new Message(105, Tibemsx.ResponseID, Message.MEDIUM_PRIORITY);
        request.SetLongProperty("sessid", _sessid);
        request.SetLongProperty("consid", mid.ConsumerID);
        request.SetLongProperty("seqno", mid.SequenceID);
        Message response = _connection._Link.SendRequestMsg(
                                         request,
                                         _connection.RequestTimeout,
                                         new RecoverOneMsgCB(this));
        if (response == null ||
            response.Type != Message.REPLY)
        {
          throw Tibemsx.BuildException(response);
        }
      }
    }

    /// <summary>
    /// PulseAll lets every receiver and the dispatcher waiting during the stop recheck _started.
    /// </summary>
    internal void _Start()
    {
      lock (_dispatchLock)
      {
        if (_started)
        {
          return;
        }
        _started = true;
        System.Threading.Monitor.PulseAll(_dispatchLock);
      }
    }

    /// <summary>
    /// Stops delivery and, if a callback is running, waits for one pulse, which the end of a
    /// dispatch provides. On the dispatcher thread with AllowCallbackClose it returns without
    /// waiting.
    /// </summary>
    internal void _Stop()
    {
      lock (_dispatchLock)
      {
        if (!_started)
        {
          return;
        }
        _started = false;
        while (_inConsumerSubmit != null)
        {
          if (System.Threading.Thread.CurrentThread == _dispatcher.Thread)
          {
            if (Tibemsx.AllowCallbackClose)
              break;
            Console.Error.WriteLine("Warning: attempt to stop connection from consumer's callback caused a deadlock");
          }
          try{System.Threading.Monitor.Wait(_dispatchLock);}
          catch(System.Threading.ThreadInterruptedException){}
          break;
        }
      }
    }

    /// <summary>
    /// Closes the session in three phases. Under _dispatchLock it invalidates the dispatcher and
    /// waits for one pulse if a callback is running. Under _sessionLock it sets _closed. Unless
    /// disconnected, it then flushes dups-ok acks, detaches from the connection, puts the delivered
    /// ids on the close request and tears down consumers. The request is sent unless the link is in
    /// state 3. A repeated call returns early but still invalidates any dispatcher.
    /// </summary>
    internal void _Close(bool disconnected, bool closingConnection)
    {
      Dispatcher dispatcher = null;
      lock (_dispatchLock)
      {
        dispatcher = _dispatcher;
        if (dispatcher != null)
        {
          dispatcher.IsValid = false;
        }
        if (_closed)
        {
          return;
        }
        _disconnected = disconnected;
        while (_inConsumerSubmit != null)
        {
          if (_dispatcher != null &&
              System.Threading.Thread.CurrentThread == _dispatcher.Thread)
          {
            // A disconnected close never waits when it runs on the dispatcher thread.
            if (Tibemsx.AllowCallbackClose || disconnected)
              break;
            Console.Error.WriteLine("Warning: attempt to close " +
                                    (closingConnection ? "connection" : "session") +
                                    " from consumer's callback caused a deadlock");
          }
          try{System.Threading.Monitor.Wait(_dispatchLock);}
          catch(System.Threading.ThreadInterruptedException){}
          break;
        }
      }
      lock (_sessionLock)
      {
        if (_closed) return;
        _closed = true;
      }
      Message request = new Message(17, Tibemsx.ResponseID, Message.MEDIUM_PRIORITY);
      request.SetLongProperty("sessid", _sessid);
      lock (_dispatchLock)
      {
        // Wakes every waiter so blocked receives and the dispatcher see _closed.
        System.Threading.Monitor.PulseAll(_dispatchLock);
        if (!disconnected)
        {
          _ProcessDupsOkAcks();
          _connection._CloseSession(this);
          lock (_localLock)
          {
            // InsertDeliveredSet must run before _ClearDelivered, otherwise the close request
            // would carry an empty set.
            InsertDeliveredSet(request);
            _ClearDelivered();
            foreach (MessageConsumer consumer in _consumers)
            {
              consumer._ClearMessages();
              if (consumer._destination != null &&
                  consumer._destination is ITemporaryDestination)
                (consumer._destination as ITemporaryDestination)._SubtractRefCount();
              // Each multicast consumer releases its hold on the daemon connection.
              if (consumer.IsMulticast)
                _connection._releaseMulticastDaemonConnection();
            }
            _consumers.Clear();
          }
        }
        _dispatcher = null;
        _dispatchOwner = null;
      }
      if (_connection._link._state != 3)
      {
        Message response = _connection._Link.SendRequestMsg(
                                         request,
                                         _connection.RequestTimeout);
        if (response == null ||
            response.Type != Message.REPLY)
        {
          throw Tibemsx.BuildException(response);
        }
      }
    }

    /// <summary>
    /// Commit reuses _Confirm with null, which on a transacted session builds and sends the commit
    /// wire.
    /// </summary>
    private void _Commit()
    {
      _Confirm(null);
    }

    /// <summary>
    /// Sends a rollback with the delivered sequence ids. RecoverCB clears the delivered records and
    /// consumer queues on success, and an error reply is thrown.
    /// </summary>
    private void _Rollback()
    {
      Message request = null;
      lock (_sessionLock)
      {
        if (_closed)
        {
          throw new IllegalStateException("Session is closed");
        }
        request = new Message(20, Tibemsx.ResponseID, Message.MEDIUM_PRIORITY);
        request.SetLongProperty("sessid", _sessid);
        InsertDeliveredSet(request);
        Message response = _connection._Link.SendRequestMsg(
                                         request,
                                         _connection.RequestTimeout,
                                         new RecoverCB(this));
        if (response == null ||
            response.Type != Message.REPLY)
        {
          throw Tibemsx.BuildException(response);
        }
      }
    }

    /// <summary>
    /// Removes a durable subscription by name and waits for the reply, throwing on an error reply.
    /// </summary>
    private void _Unsubscribe(string name)
    {
      lock (_sessionLock)
      {
        if (_closed)
        {
          throw new IllegalStateException("Session is closed");
        }
        Message request = new Message(25, Tibemsx.ResponseID, Message.MEDIUM_PRIORITY);
        request.SetStringProperty("dname", name);
        request.SetLongProperty("sessid", _sessid);
        Message response = _connection._Link.SendRequestMsg(
                                         request,
                                         _connection.RequestTimeout);
        if (response == null ||
            response.Type != Message.REPLY)
        {
          throw Tibemsx.BuildException(response);
        }
      }
    }

    /// <summary>
    /// Restores unsent dups-ok acks after a failed flush. The copy is appended with the pending
    /// entries queued in _ackwire since the flush, read from _ackwireSeqLenStart, and the two
    /// counts are added. The copy then becomes the current buffer, so a later flush carries both
    /// old and new entries.
    /// </summary>
    private void _HandleFailureOfDupsOkAcks(Stream ackwirecopy, int saveAckCount)
    {
      lock (_ackwireLock)
      {
        try
        {
          int copied = 0;
          int pending = _ackCount;
          if (_ackwire != null)
          {
            _ackwire.curpos = _ackwireSeqLenStart;
            _ackCount = pending + saveAckCount;
            if (pending > 0)
            {
              while (_ackwire.Available() > 0)
              {
                long consid = _ackwire.ReadVarLong();
                long seqid = _ackwire.ReadVarLong();
                ackwirecopy.WriteVarLong(consid);
                ackwirecopy.WriteVarLong(seqid);
                copied++;
                if (copied == pending)
                  break;
              }
            }
          }
        }
        catch (System.IO.EndOfStreamException)
        {
        }
        _ackwire = ackwirecopy;
      }
    }

    /// <summary>
    /// Flushes batched dups-ok acknowledgements, and does anything only for non-transacted DupsOk
    /// or ExplicitClientDupsOk sessions. With entries pending, it patches the list length, closes
    /// the control wire, sends a clone and resets the buffer. A failed send is restored through
    /// _HandleFailureOfDupsOkAcks. Returns whether a flush was attempted.
    /// </summary>
    internal bool _ProcessDupsOkAcks()
    {
      if (_transacted ||
          (_ackMode != SessionMode.DupsOkAcknowledge &&
           _ackMode != SessionMode.ExplicitClientDupsOkAcknowledge))
      {
        return false;
      }
      bool   sent = false;
      Stream ackwirecopy = null;
      int    saveAckCount = 0;
      lock (_ackwireLock)
      {
        saveAckCount = _ackCount;
        if (_ackCount > 0)
        {
          if (_ackwire == null)
          {
            _ackwire = new Stream(256);
          }
          sent = true;
          int endPos = _ackwire.Position;
          _ackwire.Position = _ackwireSeqLenPos;
          int seqLen = endPos - _ackwireSeqLenStart;
          // A batch always reserves 4 length bytes (see _ConfirmNonTransacted), so the four-byte
          // form with the top two bits set is used. Example: 30 bytes of entries are written as
          // 0xC000001E.
          _ackwire.WriteInt(seqLen | unchecked((int)0xC0000000));
          _ackwire.Position = endPos;
          Message.EndControlWire(_ackwire, _ackwireStart);
          // The clone is what gets sent, so the buffer can be reset right away and the copy reused
          // if the send fails.
          ackwirecopy = (Stream)_ackwire.Clone();
          _ackwire.Reset();
          _ackCount = 0;
          // Buffers that grew past 1024 bytes are replaced so memory does not stay high after a
          // large batch.
          if (_ackwire.Buffer.Length > 1024)
          {
            _ackwire = new Stream(256);
          }
        }
        if (sent)
        {
          try
          {
            _connection._Link.Send(ackwirecopy, Link.ResendMode._ResendReconnectResend);
          }
          catch (Exception)
          {
            _HandleFailureOfDupsOkAcks(ackwirecopy, saveAckCount);
          }
        }
      }
      return sent;
    }

    /// <summary>
    /// Builds the commit wire in _ackwire under _deliveredLock: the session id and, when messages
    /// were delivered, a seqs list of consumer-id and sequence-id pairs. The request is sent
    /// outside the lock with CommitCB, which clears the delivered list on success, and an error
    /// reply is thrown.
    /// </summary>
    private void _ConfirmTransacted()
    {
      int     count = 0;
      int     rid = 0;
      Message response = null;
      lock (_deliveredLock)
      {
        if (_deliveredList != null)
        {
          count = _deliveredList.Count;
        }
        rid = Tibemsx.ResponseID;
        if (_ackwire == null)
        {
          _ackwire = new Stream(256);
        }
        _ackwire.Reset();
        _ackwireStart = Message.StartControlWire(_ackwire, 19, rid);
        _ackwire.WriteString("sessid", false);
        _ackwire.WriteObject(_sessid, 6, true);
        if (count > 0)
        {
          _ackwire.WriteString("seqs", false);
          _ackwire.WriteByte(10);
          _ackwireSeqLenPos = _ackwire.Position;
          // The length prefix size must be fixed before the entries are written, so it is picked
          // from an estimate of 18 bytes per pair: under 127 reserves 1 byte, under 16383 reserves
          // 2, otherwise 4. Example: 5 pairs give 90 and one byte, while 100 pairs give 1800 and
          // two bytes.
          int estimate = count * 18;
          if (estimate < 127)
          {
            _ackwire.SkipWrite(1);
          }
          else if (estimate < 16383)
          {
            _ackwire.SkipWrite(2);
          }
          else
          {
            _ackwire.SkipWrite(4);
          }
          _ackwireSeqLenStart = _ackwire.Position;
          foreach (MsgId mid in _deliveredList)
          {
            _ackwire.WriteVarLong(mid.ConsumerID);
            _ackwire.WriteVarLong(mid.SequenceID);
          }
          int endPos = _ackwire.Position;
          _ackwire.Position = _ackwireSeqLenPos;
          int seqLen = endPos - _ackwireSeqLenStart;
          // The real length is written in the reserved form: a plain byte, a short with the top
          // bit set, or an int with the top two bits set. Example: a 1200-byte list in the
          // two-byte form is written as 0x84B0.
          if (estimate < 127)
          {
            _ackwire.WriteByte((byte)seqLen);
          }
          else if (estimate < 16383)
          {
            _ackwire.WriteShort((short)(seqLen | 0x8000));
          }
          else
          {
            _ackwire.WriteInt(seqLen | unchecked((int)0xC0000000));
          }
          _ackwire.Position = endPos;
        }
        Message.EndControlWire(_ackwire, _ackwireStart);
      }
      response = _connection._Link.SendRequest(_ackwire, rid,
                                               _connection.RequestTimeout,
                                               _commitCB, true);
      if (response == null ||
          response.Type != Message.REPLY)
      {
        throw Tibemsx.BuildException(response);
      }
      if (_ackwire.Buffer.Length > 1024)
      {
        _ackwire = new Stream(256);
      }
    }

    /// <summary>
    /// Acknowledges a message in a non-transacted session. It finds the message's record, then
    /// either appends to the dups-ok batch and returns, or builds an ack wire, optionally with a
    /// flow-control credit, sends it and removes the acknowledged records. A message with no record
    /// here is ignored.
    /// </summary>
    private void _ConfirmNonTransacted(Message message)
    {
      if (message == null || (_deliveredList == null && _deliveredMap == null))
      {
        return;
      }
      MessageConsumer consumer = null;
      int             count = 0;
      int             rid = 0;
      MsgId           lastMsg = null;
      bool            needAck = false;
      int             savedRequest = 0;
      int             savedConsumed = 0;
      MessageConsumer.FlowCounter counter = null;

      // Nothing is acknowledged in NoAcknowledge mode or when the existing store is empty.
      bool hasDelivered = (_ackMode != SessionMode.NoAcknowledge) &&
                          (_deliveredList == null || _deliveredList.Count != 0) &&
                          (_deliveredMap == null || _deliveredMap.Count != 0);
      if (!hasDelivered)
      {
        return;
      }
      consumer = message.Consumer;
      // A _linkType of -1 selects no flow-control counter; any other value indexes the consumer's
      // counters.
      if (message._linkType != -1)
        counter = consumer._fc[message._linkType];

      lock (_deliveredLock)
      {
        lastMsg = null;
        if (_deliveredList != null)
        {
          bool found = false;
          // In list mode, count covers every record in the list, not just those up to the message,
          // because the ack carries the whole list. Example: with records a, b, c, acknowledging b
          // gives count 3 and all three are sent.
          foreach (MsgId mid in _deliveredList)
          {
            lastMsg = mid;
            if (mid.SequenceID == message.SequenceID && mid.CmID == message.CmID)
              found = true;
            count++;
            needAck |= lastMsg.NeedAck;
          }
          if (!found)
          {
            lastMsg = null;
          }
        }
        else
        {
          lastMsg = (MsgId)_deliveredMap[message.CmID];
          if (lastMsg != null)
          {
            count = 1;
            needAck |= lastMsg.NeedAck;
          }
        }
        if (lastMsg == null)
        {
          return;
        }
        if (_ackMode == SessionMode.AutoAcknowledge ||
            _ackMode == SessionMode.ClientAcknowledge ||
            _ackMode == SessionMode.ExplicitClientAcknowledge)
        {
          // These modes wait for a reply only in fault-tolerant mode or when some record needs
          // one, which _AddDelivered sets for queue consumers and durable subscribers.
          if (_ftmode || needAck)
          {
            rid = Tibemsx.ResponseID;
          }
        }
        if (_ackMode == SessionMode.DupsOkAcknowledge ||
            _ackMode == SessionMode.ExplicitClientDupsOkAcknowledge)
        {
          bool notify = false;
          lock (_ackwireLock)
          {
            if (_ackwire == null)
            {
              _ackwire = new Stream(256);
            }
            // A fresh batch starts with the control header and a 4-byte placeholder for the list
            // length, which _ProcessDupsOkAcks fills in when it flushes.
            if (_ackwire.Position == 0)
            {
              _ackwireStart = Message.StartControlWire(_ackwire, 9, 0);
              _ackwire.WriteString("sessid", false);
              _ackwire.WriteObject(_sessid, 6, true);
              _ackwire.WriteString("seqs", false);
              _ackwire.WriteByte(10);
              _ackwireSeqLenPos = _ackwire.Position;
              _ackwire.SkipWrite(4);
              _ackwireSeqLenStart = _ackwire.Position;
            }
            if (_deliveredList != null)
            {
              // lastMsg is the final record of the list, so this loop moves every record into the
              // batch and empties the list.
              for (int index = 0; index < _deliveredList.Count; index++)
              {
                MsgId mid = (MsgId)_deliveredList[index];
                _ackwire.WriteVarLong(mid.ConsumerID);
                _ackwire.WriteVarLong(mid.SequenceID);
                _deliveredList.RemoveAt(index);
                index--;
                _ackCount++;
                if (mid == lastMsg)
                {
                  break;
                }
              }
            }
            else
            {
              _ackwire.WriteVarLong(lastMsg.ConsumerID);
              _ackwire.WriteVarLong(lastMsg.SequenceID);
              _deliveredMap.Remove(lastMsg.CmID);
              _ackCount++;
            }
            // With DupsLimit set, reaching it flushes at once. Otherwise the connection's shared
            // dups notifier is flagged and pulsed, so whatever waits on it can flush later.
            if (Tibemsx.DupsLimit > 0 && _ackCount >= Tibemsx.DupsLimit)
            {
              _ProcessDupsOkAcks();
              _ackCount = 0;
            }
            else
            {
              notify = true;
            }
          }
          if (notify)
          {
            lock (TIBCO.EMS.Connection._dupsNotifier)
            {
              TIBCO.EMS.Connection._haveDups = true;
              System.Threading.Monitor.Pulse(TIBCO.EMS.Connection._dupsNotifier);
            }
          }
          return;
        }
        if (_ackwire == null)
        {
          _ackwire = new Stream(256);
        }
        _ackwire.Reset();
        _ackwireStart = Message.StartControlWire(_ackwire, 9, rid);
        _ackwire.WriteString("sessid", false);
        _ackwire.WriteObject(_sessid, 6, true);
        if (consumer != null)
        {
          lock (consumer.Lock)
          {
            // Non-explicit sessions add a flow-control credit when the consumer has consumed at
            // least what it requested. The counters are reset here but saved, so a failed send can
            // restore them.
            if (!_explicit)
            {
              if (!consumer.IsClosed && counter != null &&
                  counter.request > 0 && counter.consumed >= counter.request)
              {
                _ackwire.WriteString("consid", false);
                _ackwire.WriteObject(consumer.ConsID, 6, true);
                _ackwire.WriteString("fcc", false);
                _ackwire.WriteObject(counter.consumed, 5, true);
                savedRequest = counter.request;
                savedConsumed = counter.consumed;
                counter.consumed = 0;
                counter.request = 0;
              }
            }
          }
        }
        if (lastMsg != null)
        {
          _ackwire.WriteString("seqs", false);
          _ackwire.WriteByte(10);
          _ackwireSeqLenPos = _ackwire.Position;
          int estimate = count * 18;
          if (estimate < 127)
          {
            _ackwire.SkipWrite(1);
          }
          else if (estimate < 16383)
          {
            _ackwire.SkipWrite(2);
          }
          else
          {
            _ackwire.SkipWrite(4);
          }
          _ackwireSeqLenStart = _ackwire.Position;
          if (_deliveredList != null)
          {
            for (int index = 0; index < _deliveredList.Count; index++)
            {
              MsgId mid = (MsgId)_deliveredList[index];
              _ackwire.WriteVarLong(mid.ConsumerID);
              _ackwire.WriteVarLong(mid.SequenceID);
            }
          }
          else
          {
            _ackwire.WriteVarLong(lastMsg.ConsumerID);
            _ackwire.WriteVarLong(lastMsg.SequenceID);
          }
          int endPos = _ackwire.Position;
          _ackwire.Position = _ackwireSeqLenPos;
          int seqLen = endPos - _ackwireSeqLenStart;
          if (estimate < 127)
          {
            _ackwire.WriteByte((byte)seqLen);
          }
          else if (estimate < 16383)
          {
            _ackwire.WriteShort((short)(seqLen | 0x8000));
          }
          else
          {
            _ackwire.WriteInt(seqLen | unchecked((int)0xC0000000));
          }
          _ackwire.Position = endPos;
        }
        Message.EndControlWire(_ackwire, _ackwireStart);
      }
      Message      response = null;
      EMSException error = null;
      try
      {
        if (rid == 0)
        {
          _connection._Link.Send(_ackwire, Link.ResendMode._ResendReconnectResend);
        }
        else
        {
          response = _connection._Link.SendRequest(_ackwire, rid,
                                                   _connection.RequestTimeout,
                                                   null, true);
          if (response == null || response.Type != Message.REPLY)
          {
            error = Tibemsx.BuildException(response);
          }
        }
      }
      catch (EMSException e)
      {
        error = e;
      }
      if (error != null)
      {
        // The counters are restored only when no response came back at all.
        if (consumer != null && savedRequest > 0 && response == null && counter != null)
        {
          counter.request = savedRequest;
          counter.consumed = savedConsumed;
        }
        // An IllegalStateException built from an actual reply is deferred: the records are removed
        // first and the error is thrown at the end. Any other error is thrown now, leaving the
        // records for a later ack or recover.
        if (!(response != null && error is IllegalStateException))
        {
          throw error;
        }
      }
      if (lastMsg != null)
      {
        lock (_deliveredLock)
        {
          if (_deliveredList != null)
          {
            // RemoveRange is capped at the current size in case the list shrank while it was not
            // locked.
            _deliveredList.RemoveRange(0, (count <= _deliveredList.Count ?
                                           count : _deliveredList.Count));
          }
          else
          {
            _deliveredMap.Remove(lastMsg.CmID);
          }
        }
      }
      if (_ackwire.Buffer.Length > 1024)
      {
        _ackwire = new Stream(256);
      }
      if (error != null)
      {
        throw error;
      }
    }

    /// <summary>
    /// Single acknowledgement entry. On a transacted session only a null message (a commit) does
    /// anything, and per-message acks are ignored. The work runs under _sessionLock after the
    /// closed check.
    /// </summary>
    internal void _Confirm(Message message)
    {
      if (_transacted && message != null)
      {
        return;
      }
      lock (_sessionLock)
      {
        if (_closed)
        {
          throw new IllegalStateException("Session is closed");
        }
        if (_transacted)
        {
          _ConfirmTransacted();
        }
        else
        {
          _ConfirmNonTransacted(message);
        }
      }
    }

    /// <summary>
    /// Path for application-called acknowledges. AutoAcknowledge and DupsOk return at once because
    /// _DoAutoAcknowledge already confirms each message in those modes.
    /// </summary>
    internal void _ConfirmNonAuto(Message message)
    {
      if (_ackMode == SessionMode.AutoAcknowledge ||
          _ackMode == SessionMode.DupsOkAcknowledge) return;
      _Confirm(message);
    }

    #region Public API
    /******************************************************/
    public QueueBrowser CreateBrowser(
        Queue queue)
    {
      // A null queue is rejected before any request is built.
      if (queue == null)
      {
        throw new InvalidDestinationException("Invalid queue");
      }
      QueueBrowser browser = _CreateBrowser(queue, null);
      return browser;
    }

    public QueueBrowser CreateBrowser(
        Queue queue, string messageSelector)
    {
      if (queue == null)
      {
        throw new InvalidDestinationException("Invalid queue");
      }
      QueueBrowser browser = _CreateBrowser(queue, messageSelector);
      return browser;
    }
    /// <summary>
    /// Each CreateConsumer overload routes to _CreateConsumer. The type string only labels the
    /// trace line.
    /// </summary>
    public MessageConsumer CreateConsumer(Destination dest)
    {
      MessageConsumer consumer =
        _CreateConsumer(dest, null,
                        null, false, "Consumer");
      return consumer;
    }

    public MessageConsumer CreateConsumer(
        Destination dest, string messageSelector)
    {
      MessageConsumer consumer =
        _CreateConsumer(dest, null,
                        messageSelector, false, "Consumer");
      return consumer;
    }
    public MessageConsumer CreateConsumer(
        Destination dest, string messageSelector, bool noLocal)
    {
      MessageConsumer consumer =
        _CreateConsumer(dest, null,
                        messageSelector, noLocal,  "Consumer");
      return consumer;
    }
    public TemporaryTopic CreateTemporaryTopic()
    {
      return (TemporaryTopic)_CreateTempDest(Message.DEST_TYPE_TOPIC);
    }
    public TemporaryQueue CreateTemporaryQueue()
    {
      return (TemporaryQueue)_CreateTempDest(Message.DEST_TYPE_QUEUE);
    }
    /// <summary>
    /// Uses no selector and noLocal false.
    /// </summary>
    public TopicSubscriber CreateDurableSubscriber(Topic topic, string name)
    {
      return CreateDurableSubscriber(topic, name, null, false);
    }
    public TopicSubscriber CreateDurableSubscriber(Topic topic,
                                                   string name,
                                                   string messageSelector,
                                                   bool noLocal)
    {
      // Both a null and an empty name are rejected.
      if (name == null || name.Length==0)
      {
        throw new System.ArgumentException("Durable name must be specified");
      }
      if (topic == null)
      {
        throw new InvalidDestinationException("Invalid topic");
      }
      TopicSubscriber consumer =
          (TopicSubscriber)_CreateConsumer(topic, name, messageSelector,
                                           noLocal, "Durable");
      return consumer;
    }
    /// <summary>
    /// Only builds a local Topic object; nothing is sent to the server.
    /// </summary>
    public Topic CreateTopic(string topicName)
    {
      if (topicName == null)
      {
        throw new System.ArgumentException("null parameter");
      }
      if (_closed)
      {
        throw new IllegalStateException("Session is closed");
      }
      Topic topic = new Topic(topicName);
      if (_connection._traceTarget != Trace.NONE)
      {
        Trace.Write(_connection._traceTarget,
                    "{0}Session Create {1} conn={2,1:d} sess={3,1:d} dest={4}",
                    _GetTypeStr(),
                    "Topic",
                    _connection._connid,
                    _sessid,
                    topicName);
      }
      return topic;
    }
    /// <summary>
    /// Only builds a local Queue object; nothing is sent to the server.
    /// </summary>
    public Queue CreateQueue(string queueName)
    {
      if (queueName == null)
      {
        throw new System.ArgumentException("null parameter");
      }
      if (_closed)
      {
        throw new IllegalStateException("Session is closed");
      }
      Queue queue = new Queue(queueName);
      if (_connection._traceTarget != Trace.NONE)
      {
        Trace.Write(_connection._traceTarget,
                    "{0}Session Create {1} conn={2,1:d} sess={3,1:d} dest={4}",
                    _GetTypeStr(),
                    "Queue",
                    _connection._connid,
                    _sessid,
                    queueName);
      }
      return queue;
    }
    /// <summary>
    /// A null destination is allowed and gives a producer without a fixed destination. Destinations
    /// that are neither topic nor queue are rejected.
    /// </summary>
    public MessageProducer CreateProducer(Destination dest)
    {
      if(dest != null)
      {
        if(!(dest is Topic) && !(dest is Queue))
        {
          throw new InvalidDestinationException("Invalid or foreign destination");
        }
      }
      MessageProducer producer = _CreateProducer(dest);
      return producer;
    }
    public bool IsTransacted
    {
      get { return _transacted; }
    }
    /// <summary>
    /// Throws once the session is closed, because it reads SessionAcknowledgeMode.
    /// </summary>
    public int  AcknowledgeMode
    {
      get
      {
        return (int)SessionAcknowledgeMode;
      }
    }

    public SessionMode SessionAcknowledgeMode
    {
      get
      {
        if (_closed)
        {
          throw new IllegalStateException("Session is closed");
        }
        return _ackMode;
      }
    }

    /// <summary>
    /// A null name is rejected before tracing or sending.
    /// </summary>
    public void Unsubscribe(string name)
    {
      if (name == null)
      {
        throw new InvalidDestinationException("null name");
      }
      if (_connection._traceTarget != Trace.NONE)
      {
        Trace.Write(_connection._traceTarget,
                    "{0}Session Unsubscribe conn={1,1:d} sess={2,1:d} durname={3}",
                    _GetTypeStr(),
                    _connection._connid,
                    _sessid,
                    name);
      }
      _Unsubscribe(name);
    }
    public BytesMessage CreateBytesMessage()
    {
      if (_closed)
      {
        throw new IllegalStateException("Session is closed");
      }
      return new BytesMessage(this);
    }
    public MapMessage CreateMapMessage()
    {
      if (_closed)
      {
        throw new IllegalStateException("Session is closed");
      }
      return new MapMessage(this);
    }
    public Message CreateMessage()
    {
      if (_closed)
      {
        throw new IllegalStateException("Session is closed");
      }
      return new Message(this);
    }
    public ObjectMessage CreateObjectMessage()
    {
      if (_closed)
      {
        throw new IllegalStateException("Session is closed");
      }
      return new ObjectMessage(this);
    }
    public ObjectMessage CreateObjectMessage(Object obj)
    {
      if (_closed)
      {
        throw new IllegalStateException("Session is closed");
      }
      // The check uses the runtime type's Serializable flag, so an object whose class is not
      // marked serializable is refused here rather than when the message is written.
      if (!obj.GetType().IsSerializable)
      {
        throw new MessageFormatException("Object of class " +
                  obj.GetType().FullName + " is not serializable");
      }
      return new ObjectMessage(this, obj);
    }
    public StreamMessage CreateStreamMessage()
    {
      if (_closed)
      {
        throw new IllegalStateException("Session is closed");
      }
      return new StreamMessage(this);
    }
    public TextMessage CreateTextMessage()
    {
      if (_closed)
      {
        throw new IllegalStateException("Session is closed");
      }
      return new TextMessage(this);
    }
    public TextMessage CreateTextMessage(string text)
    {
      if (_closed)
      {
        throw new IllegalStateException("Session is closed");
      }
      return new TextMessage(this, text);
    }
    public bool Transacted
    {
      get
      {
        if (_closed)
        {
          throw new IllegalStateException("Session is closed");
        }
        return _transacted;
      }
    }
    /// <summary>
    /// Only transacted sessions may commit; the trace line is written before the commit request is
    /// sent.
    /// </summary>
    public virtual void Commit()
    {
      if (!_transacted)
      {
        throw new IllegalStateException("Session not transacted");
      }
      if (_connection._traceTarget != Trace.NONE)
      {
        Trace.Write(_connection._traceTarget,
                    "{0}Session Commit conn={1,1:d} sess={2,1:d}",
                    _GetTypeStr(),
                    _connection._connid,
                    _sessid);
      }
      _Commit();
    }
    public virtual void Rollback()
    {
      if (!_transacted)
      {
        throw new IllegalStateException("Session not transacted");
      }
      if (_connection._traceTarget != Trace.NONE)
      {
        Trace.Write(_connection._traceTarget,
                    "{0}Session Rollback conn={1,1:d} sess={2,1:d}",
                    _GetTypeStr(),
                    _connection._connid,
                    _sessid);
      }
      _Rollback();
    }
    /// <summary>
    /// An application close: not a disconnect and not part of a connection close, so consumers are
    /// torn down and the server is told.
    /// </summary>
    public void Close()
    {
      if (_connection._traceTarget != Trace.NONE)
      {
        Trace.Write(_connection._traceTarget,
                    "{0}Session Close conn={1,1:d} sess={2,1:d}",
                    _GetTypeStr(),
                    _connection._connid,
                    _sessid);
      }
      _Close(false, false);
    }
    /// <summary>
    /// Transacted sessions must use Rollback instead.
    /// </summary>
    public void Recover()
    {
      if (_transacted)
      {
        throw new IllegalStateException("Illegal to call recover on transacted session");
      }
      if (_connection._traceTarget != Trace.NONE)
      {
        Trace.Write(_connection._traceTarget,
                    "{0}Session Recover conn={1,1:d} sess={2,1:d}",
                    _GetTypeStr(),
                    _connection._connid,
                    _sessid);
      }
      _Recover();
    }
    private void _SetSessionCallback(IMessageListener callback, bool toAdd)
    {
      if (_connection._traceTarget != Trace.NONE)
      {
        Trace.Write(_connection._traceTarget,
                    "{0}Session SetMessageListener conn={1,1:d} sess={2,1:d} lsnr={3}",
                    _GetTypeStr(),
                    _connection._connid,
                    _sessid,
                    (callback != null ? "{set}" : "{not set}"));
      }
      _SetSessionListener(callback, toAdd);
    }
    /// <summary>
    /// Setting null clears the session listener and empties the async queue. Setting one while
    /// consumers already have callbacks throws.
    /// </summary>
    [Obsolete("Use MessageConsumer.MessageListener instead.")]
    public IMessageListener MessageListener
    {
      get
      {
        if (_closed)
        {
          throw new IllegalStateException("Session is closed");
        }
        return _listener;
      }
      set
      {
        _SetSessionCallback(value, true);
      }
    }
    [Obsolete("Ordinary JMS clients should not use this method.")]
    [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
    public void Run()
    {
      _Run();
    }

    #endregion

    #region Multicast Routing Utilities

    /// <summary>
    /// Sets a consumer up with the multicast daemon. It connects first if needed, taking the daemon
    /// address from Tibemsx.MulticastDaemon, then the connection, then mdurl in the mc payload. It
    /// takes a hold on the daemon connection, sends an initialization request built from the
    /// server's reply, and forwards the daemon's answer to the server. Each failure reports
    /// SERVER_NOT_CONNECTED, and the server's returned action decides whether to throw or continue.
    /// </summary>
    private void _initializeMulticastConsumer(MessageConsumer consumer, Destination dest, Message msg)
    {
      Message setupResult = null;
      int actionCode;
      string portStr = null;
      Message inputMsg;
      string portStr2;

      try
      {
        if (!_connection._isConnectedToMulticastDaemon())
        {
          inputMsg = Tibems.CreateFromBytes( msg._GetBytesProperty("mc") );

          // A process-wide daemon setting overrides the connection's, and the address from the
          // server is used only when neither is set.
          if (Tibemsx.MulticastDaemon != null)
            _connection._multicastDaemon = Tibemsx.MulticastDaemon;
          if (_connection._multicastDaemon == null)
            portStr = inputMsg.GetStringProperty("mdurl");
          else
            portStr = _connection._multicastDaemon;

          _connection._connectToMulicastDaemon(portStr);
          if (_connection._traceTarget != Trace.NONE)
          {
            Trace.Write(_connection._traceTarget,
              "Connected to Multicast Daemon.  connid={0,1:d} sessid={1,1:d} consid={2,1:d} port={3}",
              _connection._connid, _sessid, consumer._consid, portStr);
          }
        }
        // Each multicast consumer retains the daemon connection once; _CloseConsumer and _Close
        // release it.
        _connection._retainMulticastDaemonConnection();
      }
      catch
      {
        portStr2 = "Could not connect to multicast daemon at " + portStr;
        actionCode = _sendServerMulticastStatus(consumer,
                TIBCO.EMS.Status.SERVER_NOT_CONNECTED, portStr2);
        _processMulticastFailureAction(consumer, actionCode, portStr2);
        return;
      }

      try
      {
        //Build the consumer initialiation message
        msg._SetWriteable();
        // The server's reply object is reused as the daemon request, so it is made writable and
        // its type, response id and priority are replaced.
        msg.Type = 116;
        msg._responseID = Tibemsx.ResponseID;
        msg.Priority = Message.MEDIUM_PRIORITY;
        msg.SetLongProperty("consid", consumer._consid);
        msg.SetLongProperty("conid", _connection._connid);
        msg.SetLongProperty("mdconid", _connection._md_connid);
        msg.SetStringProperty("dest", dest.Address);
        msg.SetLongProperty("sessid", _sessid);
        msg.SetBooleanProperty("cstarted", _connection.IsStarted);
        msg.SetBooleanProperty("nolocal", consumer._noLocal);
        _ProcessSelector(msg, consumer._selector);

        lock (_connection._md_lock)
        {
          if (_connection._isConnectedToMulticastDaemon())
            setupResult = _connection._md_link.SendRequestMsg(msg, _connection.RequestTimeout, null);
        }
      }
      catch
      {
        portStr2 = "Could not send initialization message to the multicast daemon at" + portStr;
        // The hold taken above is released because setup did not complete.
        _connection._releaseMulticastDaemonConnection();
        actionCode = _sendServerMulticastStatus(consumer,
                        TIBCO.EMS.Status.SERVER_NOT_CONNECTED, portStr2);
        _processMulticastFailureAction(consumer, actionCode, portStr2);
        return;
      }
      _processMDaemonConsumerInitReply(consumer, setupResult);
    }

    /// <summary>
    /// Builds the status report about a consumer's multicast setup, with error code, description
    /// and nmc 0. It returns null if building it throws.
    /// </summary>
    private Message _buildMulticastStatusMsg(
      MessageConsumer consumer, int errCode, string errString)
    {
      Message statusMsg;

      try
      {
        /* Build the error message */
        statusMsg = new Message(124,
          Tibemsx.ResponseID, Message.MEDIUM_PRIORITY);
        statusMsg.SetLongProperty("consid", consumer.ConsID);
        statusMsg.SetLongProperty("sessid", _sessid);
        statusMsg.SetIntProperty("err", errCode);
        statusMsg.SetStringProperty("desc", errString);
        statusMsg.SetIntProperty("nmc", 0);
      }
      catch
      {
        statusMsg = null;
      }
      return statusMsg;
    }

    /// <summary>
    /// Sends a status report and returns the action the server chose; the callback leaves 2 when
    /// the reply carries none. An error reply is thrown.
    /// </summary>
    private int _sendServerMulticastStatusMsg(Message msg)
    {
      Message setupResult;
      multicastStatusResponseCB respCB = new multicastStatusResponseCB();
      /* Send out the error status */
      setupResult = _connection._link.SendRequestMsg(msg, _connection.RequestTimeout, respCB);
      if (setupResult == null || setupResult.Type != Message.REPLY)
        throw Tibemsx.BuildException(setupResult);
      return respCB.action;
    }

    internal int _sendServerMulticastStatus(
      MessageConsumer consumer, TIBCO.EMS.Status errCode, string errString)
    {
      Message statusMsg = _buildMulticastStatusMsg(consumer, (int)errCode, errString);
      _connection._traceMulticastStatus(statusMsg);
      return _sendServerMulticastStatusMsg(statusMsg);
    }

    /// <summary>
    /// Applies the server's decision. Each case traces when tracing is on, and any code other than
    /// 1, 2 or 3 throws as an invalid response.
    /// </summary>
    private void _processMulticastFailureAction(
       MessageConsumer consumer, int failureAction, string errorCode)
    {
      switch (failureAction)
      {
        case 2:    /*fail all consumer creation*/
          if (_connection._traceTarget != Trace.NONE)
          {
            Trace.Write(_connection._traceTarget,
              "Consumer multicast initializiation failure.  connid={0,1:d} sessid={1,1:d} consid={2,1:d}",
              _connection._connid, _sessid, consumer._consid);
          }
          throw new EMSException("Multicast failure", errorCode);

        case 3:     /*Revert to TCP routing, if possible*/
          if (_connection._traceTarget != Trace.NONE)
          {
            Trace.Write(_connection._traceTarget,
              "Consumer multicast initilization failed but continuing with TCP.  connid={0,1:d} sessid={1,1:d} consid={2,1:d}",
              _connection._connid, _sessid, consumer._consid);
          }
          consumer.IsMulticast = false;
          return;

        case 1:          /*okay, it's successful*/
          if (_connection._traceTarget != Trace.NONE)
          {
            Trace.Write(_connection._traceTarget, "Consumer multicast initialization success.  connid={0,1:d} sessid={1,1:d} consid={2,1:d}",
              _connection._connid, _sessid, consumer._consid);
          }
          consumer.IsMulticast = true;
          return;

        default:
          throw new EMSException("Invalid server response");
      }
    }

    /// <summary>
    /// A null reply means the daemon connection ended, and that is reported as
    /// SERVER_NOT_CONNECTED. Otherwise the daemon's reply is retyped and forwarded to the server as
    /// the status, and the server's action decides the outcome, with the reply's desc as error
    /// text.
    /// </summary>
    private void _processMDaemonConsumerInitReply(MessageConsumer consumer, Message message)
    {
      int actionCode;

      if (message == null)
      {
        string errString = "Connection has been terminated by the Multicast Daemon.";
        actionCode = _sendServerMulticastStatus(consumer,
          TIBCO.EMS.Status.SERVER_NOT_CONNECTED, errString);
        _processMulticastFailureAction(consumer, actionCode, errString);
      }
      else
      {
        message.Type = 124;
        message.ResponseID = Tibemsx.ResponseID;
        message.Priority = Message.MEDIUM_PRIORITY;
        message._SetWriteable();
        _connection._traceMulticastStatus(message);
        actionCode = _sendServerMulticastStatusMsg(message);
        _processMulticastFailureAction(consumer, actionCode,
          message.GetStringProperty("desc"));
      }
    }

    /// <summary>
    /// After failover, asks the new server for this consumer's multicast settings and repeats the
    /// initialization with its reply. An error reply carrying err 3 applies action 3; any other
    /// error is thrown.
    /// </summary>
    private void _syncMulticastConfiguration(MessageConsumer consumer)
    {
      Message msg, response;

      if (_connection._traceTarget != Trace.NONE)
      {
        Trace.Write(_connection._traceTarget,
          "Re-initializing consumer with Server.  connid={0,1:d} sessid={1,1:d} consid={2,1:d}",
          _connection._connid, _sessid, consumer._consid);
      }
      msg = new Message(122, Tibemsx.ResponseID,
                        Message.MEDIUM_PRIORITY);
      msg.SetLongProperty("consid", consumer._consid);
      msg.SetLongProperty("sessid", _sessid);
      response = _connection._link.SendRequestMsg(msg, _connection.RequestTimeout, null);
      if (response == null || response.Type != Message.REPLY)
      {
        // For a null response GetIntProperty is never reached, because the && stops evaluation
        // first.
        if (response != null && response.GetIntProperty("err") == 3)
        {
          _processMulticastFailureAction(consumer,
            3,
            "Consumer initialized to an invalid multicast topic.");
          return;
        }
        //random exception for all other cases
        throw Tibemsx.BuildException(response);
      }
      _initializeMulticastConsumer(consumer, consumer.Dest, response);
    }

    /// <summary>
    /// Walks a snapshot of _consumers, so closing a failing consumer inside the loop does not
    /// disturb the iteration.
    /// </summary>
    internal void _ReinitializeMulticastConsumers()
    {
      ArrayList consumers =
            new ArrayList((ICollection)_consumers);
      for (int counter = 0; counter < consumers.Count; counter++)
      {
        MessageConsumer consumer = (MessageConsumer)consumers[counter];
        if (consumer.IsMulticast)
        {
          try
          {
            _syncMulticastConfiguration(consumer);
            // Consumers that were activated before the switch are activated again on the daemon
            // with a newly built message.
            if (consumer._activated)
              _StartConsumerReceiveMd(consumer, null);
          }
          catch (EMSException me)
          {
            //Error occurred synching to new server.  Log it, clean up,
            //and move on.
            if (_connection._traceTarget != Trace.NONE)
            {
              Trace.Write(_connection._traceTarget,
                "Consumer multicast failure occurred during failover. connid={0,1:d} sessid={1,1:d} consid={2,1:d} reason={3}",
                _connection._connid, _sessid, consumer._consid, me.Message);
            }
            _connection._invokeMulticastExceptionListener(consumer._consid,
              "Error reinitializing multicast consumer during failover");
            try
            {
              consumer.Close();
            }
            catch { }
          }
        }
      }
    }

    /// <summary>
    /// For a multicast consumer with a connected daemon, sends an activation there. A given msg is
    /// reused with its type changed; otherwise a new one is built with session id, consumer id and
    /// receive id. Send failures are ignored.
    /// </summary>
    private void _StartConsumerReceiveMd(MessageConsumer consumer, Message msg)
    {
      Message md_activate;
      if (consumer.IsMulticast)
      {
        lock (_connection._md_lock)
        {
          if (_connection._isConnectedToMulticastDaemon())
          {
            if (msg != null)
            {
              msg.Type = 114;
              md_activate = msg;
            }
            else
            {
              md_activate = new Message(114);
              md_activate.SetLongProperty("sessid", _sessid);
              md_activate.SetLongProperty("consid", consumer.ConsID);
              md_activate.SetIntProperty("cactid", consumer._receiveId);
            }
            try
            {
              _connection._md_link.Send(md_activate, Link.ResendMode._ResendReconnectResend);
            }catch{}
          }
        }
      }
    }

    #endregion


    /// <summary>
    /// An expiration of 0 means the message never expires. Otherwise it counts as expired once its
    /// expiration is not later than local time plus the connection's UTC offset. Example:
    /// expiration 5000, now 4000, offset 1500: 5000 &gt; 5500 is false, so the message is expired.
    /// </summary>
    internal bool _IsMsgExpired(Message msg)
    {
      if (msg._Expiration != 0L)
      {
        if (!(msg._Expiration >
                (Utilities.GetCurrentTimeInMillis() + _getUTCoffset())))
        {
          return true;
        }
      }
      return false;
    }

    /// <summary>
    /// Puts the distinct sequence ids of all delivered records into the ds property as longs. Ids
    /// shared by several consumers appear once, and order follows the Hashtable's keys, not
    /// delivery order. With no records, ds is an empty byte range.
    /// </summary>
    internal void InsertDeliveredSet(Message msg)
    {
      Stream        bootstrap = null;
      Hashtable    boots = null;
      lock (_deliveredLock)
      {
        MsgId thisMsg = null;
        IEnumerator iter = null;
        if (_deliveredList != null)
          iter = _deliveredList.GetEnumerator();
        else if (_deliveredMap != null)
          iter = _deliveredMap.Values.GetEnumerator();
        if (iter != null)
        {
          while (iter.MoveNext())
          {
            thisMsg = (MsgId)iter.Current;
            if (boots == null) boots = new Hashtable();
            if (!boots.ContainsKey(thisMsg.SequenceID))
              boots.Add(thisMsg.SequenceID, null);
          }
        }
      }
      if (boots != null)
      {
        bootstrap = new Stream(8 * boots.Count);
        IEnumerator iter = boots.Keys.GetEnumerator();
        while (iter.MoveNext())
        {
          bootstrap.WriteLong((long)iter.Current);
        }
      }
      else
      {
        bootstrap = new Stream(0);
      }
      msg._SetBytesProperty("ds", bootstrap.Buffer, 0,
                                bootstrap.Position);
    }

    /// <summary>
    /// With no connection the offset is 0, so expiry compares against local time only.
    /// </summary>
    internal long _getUTCoffset()
    {
      if (_connection == null) return 0;
      return _connection._UTCoffset;
    }

    /// <summary>
    /// For explicit sessions with a map, removes each record named in list from _deliveredMap and
    /// empties list as it goes. In any other case list is left as it was.
    /// </summary>
    private void _RemoveConfirmed(ArrayList list)
    {
      lock (_deliveredLock)
      {
        if (!_explicit || _deliveredMap == null)
        {
          return;
        }
        while (list.Count != 0)
        {
          MsgId mid = (MsgId)list[0];
          list.RemoveAt(0);
          _deliveredMap.Remove(mid.CmID);
        }
      }
    }

    /// <summary>
    /// Keeps the dispatcher thread in step with the async queue. An empty queue with no session
    /// callback is dropped. A non-empty queue gets a dispatcher if it has none. With no queue, the
    /// dispatcher is invalidated, woken if it is waiting, and forgotten. An empty queue kept alive
    /// by a session callback keeps whatever dispatcher it has.
    /// </summary>
    private void _ProcessAsyncQueueChange()
    {
      lock (_localLock)
      {
        if (_asyncQueue != null && _asyncQueue.Size == 0 &&
            _listener == null && _GetInvocationListLength() == 0)
        {
          _asyncQueue = null;
        }
        if (_asyncQueue != null)
        {
          if (_asyncQueue.Size > 0)
          {
            if (_dispatcher == null)
            {
              _dispatcher = new Dispatcher(this);
            }
          }
        }
        else
        {
          if (_dispatcher != null)
          {
            // IsValid is cleared before the pulse so the woken dispatcher sees it and returns.
            _dispatcher.IsValid = false;
            if (_dispatchOwner == this)
            {
              System.Threading.Monitor.Pulse(_dispatchLock);
            }
            _dispatcher = null;
          }
        }
      }
    }

    /// <summary>
    /// Compiles a non-empty selector and attaches both the text and the compiled bytes. Null or
    /// empty selectors add nothing, and nothing is attached if compiling yields no wire.
    /// </summary>
    private void _ProcessSelector(Message msg, string selector)
    {
      Stream wire = null;
      if (selector != null && selector.Length > 0)
      {
        Selector sel = new Selector(selector);
        sel.BuildTree();
        wire = sel.Wire;
        if (wire != null)
        {
          msg.SetStringProperty("selector", selector);
          msg._SetBytesProperty("selbytes", wire.Buffer, 0, wire.Position);
        }
      }
    }

    /// <summary>
    /// For a no-wait receive, sends a query and reports whether any response came back, which lets
    /// _Receive run another round. It applies only to started sessions, unrouted consumers flagged
    /// NeedQuery, and protocol versions above 2.
    /// </summary>
    private bool _ProcessNoWait(MessageConsumer consumer)
    {
      if (_started && !consumer.IsRouted && consumer.NeedQuery &&
          _connection.ProtocolVersion > 2)
      {
        Message request = new Message(29, Tibemsx.ResponseID, Message.MEDIUM_PRIORITY);
        Message response = _connection._Link.SendRequestMsg(request, -60000L, null);
        if (response == null)
        {
          return false;
        }
        return true;
      }
      return false;
    }

    /// <summary>
    /// Drops every delivered record of one consumer from whichever store exists.
    /// </summary>
    private void _RemoveConsumerMessages(MessageConsumer consumer)
    {
      lock (_deliveredLock)
      {
        if (_deliveredList != null)
        {
          MsgId mid = null;
          for (int index = 0; index < _deliveredList.Count; index++)
          {
            mid = (MsgId)_deliveredList[index];
            if (consumer.ConsID == mid.ConsumerID)
            {
              _deliveredList.RemoveAt(index);
              // Stepping the index back after RemoveAt keeps the next element from being skipped.
              index--;
            }
          }
        }
        else if (_deliveredMap != null)
        {
          ArrayList keys = null;
          MsgId mid = null;
          // Keys are collected first because a Hashtable cannot be changed while it is being
          // enumerated.
          IDictionaryEnumerator iter = _deliveredMap.GetEnumerator();
          while (iter.MoveNext())
          {
            mid = (MsgId)iter.Value;
            if (consumer.ConsID == mid.ConsumerID)
            {
              if (keys == null) keys = new ArrayList();
              keys.Add(iter.Key);
            }
          }
          if (keys != null)
          {
            for (int index = 0; index < keys.Count; index++)
            {
              _deliveredMap.Remove(keys[index]);
            }
            keys.Clear();
            keys = null;
          }
        }
      }
    }

    /// <summary>
    /// Returns the consumer's delivered records in store order, or null when there are none or no
    /// store exists.
    /// </summary>
    private ArrayList _GetDeliveredMessages(MessageConsumer consumer)
    {
      ArrayList result = null;
      lock (_deliveredLock)
      {
        IEnumerator iter = null;
        MsgId mid = null;
        if (_deliveredList != null)
        {
          iter = _deliveredList.GetEnumerator();
        }
        else if (_deliveredMap != null)
        {
          iter = _deliveredMap.Values.GetEnumerator();
        }
        if (iter == null)
        {
          return null;
        }
        while (iter.MoveNext())
        {
          mid = (MsgId)iter.Current;
          if (consumer.ConsID == mid.ConsumerID)
          {
            if (result == null) result = new ArrayList();
            result.Add(mid);
          }
        }
      }
      return result;
    }

    /// <summary>
    /// Returns the distinct consumer ids, as Hashtable keys, that have delivered records in the
    /// given transaction. The result is empty when none match.
    /// </summary>
    internal Hashtable _GetConsumersForXid(EMSXid xid)
    {
      Hashtable result = new Hashtable();
      lock (_deliveredLock)
      {
        IEnumerator iter = null;
        MsgId mid = null;
        if (_deliveredList != null)
        {
          iter = _deliveredList.GetEnumerator();
        }
        else if (_deliveredMap != null)
        {
          iter = _deliveredMap.Values.GetEnumerator();
        }
        if (iter != null)
        {
          while (iter.MoveNext())
          {
            mid = (MsgId)iter.Current;
            if (EMSXid.isSame(xid, (EMSXid)mid.xid))
            {
              long consid = mid.ConsumerID;
              if (!result.ContainsKey(consid))
                result.Add(consid, null);
            }
          }
        }
      }
      return result;
    }

    /// <summary>
    /// For each listed consumer, writes every record it has in the transaction as varlong
    /// consumer-id and sequence-id pairs into stream, and the sequence id as a long into
    /// markAsRedelivered. Returns the number of pairs written, or 0 when consumerIDs or stream is
    /// null.
    /// </summary>
    internal int _WriteXARollbackMessages(EMSXid xid, Hashtable consumerIDs,
                                          Stream stream, Stream markAsRedelivered)
    {
      int count = 0;
      if (consumerIDs == null || stream == null) return 0;
      lock (_deliveredLock)
      {
        IEnumerator ids = consumerIDs.Keys.GetEnumerator();
        while (ids.MoveNext())
        {
          long consid = (long)ids.Current;
          IEnumerator iter = null;
          if (_deliveredList != null)
            iter = _deliveredList.GetEnumerator();
          else if (_deliveredMap != null)
            iter = _deliveredMap.Values.GetEnumerator();
          if (iter != null)
          {
            while (iter.MoveNext())
            {
              MsgId mid = (MsgId)iter.Current;
              if (mid.ConsumerID == consid && EMSXid.isSame(xid, (EMSXid)mid.xid))
              {
                stream.WriteVarLong(mid.ConsumerID);
                stream.WriteVarLong(mid.SequenceID);
                markAsRedelivered.WriteLong(mid.SequenceID);
                count++;
              }
            }
          }
        }
      }
      return count;
    }

    /// <summary>
    /// List mode only. Stamps records without an XID with xid and, when writeToStrm is set, writes
    /// pairs for records that were unstamped or already belong to xid. Records of other
    /// transactions are neither written nor restamped.
    /// </summary>
    internal void _setXidAndWriteDelivered(Stream snstrm, EMSXid xid, bool writeToStrm)
    {
      IEnumerator iter = null;
      lock (_deliveredLock)
      {
        if (_deliveredList != null && _deliveredList.Count > 0)
        {
          iter = _deliveredList.GetEnumerator();
          while (iter.MoveNext())
          {
            MsgId mid = (MsgId)iter.Current;
            if (writeToStrm && (mid.xid == null || EMSXid.isSame(xid, (EMSXid)mid.xid)))
            {
              snstrm.WriteVarLong(mid.ConsumerID);
              snstrm.WriteVarLong(mid.SequenceID);
            }
            if (mid.xid == null)
              mid.xid = xid;
          }
        }
      }
    }

    /// <summary>
    /// Empties whichever delivered store exists; the stores themselves stay allocated.
    /// </summary>
    internal void _ClearDelivered()
    {
      lock (_deliveredLock)
      {
        if (_deliveredList != null)
        {
          _deliveredList.Clear();
        }
        else if (_deliveredMap != null)
        {
          _deliveredMap.Clear();
        }
      }
    }

    /// <summary>
    /// Removes every record of the transaction from whichever store exists, resets its XID, and
    /// deletes the whole redelivery entry for its sequence id. Returns the removed sequence ids in
    /// store order.
    /// </summary>
    internal ArrayList _ClearDeliveredForXid(EMSXid xid)
    {
      ArrayList seqnos = new ArrayList();
      lock (_deliveredLock)
      {
        MsgId mid = null;
        if (_deliveredList != null)
        {
          for (int index = 0; index < _deliveredList.Count; index++)
          {
            mid = (MsgId)_deliveredList[index];
            if (EMSXid.isSame(xid, (EMSXid)mid.xid))
            {
              long seqno = mid.SequenceID;
              seqnos.Add(seqno);
              if (_redeliveredMap != null)
                _redeliveredMap.Remove(seqno);
              mid.xid = null;
              _deliveredList.RemoveAt(index);
              index--;
            }
          }
        }
        else if (_deliveredMap != null)
        {
          ArrayList keys = null;
          IEnumerator iter = _deliveredMap.Values.GetEnumerator();
          while (iter.MoveNext())
          {
            mid = (MsgId)iter.Current;
            if (EMSXid.isSame(xid, (EMSXid)mid.xid))
            {
              long seqno = mid.SequenceID;
              seqnos.Add(seqno);
              if (_redeliveredMap != null)
                _redeliveredMap.Remove(seqno);
              mid.xid = null;
              if (keys == null) keys = new ArrayList();
              keys.Add(mid.CmID);
            }
          }
          if (keys != null)
          {
            for (int index = 0; index < keys.Count; index++)
              _deliveredMap.Remove(keys[index]);
            keys.Clear();
            keys = null;
          }
        }
      }
      return seqnos;
    }

    /// <summary>
    /// Removes from sn every sequence id that also appears among the delivered records; the
    /// delivered records themselves are left unchanged.
    /// </summary>
    private void _ClearDelivered(ArrayList sn)
    {
      lock (_deliveredLock)
      {
        IEnumerator iter = null;
        ArrayList found = new ArrayList();
        if (_deliveredList != null)
        {
          iter = _deliveredList.GetEnumerator();
        }
        else if (_deliveredMap != null)
        {
          iter = _deliveredMap.Values.GetEnumerator();
        }
        if (iter != null)
        {
          while (iter.MoveNext())
          {
            MsgId mid = (MsgId)iter.Current;
            if (sn.Contains(mid.SequenceID))
              found.Add(mid.SequenceID);
          }
          iter = found.GetEnumerator();
          while (iter.MoveNext())
          {
            sn.Remove(iter.Current);
          }
          found.Clear();
        }
      }
    }

    /// <summary>
    /// Empties every consumer's local queue and moves each consumer to the idle position in the
    /// async queue.
    /// </summary>
    private void _ClearConsumerMessages()
    {
      lock (_localLock)
      {
        for (int index = 0; index < _consumers.Count; index++)
        {
          MessageConsumer consumer = (MessageConsumer)_consumers[index];
          consumer._ClearMessages();
          if (_asyncQueue != null)
          {
            _asyncQueue.PositionMember(consumer, false);
          }
        }
      }
    }

    /// <summary>
    /// Ids the connection no longer knows give a null consumer, which
    /// _ClearConsumerMessagesInternal ignores.
    /// </summary>
    private void _ClearConsumerMessages(Hashtable consumerIds)
    {
      lock (_localLock)
      {
        IEnumerator iter = consumerIds.Keys.GetEnumerator();
        while (iter.MoveNext())
        {
          long consid = (long)iter.Current;
          MessageConsumer consumer = _connection._GetConsumer(consid);
          _ClearConsumerMessagesInternal(consumer);
        }
      }
    }

    private void _ClearConsumerMessagesInternal(MessageConsumer consumer)
    {
      if (consumer == null) return;
      consumer._ClearMessages();
      if (_asyncQueue != null)
        _asyncQueue.PositionMember(consumer, false);
    }

    private void _Submit(object listener, Message message)
    {
      _Submit(listener, message, null);
    }

    /// <summary>
    /// Calls one callback: an IMessageListener, a session handler (only when source is null), or
    /// consumer.OnMessage. In non-transacted Auto or DupsOk sessions, a throwing callback is called
    /// once more with the redelivered flag set and bytes or stream bodies reset. After the second
    /// failure, or in any other mode, the exception is printed and dropped.
    /// </summary>
    private void _Submit(object listener, Message message, object source)
    {
      int               attempts = 0;
      IMessageListener  msgListener = null;
      EMSMessageHandler handler = null;
      MessageConsumer   consumer = null;
      EMSMessageEventArgs args = null;
      bool              isListener = false;
      bool              isConsumer = false;
      bool              isHandler = false;
      if ((msgListener = listener as IMessageListener) != null)
      {
        isListener = true;
      }
      else if (source == null)
      {
        if ((handler = listener as EMSMessageHandler) != null)
        {
          isHandler = true;
          args = new EMSMessageEventArgs(message);
        }
      }
      else if ((consumer = source as MessageConsumer) != null)
      {
        isConsumer = true;
      }
      while (true)
      {
        try
        {
          attempts++;
          if (isListener)
          {
            msgListener.OnMessage(message);
          }
          else if (isHandler)
          {
            handler(this, args);
          }
          else if (isConsumer)
          {
            consumer.OnMessage(message);
          }
        }
        catch (Exception e)
        {
          Console.Error.WriteLine("**Exception in MessageListener**:");
          Console.Error.WriteLine(e.StackTrace);
          EMSException emsException = e as EMSException;
          if (emsException != null)
          {
            if (emsException.LinkedException != null)
            {
              Console.Error.WriteLine("Linked Exception:");
              Console.Error.WriteLine(emsException.LinkedException.StackTrace);
            }
          }
          if (!_transacted &&
              (_ackMode == SessionMode.AutoAcknowledge ||
               _ackMode == SessionMode.DupsOkAcknowledge))
          {
            if (attempts >= 2) return;
            message._Redelivered = true;
            if (message is BytesMessage)
              ((BytesMessage)message).ResetMessageAfterOnMessageException();
            else if (message is StreamMessage)
              ((StreamMessage)message).ResetMessageAfterOnMessageException();
            continue;
          }
        }
        return;
      }
    }

    /// <summary>
    /// In non-transacted Auto and DupsOk sessions, confirms the message and traces the outcome. It
    /// then sends any due flow-control reply, and only after that rethrows an ack error, so the
    /// credit goes out even when the ack fails.
    /// </summary>
    private void _DoAutoAcknowledge(Message message)
    {
      EMSException ackException = null;
      if (!_transacted)
      {
        if (_ackMode == SessionMode.AutoAcknowledge ||
            _ackMode == SessionMode.DupsOkAcknowledge)
        {
          try
          {
            _Confirm(message);
          }
          catch (EMSException e)
          {
            ackException = e;
          }
          if (_connection._traceTarget != Trace.NONE)
          {
            Trace.Write(_connection._traceTarget,
                        "{0} acknowledge conn={1,1:d} sess={2,1:d} seqid={3,1:d} msgid={4} exception={5}",
                        "auto",
                        _connection._connid,
                        _sessid,
                        message._sequenceID,
                        (message._MessageID != null ? message._MessageID : "{not set}"),
                        (ackException != null ? ackException.Message : "none"));
          }
        }
      }
      _ReplyToRid(message);
      if (ackException != null) throw ackException;
    }

    /// <summary>
    /// Returns flow-control credit. When the consumer has consumed at least as many messages as it
    /// requested on this link, it sends the consumed count and resets both counters. Link type 0
    /// goes to the server link, and 1 to the daemon link if it is connected. Example: request 10,
    /// consumed 10 sends fcc 10; consumed 9 sends nothing.
    /// </summary>
    private void _ReplyToRid(Message message)
    {
      if (message.Consumer == null || message._linkType == -1)
      {
        return;
      }
      MessageConsumer consumer = message.Consumer;
      MessageConsumer.FlowCounter counter = consumer._fc[message._linkType];
      Message reply = null;
      lock (consumer.Lock)
      {
        if (counter.request > 0 && counter.consumed >= counter.request)
        {
          reply = new Message(10);
          reply.SetLongProperty("consid", message.Consumer.ConsID);
          reply.SetLongProperty("sessid", _sessid);
          reply.SetIntProperty("fcc", counter.consumed);
          counter.consumed = 0;
          counter.request = 0;
        }
      }
      if (reply != null)
      {
        if (message._linkType == 0)
        {
          _connection._link.Send(reply, Link.ResendMode._ResendNoReconnectIgnore);
        }
        else if (message._linkType == 1)
        {
          lock (_connection._md_lock)
          {
            if (_connection._isConnectedToMulticastDaemon())
              _connection._md_link.Send(reply, Link.ResendMode._ResendNoReconnectIgnore);
          }
        }
      }
    }

    /// <summary>
    /// Records a delivered message unless the session is non-transacted NoAcknowledge. needAck is
    /// true for queue consumers and durable subscribers. Explicit non-transacted sessions use the
    /// map keyed by CmID, where Hashtable.Add throws on a CmID already present; all others append
    /// to the list.
    /// </summary>
    private void _AddDelivered(MessageConsumer consumer, Message message)
    {
      if (!_transacted && _ackMode == SessionMode.NoAcknowledge)
      {
        return;
      }
      lock (_deliveredLock)
      {
        bool needAck = (consumer._destination is Queue) || (consumer._durableName != null);
        MsgId mid = new MsgId(consumer.ConsID, message.SequenceID, message.CmID, needAck);
        if (!_transacted && _explicit)
        {
          if (_deliveredMap == null)
          {
            _deliveredMap = new Hashtable();
          }
          _deliveredMap.Add(message.CmID, mid);
        }
        else
        {
          if (_deliveredList == null)
          {
            _deliveredList = new ArrayList();
          }
          _deliveredList.Add(mid);
        }
      }
    }

    /// <summary>
    /// Takes the consumer at the head of the async queue, pops its next message and repositions it.
    /// A head consumer with no message throws. Expired messages are dropped after flow-control
    /// bookkeeping, except for $sys.undelivered consumers or negative response ids, which are still
    /// delivered. It returns null when stopped or when no consumer is ready.
    /// </summary>
    private Message _NextAsyncMessage()
    {
      if (_asyncQueue == null || !_started)
      {
        return null;
      }
      Message         msg = null;
      MessageConsumer consumer = null;
      while (msg == null)
      {
        lock (_localLock)
        {
          consumer = (MessageConsumer)_asyncQueue.Get();
          if (consumer == null)
          {
            return null;
          }
          msg = consumer.NextMessage;
          if (msg == null)
          {
            throw new EMSException("DPQueue error: no messages");
          }
          if (_deliveredMax < msg.SequenceID)
          {
            _deliveredMax = msg.SequenceID;
          }
          _asyncQueue.PositionMember(consumer, false);
        }
        if (_IsMsgExpired(msg))
        {
          if (!consumer.ForUndelivered && msg._responseID >= 0)
          {
            try
            {
              _ReplyToRid(msg);
              if (_connection._traceTarget != Trace.NONE)
              {
                Trace.Write(_connection._traceTarget,
                    "Msg Expired conn={0,1:d} sess={1,1:d} seqid={2,1:d} msgid={3}",
                    _connection._connid, _sessid, msg._sequenceID,
                    (msg._MessageID != null ? msg._MessageID : "{not set}"));
              }
            }
            catch (EMSException)
            {
            }
            msg = null;
          }
        }
      }
      return msg;
    }

    /// <summary>
    /// Prefix used in trace lines; a type check that throws yields an empty prefix.
    /// </summary>
    internal string _GetTypeStr()
    {
      string typeStr = "";
      try
      {
        if (this is QueueSession)
          typeStr = "Queue";
        else if (this is TopicSession)
          typeStr = "Topic";
        else if (_xa)
          typeStr = "XA";
        else
          typeStr = "";
      }
      catch (Exception)
      {
        typeStr = "";
      }
      return typeStr;
    }

    /// <summary>
    /// Transacted sessions get a CommitCB, which _ConfirmTransacted passes with every commit
    /// request.
    /// </summary>
    internal Session(Connection connection, long sessid, SessionMode acknowledgeMode,
                     bool isExplicit, bool transacted)
    {
      _connection = connection;
      _sessid = sessid;
      _ackMode = acknowledgeMode;
      _explicit = isExplicit;
      _transacted = transacted;
      if (_transacted)
      {
        _commitCB = new CommitCB(this);
      }
    }
    /// <summary>
    /// Same as the other constructor, but also records whether the session takes part in XA
    /// transactions.
    /// </summary>
    internal Session(Connection connection, long sessid, SessionMode acknowledgeMode,
                     bool isExplicit, bool transacted, bool xa)
    {
      _connection = connection;
      _sessid = sessid;
      _ackMode = acknowledgeMode;
      _explicit = isExplicit;
      _transacted = transacted;
      _xa = xa;
      if (_transacted)
      {
        _commitCB = new CommitCB(this);
      }
    }

    internal Connection getConnection()
    {
      return _connection;
    }
  }
}
