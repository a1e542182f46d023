/*
 * Holds two certificate callbacks a caller supplies for SSL LDAP lookups; each setter only stores
 * its delegate in an internal field, and both stay null until set.
 */
using System.DirectoryServices;
using System.DirectoryServices.Protocols;

namespace TIBCO.EMS
{
    public class LdapLookupSSLParams
    {
        // internal variables
    	internal System.DirectoryServices.Protocols.QueryClientCertificateCallback _queryClientCertCb = null;
    	internal System.DirectoryServices.Protocols.VerifyServerCertificateCallback _serverVerifyCertCb = null;

        public  LdapLookupSSLParams()
        {
        }

		public void SetSSLQueryClientCertificateCallback(
			QueryClientCertificateCallback cb)
		{
			_queryClientCertCb = cb;
		}

		public void SetSSLVerifyServerCertificateCallback(
			VerifyServerCertificateCallback cb)
		{
			_serverVerifyCertCb = cb;
		}
    }
}
