/*
 * A Connection whose sessions are created as QueueSession objects. Construction is passed to the
 * base class unchanged.
 */
using System;
using System.Collections;

namespace TIBCO.EMS
{
	/// <include file="web/nf4/TIBCO.EMS_APIReference.Overview.TIBCO_EMS_API.Classes.QueueConnection.xml" path='Class/Docs/*' />
	public class QueueConnection : Connection 
	{
		internal QueueConnection(CFImpl factory, String urlString, String clientID, String userName, String password, Hashtable properties)
			: base(factory, urlString, clientID, userName, password, properties)
		{
		}
		
		/// <include file="web/nf4/TIBCO.EMS_APIReference.Overview.TIBCO_EMS_API.Classes.QueueConnection.CreateQueueSession__System.Boolean__System.Int32.xml" path='Method[@name="CreateQueueSession"]/Description/*' />
		public virtual QueueSession CreateQueueSession(bool transacted, int acknowledgeMode)
		{
			// The int mode is cast to SessionMode without range checking, so any int value passes
			// through to the overload below.
			return CreateQueueSession(transacted, (SessionMode) acknowledgeMode);
		}
		
		/// <include file="web/nf4/TIBCO.EMS_APIReference.Overview.TIBCO_EMS_API.Classes.QueueConnection.CreateQueueSession__System.Boolean__System.Int32_2.xml" path='Method[@name="CreateQueueSession"]/Description/*' />
		public virtual QueueSession CreateQueueSession(bool transacted, SessionMode acknowledgeMode)
		{
			// The base class builds the session, and a null result is turned into an EMSException
			// rather than being returned.
			QueueSession qsession = (QueueSession) _CreateSession(1, transacted, acknowledgeMode);
			if (qsession == null)
			{
				throw new EMSException("Failed to create queue session");
			}
			return qsession;
		}
	}
}
