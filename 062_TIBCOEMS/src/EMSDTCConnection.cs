/*
 * An XA connection that, when constructed, opens a transacted session, uses it to recover and
 * re-enlist pending DTC transactions, then closes it; the same kind of session is handed out by
 * CreateEMSDTCSession.
 */
using System;
using System.Collections;
using TIBCO.EMS;


namespace TIBCO.EMS
{
	/// <summary>
	/// Connection class to create the EMSLocalTransaction object.
	/// </summary>
	public class EMSDTCConnection:XAConnection
	{
		internal String _uniqueSessionName = null;

		internal EMSDTCConnection(CFImpl factory, 
			string urlString, 
			string clientID,
			string userName,
			string password,
			Hashtable properties):base(factory, urlString, clientID, userName, password, properties)	
		{
			// Runs after the base constructor, so a recovery failure makes the constructor itself
			// throw an EMSException.
			recoverEMSDTCTransactions();
		}

		internal void recoverEMSDTCTransactions()
		{
			try
			{
				EMSDTCSession session = CreateEMSDTCSession();
				EMSResourceEnlistment enlistmentObject = session.createEnlistmentObject();
				enlistmentObject.RecoverAndReenlist();
				session.Close();
			}catch(Exception e)
			{
				// Only the inner message text is kept in the new exception.
				throw new EMSException("failed to recover dtc transactions " + e.Message);
			}
		}
		
		public EMSDTCSession CreateEMSDTCSession()
		{
			// Asks the base for a transacted session and casts it; a null result is thrown as
			// EMSException rather than returned.
			EMSDTCSession theSession = (EMSDTCSession)_CreateSession(0, true, 
				SessionMode.SessionTransacted, true);
			if (theSession == null)
				throw new EMSException("Failed to create EMSDTCSession");

			return theSession;
		}	
	}
}
