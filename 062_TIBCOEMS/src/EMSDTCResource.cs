using System;

namespace TIBCO.EMS
{
	/// <summary>
	/// The XA resource of an EMSDTCSession as the DTC enlistment drives it: every call goes to the
	/// session's XAResource, which talks to the server.
	/// </summary>
	internal class EMSDTCResource
	{
		internal EMSDTCSession dtcSession = null;
		private XAResource _xaResource = null;

		internal EMSDTCResource(EMSDTCSession session)
		{
			dtcSession = session;
			_xaResource = session.GetXAResource();
		}

		internal void start(EMSXid xid, int flags)
		{
			_xaResource.start(xid, flags);
		}

		internal void end(EMSXid xid, int flags)
		{
			_xaResource.end(xid, flags);
		}

		/// <summary>
		/// The DTC recovery information is kept with the xid before the branch is prepared, so that
		/// recovery can hand it back for reenlistment.
		/// </summary>
		internal int prepare(EMSXid xid, byte[] recoveryInfo, int recoveryInfoLength)
		{
			xid.setRecoveryData(recoveryInfo, recoveryInfoLength);
			return _xaResource.prepare(xid);
		}

		internal void commit(EMSXid xid, bool onePhase)
		{
			_xaResource.commit(xid, onePhase);
		}

		internal void rollback(EMSXid xid)
		{
			_xaResource.rollback(xid);
		}

		internal EMSXid[] recover(int flags)
		{
			return _xaResource.recover(flags);
		}
	}
}
