using System;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace TIBCO.EMS
{
	/// <include file="web/nf4/TIBCO.EMS_APIReference.Overview.TIBCO_EMS_API.Classes.LdapLookupConsts.xml" path='Class/Docs/*' />
	public abstract class LdapLookupConsts
	{	
		////////////////////////////////
		// LDAP lookup environment properties
		//
		
		/// <include file="web/nf4/TIBCO.EMS_APIReference.Overview.TIBCO_EMS_API.Classes.LdapLookupConsts.LDAP_SERVER_URL.xml" path='Field[@name="LDAP_SERVER_URL"]/Description/*' />
		public const System.String LDAP_SERVER_URL = "TIBCO.EMS.ldap_server_url";
		
		/// <include file="web/nf4/TIBCO.EMS_APIReference.Overview.TIBCO_EMS_API.Classes.LdapLookupConsts.LDAP_BASE_DN.xml" path='Field[@name="LDAP_BASE_DN"]/Description/*' />
		public const System.String LDAP_BASE_DN = "TIBCO.EMS.ldap_base_dn";
		
		/// <include file="web/nf4/TIBCO.EMS_APIReference.Overview.TIBCO_EMS_API.Classes.LdapLookupConsts.LDAP_PRINCIPAL.xml" path='Field[@name="LDAP_PRINCIPAL"]/Description/*' />
		public const System.String LDAP_PRINCIPAL = "TIBCO.EMS.ldap_principal";
		
		/// <include file="web/nf4/TIBCO.EMS_APIReference.Overview.TIBCO_EMS_API.Classes.LdapLookupConsts.LDAP_CREDENTIAL.xml" path='Field[@name="LDAP_CREDENTIAL"]/Description/*' />
		public const System.String LDAP_CREDENTIAL = "TIBCO.EMS.ldap_credential";
		
		/// <include file="web/nf4/TIBCO.EMS_APIReference.Overview.TIBCO_EMS_API.Classes.LdapLookupConsts.LDAP_SEARCH_SCOPE.xml" path='Field[@name="LDAP_SEARCH_SCOPE"]/Description/*' />
		public const System.String LDAP_SEARCH_SCOPE = "TIBCO.EMS.ldap_search_scope";
		
		/// <include file="web/nf4/TIBCO.EMS_APIReference.Overview.TIBCO_EMS_API.Classes.LdapLookupConsts.LDAP_CONN_TYPE.xml" path='Field[@name="LDAP_CONN_TYPE"]/Description/*' />
		public const System.String LDAP_CONN_TYPE = "TIBCO.EMS.ldap_conn_type";
		
		/// <include file="web/nf4/TIBCO.EMS_APIReference.Overview.TIBCO_EMS_API.Classes.LdapLookupConsts.LDAP_CERT_NAME.xml" path='Field[@name="LDAP_CERT_NAME"]/Description/*' />
		public const System.String LDAP_CERT_NAME = "TIBCO.EMS.ldap_cert_name";
		
		/// <include file="web/nf4/TIBCO.EMS_APIReference.Overview.TIBCO_EMS_API.Classes.LdapLookupConsts.LDAP_CERT_STORE_NAME.xml" path='Field[@name="LDAP_CERT_STORE_NAME"]/Description/*' />
		public const System.String LDAP_CERT_STORE_NAME = "TIBCO.EMS.ldap_cert_store_name";

		/// <include file="web/nf4/TIBCO.EMS_APIReference.Overview.TIBCO_EMS_API.Classes.LdapLookupConsts.LDAP_CERT_STORE_LOCATION.xml" path='Field[@name="LDAP_CERT_STORE_LOCATION"]/Description/*' />
		public const System.String LDAP_CERT_STORE_LOCATION = "TIBCO.EMS.ldap_cert_store_location";
		
		/// <include file="web/nf4/TIBCO.EMS_APIReference.Overview.TIBCO_EMS_API.Classes.LdapLookupConsts.LDAP_SSL_PARAMS.xml" path='Field[@name="LDAP_SSL_PARAMS"]/Description/*' />
		public const System.String LDAP_SSL_PARAMS = "TIBCO.EMS.ldap_ssl_params";
		
		/// <include file="web/nf4/TIBCO.EMS_APIReference.Overview.TIBCO_EMS_API.Classes.LdapLookupConsts.LDAP_AUTH_TYPE.xml" path='Field[@name="LDAP_AUTH_TYPE"]/Description/*' />
		public const System.String LDAP_AUTH_TYPE = "TIBCO.EMS.ldap_auth_type";
		
		/// <include file="web/nf4/TIBCO.EMS_APIReference.Overview.TIBCO_EMS_API.Classes.LdapLookupConsts.LDAP_PROTOCOL_VERSION.xml" path='Field[@name="LDAP_PROTOCOL_VERSION"]/Description/*' />
		public const System.String LDAP_PROTOCOL_VERSION = "TIBCO.EMS.ldap_protocol_version";
		
		
	}
}
