/*
 * Identifies a received message by sequence number and a cmid value, and also carries the consumer
 * ID and an acknowledgement flag. Equality and hashing use only the sequence number and cmid.
 */
using System;

namespace TIBCO.EMS
{
	class MsgId
	{
		public MsgId(long consumerID, long sequenceID, int cmid, bool needAck)
		{
			this.sequenceID = sequenceID;
			this.consumerID = consumerID;
			this.cmid = cmid;
			this.needAck = needAck;
		}

		public long ConsumerID
		{
			get
			{
				return consumerID;
			}
		}

		public long SequenceID
		{
			get
			{
				return sequenceID;
			}
		}

		public int CmID
		{
			get
			{
				return cmid;
			}
		}

		public bool NeedAck
		{
			get
			{
				return needAck;
			}
		}

		public override Int32 GetHashCode()
		{
			// Combines the low and high 32 bits of sequenceID with cmid. For example, sequenceID 5
			// and cmid 2 give 5*39*39 + 0*39 + 2 = 7607. Integer overflow wraps silently.
			return (Int32)this.sequenceID * 39 * 39 + (Int32)(this.sequenceID >> 32) * 39 + this.cmid;
		}

		public override bool Equals(Object o)
		{
			if (!(o is MsgId))
			{
				return false;
			}
			else if (this.sequenceID != ((MsgId)o).SequenceID ||
					 this.cmid != ((MsgId)o).CmID)
			{
				return false;
			}

			return true;
		}

		private long consumerID = 0;
		private long sequenceID = 0;
		private int cmid = 0;
		private bool needAck = true;

		/// <summary>
		/// Extra per-message value left null by the constructor and read or set only from outside
		/// this class.
		/// </summary>
		internal Object xid = null;
	}
}
