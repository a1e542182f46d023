using System;

namespace TIBCO.EMS
{
	/// QueueBrowser objects allow you to query the messages currently
	/// on a queue without dequeuing them.
	///
	/// This is a thread-safe class.

public class QueueBrowser : System.Collections.IEnumerator
{

	internal bool ForUndelivered
	{
		get
		{
			return _forUndelivered;
		}
		set
		{
			_forUndelivered = value;
		}
	}

	internal Queue _Queue
	{
		get
		{
			return _queue;
		}
	}

	internal String _Selector
	{
		get
		{
			return _selector;
		}
	}

	internal void _ProcessSelector (String selector)
	{
		if ((selector != null) && (selector.Length > 0))
		{
			Selector sl;
			sl = new Selector (selector);

			sl.BuildTree ();
			_selwire = sl.Wire;
		}
	}

	private void _GetList (Message reply)
	{
		byte [] tmp_list = null;

		try
		{
			tmp_list = reply._GetBytesProperty("seqs");
		}
		catch (EMSException)
		{
			tmp_list = null;
		}

		// A new list restarts paging from its first entry and clears the end-of-queue and wait
		// states.
		if (tmp_list != null) // we got a list
		{
			_lastSeq = 0;
			_lastRejected = false;
			_eoqReached = false;
			_stream = new Stream(tmp_list);
		}
		else if (_stream == null) // no list - query later
		{
			// Records when the server had nothing, which starts the wait interval checked in
			// MoveNext.
			_askTime = Utilities.GetCurrentTimeInMillis();
			_lastRejected = true;
		}
	}

	// ------------------------------------------------------------------------
	// private variables
	// ------------------------------------------------------------------------

	private    Session   _session = null;
	private    Queue   _queue = null;
	private    String    _selector = null;
	private    Object    _lock = new Object();
	private    bool   _closed = false;
	private    bool   _initiated = false;
	private    byte [] _msgList = null;
	private    long _lastSeq = 0;
	private    long _askTime = 0;
	private    Stream _stream = null;
	private    bool _lastRejected = false;
	private    bool _failed = false;
	private    Message _message = null;
	private    Stream _selwire = null;
	private    bool _forUndelivered = false;
	private     bool _eoqReached = false;

	private    long _NO_MSG_WAIT_INTERVAL = 5000; // Five seconds

	// ------------------------------------------------------------------------
	// Internal Instance methods
	// ------------------------------------------------------------------------

	internal QueueBrowser (Session session, Queue queue,
				String selector, byte [] msgList)
	{
		_session   = session;
		_queue     = queue;
		_selector  = selector;
		_msgList = msgList;

		_ProcessSelector (selector);
		// A list given at creation is consumed before any server-supplied one.
		_stream = (msgList != null ? new Stream(msgList): null);
	}




	/// <summary>
	/// Move the enumerator to the next message.  If this is the first call to
	/// MoveNext() then it implicitly calls Reset() to position the enumerator.
	/// Returns true if the move was successful, or false if there are no more
	/// messages.
	/// </summary>
	public bool MoveNext()
	{
		long  nextseq;
		long now;
		Message reply;
		byte [] msgbytes;

		lock(_lock)
		{
			nextseq = 0;

			if ((_closed) || (_failed))
			{
				_message = null;
				return false;
			}

			now = 0;
			if (_lastRejected == true)
			{
				now = Utilities.GetCurrentTimeInMillis();
				// After the server sent no sequence list, further queries are held off for five
				// seconds; within that window MoveNext returns false without contacting the
				// server.
				if ((now - _askTime) < _NO_MSG_WAIT_INTERVAL)
				{
					// client should wait
					_message = null;
					return false;
				}
			}

			if (_eoqReached == true)
				_message = null;

			// we need to query, because:
			// 1. message cached is null
			// 2. message cached is inappropriate for this selector

			while (true)
			{
				if (_stream != null)
				{
					try
					{
						// Each sequence number is read from the cached list; when the list is used
						// up, the last number becomes the lower bound for the next server query.
						nextseq = _stream.ReadVarLong();
						if (_stream.Available() == 0)
						{
							_stream = null;
							_lastSeq = nextseq;
						}
					}
					catch (System.IO.EndOfStreamException)
					{
						// A truncated list is treated as used up, so the query goes out with
						// sequence 0 and the server picks the next message.
						nextseq = 0;
						_stream = null;
					}
				}

				try
				{
					reply = _session._QueryBrowser(_queue,
							 nextseq,
							 _lastSeq,
							 _selector,
							 _selwire);
					msgbytes = null;
					msgbytes = reply._GetBytesProperty("msg");
					if (msgbytes != null)
					{
						_message = Message.CreateFromBytes(msgbytes);
					}
					msgbytes = null;

					// This must follow reading the message, because a fresh list resets the
					// end-of-queue flag that is checked next.
					_GetList(reply);

					if (_eoqReached)
						return false;

					// A reply without a list marks end of queue, so the following call stops
					// rather than querying again.
					if (_lastRejected)
						_eoqReached = true;

					if ((_message != null) && (_forUndelivered == false))
					{
						// Expired messages are dropped here unless the browser serves undelivered
						// messages; the loop then moves on to the next sequence number.
						if (_session._IsMsgExpired(_message))
						{
							if (_session._connection._traceTarget != Trace.NONE)
								 Trace.Write (
									 _session._connection._traceTarget,
									 "Msg Expired conn={0,1:d} sess={1,1:d} seqid={2,1:d} msgid={3}",
									 _session._connection._connid,
									 _session.SessID,
									 _message._sequenceID,
									 _message._MessageID != null ? _message._MessageID : "{not set}");
								_message = null;
						}
					}

					// these are real errors
					if ((_stream == null) && (_message == null))
					{
						return false; // message not found, queue is empty/failed
					}
					if (_message != null)
					{
						return true;
					}

				} //	try
				catch (System.Exception)
				{
					// Any error leaves the browser failed for good; later MoveNext calls return
					// false and Current and Reset throw.
					_failed = true;
					_stream = null;
					_selwire = null;
					_message = null;
					return false;
				}
			}
		}
	}

	/// <summary>
	/// Returns a Message object that has been positioned to by this
	/// queue browser.  The returned message SHOULD NOT be acknowledged,
	/// make sure to call session.Recover() when processing the messages
	/// in a session.
	/// </summary>
	public Object Current
	{
		get
		{
			lock (_lock)
			{
				Message m;
				if (_closed)
				{
					throw new System.InvalidOperationException("QueueBrowser is closed");
				}
				if (_failed)
				{
					throw new System.InvalidOperationException();
				}
				if (_message == null)
				{
					throw new System.InvalidOperationException();
				}
				m = _message;
				return m;
			}
		}
	}

	/// <summary>
	/// Reset the enumerator to the beginning of the message array.
	/// </summary>
	public void Reset()
	{
		lock(_lock)
		{
			if (_closed)
			{
				throw new System.InvalidOperationException("QueueBrowser is closed");
			}
			if (_failed)
			{
				throw new System.InvalidOperationException("QueueBrowser is closed");
			}

			_message = null;
			// Rewinds only to the list given at creation; without one, the next MoveNext queries
			// the server from the start.
			_stream = (_msgList == null ? null: new Stream(_msgList));
			_lastSeq = 0;
		}
	}

	/// <summary>
	/// Closes the QueueBrowser, releasing any provider side resources
	/// it may require.
	///
	/// You should close the QueueBrowser when it is no longer needed.
	/// </summary>
	public void Close()
	{
		lock(_lock)
		{
			if (_closed)
			{
				return;
			}
			_closed = true;
			// The closed flag is set first, so a second Close returns early and the session is
			// told only once.
			_session._CloseBrowser(this);

			_stream = null;
			_selwire = null;
			_message = null;
		}
	}

	public System.Collections.IEnumerator GetEnumerator()
	{
		if (_closed)
		{
			throw new IllegalStateException("Browser is closed");
		}
		// Enumeration state is shared, so later calls return this same enumerator without querying
		// again.
		if (_initiated)
		{
			if (!_failed)
			{
				return this;
			}
			else
			{
				throw new IllegalStateException("Browser failed");
			}
		}

		_initiated = true;

		try
		{
			Message reply;

			reply = _session._QueryBrowser(_queue, 0, 0, _selector,_selwire);
			byte [] tmp_list = null;

			// Unlike the lookup in _GetList, an exception here fails the browser instead of being
			// treated as no list.
			tmp_list = reply._GetBytesProperty("seqs");
			if (tmp_list != null) // we got a list
			{
				_lastSeq = 0;
				_stream = new Stream(tmp_list);
			}
			else
			{
				_askTime = Utilities.GetCurrentTimeInMillis();
				_lastRejected = true;
			}
		}
		catch (System.Exception e)
		{
			_failed = true;
			// The original error stays reachable through LinkedException.
			EMSException e2 = new IllegalStateException("Browser failed");
			e2.LinkedException = e;
			throw e2;
		}
		return this;
	}

	/// <summary>
	/// Gets the message selector for this QueueBrowser.
	///
	/// This is either the selector that was provided to
	/// CreateQueueBrowser, or null if no selector was used.
	/// </summary>

	public String MessageSelector
	{
		get
		{
			if (_closed)
				throw new IllegalStateException("Browser is closed");

			return _selector;
		}
	}

	/// <summary>
	/// Get the queue associated with this queue browser.
	/// </summary>
	public Queue Queue
	{
		get
		{
			if (_closed)
				throw new IllegalStateException("Browser is closed");

			return _queue;
		}
	}
}

} // TIBCO.EMS
