using System;
using System.Runtime;

namespace TIBCO.EMS
{

/// XAConnection maintains Connection capabilities and provides the
/// additional capability of interaction with transaction management entities
/// using two phase commit

public class XAConnection : Connection
{

	// ------------------------------------------------------------------------
	// Methods
	// ------------------------------------------------------------------------

	internal XAConnection (CFImpl factory, String urlString,
			String clientID, String userName, String password,
			System.Collections.Hashtable properties)
		:base(factory, urlString, clientID, userName, password, properties)
	{
	}

	// Create XA Session
	internal XASession CreateXASession()
	{
		// The session is always transacted; the cast assumes the connection's session factory
		// returns an XASession when the last argument is true.
		XASession xasess = (XASession) _CreateSession (0, true,
			SessionMode.SessionTransacted, true);
		// A null result is turned into an EMSException so callers never receive a null session.
		if (xasess == null)
			throw new EMSException ("Failed to create XA session");
		return xasess;
	}
}

} // TIBCO.EMS
