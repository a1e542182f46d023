/*
 * A queue owned by a connection and session, with a reference count and a closed flag all guarded
 * by locking the instance. Delete hands the queue back to the connection once and then marks it
 * closed. The bookkeeping fields are marked NonSerialized and are not kept in serialized form.
 */
using System;
using System.Transactions;
using System.ComponentModel;

namespace TIBCO.EMS
{
	/// <include file="web/nf4/TIBCO.EMS_APIReference.Overview.TIBCO_EMS_API.Classes.TemporaryQueue.xml" path='Class/Docs/*' />
	public class TemporaryQueue : Queue, ITemporaryDestination
	{ 
		/// <include file="web/nf4/TIBCO.EMS_APIReference.Overview.TIBCO_EMS_API.Classes.TemporaryQueue.TemporaryQueue__System.String.xml" path='Constructor/Docs[@for="TemporaryQueue.TemporaryQueue(TIBCO.EMS.Connection, System.Int64, System.String)"]/Descriptions/*' />
		internal TemporaryQueue(Connection connection, long sessionID, String address)
			: base(address)
		{
			_connection = connection;
			_sessid = sessionID;
		}

		/// <include file="web/nf4/TIBCO.EMS_APIReference.Overview.TIBCO_EMS_API.Classes.TemporaryQueue.Clone__.xml" path='Clone/Docs[@for="TemporaryQueue.Clone() : System.Object"]/Description/*' />
		public override object Clone()
		{
			// Cloning is refused so that no second object shares this queue's connection
			// bookkeeping.
			throw new NotSupportedException();
		}

		/// <include file="web/nf4/TIBCO.EMS_APIReference.Overview.TIBCO_EMS_API.Classes.TemporaryQueue.Delete__.xml" path='Method[@name="Delete"]/Description/*' />
		public void Delete()
		{
			lock (this)
			{
				// Repeated Delete calls return here, so the connection is asked to destroy the
				// queue only once.
				if (_closed)
				{
					return;
				}

				_connection._DestroyTempDest(this);
				// The count is reset after the connection call. If that call throws, the queue
				// stays open and keeps its count.
				_refcount = 0;
				_closed = true;
			}
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		/// <exclude />
		public bool IsClosed
		{
			get
			{
				lock (this)
				{
					return _closed;
				}
			}
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		/// <exclude />
		public int RefCount
		{
			get
			{
				lock (this)
				{
					return _refcount;
				}
			}
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		/// <exclude />
		public void _AddRefCount()
		{
			lock (this)
			{
				++_refcount;
			}
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		/// <exclude />
		public void _SubtractRefCount()
		{
			lock (this)
			{
				// Decrements are not bounded here, so unmatched calls can drive the count below
				// zero.
				--_refcount;
			}
		}

		[NonSerialized]
		internal Connection _connection = null;
		[NonSerialized]
		internal long _sessid = 0;
		[NonSerialized]
		internal bool _closed = false;
		[NonSerialized]
		private int _refcount = 0;
	} 
}
