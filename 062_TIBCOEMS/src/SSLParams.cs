using System;
using System.Collections;
using System.Security.Cryptography;
using TIBCO.EMS;
using System.Security.Cryptography.X509Certificates;
using System.IO;
using System.Security;

namespace TIBCO.EMS 
{
	/// <summary>
	/// Bundles the SSL settings for a connection in public fields. EMSSSLFileStoreInfo fills
	/// identity_data, _securePassword, trusted and storeInfo.
	/// </summary>
	class SSLParams 
	{
		public System.IO.StreamWriter tracer; 
		public ArrayList trusted;
		public String target_hostname;
		public bool auth_only;
		public SSLCI identity_data;
		public SecureString _securePassword;
		public EMSSSLHostNameVerifier verifier;
		public EMSSSLStoreType storeType;
		public Object storeInfo;

		/// <summary>
		/// Constructor
		/// </summary>
		public SSLParams() 
		{
			tracer = null;   
			trusted = null;
			target_hostname = null;
			auth_only = false;
			identity_data = null;
			verifier = null;
            // Defaults to the system store type until a caller sets another one.
            storeType = EMSSSLStoreType.EMSSSL_STORE_TYPE_SYSTEM;
			// EMSSSLFileStoreInfo.initializeFromEnvironment sets this to itself. _securePassword
			// is not set here, so it stays null until that method fills it.
			storeInfo = null;
		}

		/// <summary>
		/// Shows only auth_only and the identity data. The password and trusted list are left out
		/// of the text.
		/// </summary>
		public override String ToString() 
		{
			String result;

			result = "[SSLParams: auth_only=" + auth_only;

			if( null != identity_data && null != identity_data.data) {
				result += " identity=" + identity_data.data;
			}

			result += "]";

			return result;
		}
	}
}
