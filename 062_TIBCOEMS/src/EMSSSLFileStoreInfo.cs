/*
 * Holds the SSL settings a client supplies through public setters: a client identity given as a
 * file path, raw bytes or a certificate, a password kept in a SecureString, and trusted
 * certificates given as file paths or certificate objects. Trusted certificates are kept as an
 * ArrayList in _properties under one key. initializeFromEnvironment is then called with an
 * SSLParams and copies everything into it, loading certificates from files or bytes on the way.
 * Setters therefore have to run before initializeFromEnvironment, since later changes are not
 * pushed into an SSLParams that was already filled.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Security.Cryptography.X509Certificates;
using System.IO;
using System.Security;

namespace TIBCO.EMS
{
	/// <include file="web/nf4/TIBCO.EMS_APIReference.Overview.TIBCO_EMS_API.Classes.EMSSSLFileStoreInfo.xml" path='Class/Docs/*' />
	public class EMSSSLFileStoreInfo
	{
		/// <summary>
		/// Path of a client identity file. initializeFromEnvironment checks it first, so it takes
		/// precedence over both _clientCert and _clientIdentityBytes.
		/// </summary>
		internal String _clientIdentity = null;
		/// <summary>
		/// Raw identity data. The internal SetSSLClientIdentity sets it together with
		/// _clientIdentityBytesEncoding and accepts only the codes 1 and 64.
		/// </summary>
		internal byte[] _clientIdentityBytes;
		internal int _clientIdentityBytesEncoding;
		/// <summary>
		/// The constructor creates this as an empty SecureString. SetSSLPassword refills that
		/// instance in place, while setSecureStringPassword replaces it.
		/// </summary>
		internal SecureString _secureStringPassword = null;
		/// <summary>
		/// Only the trusted-certificate list is stored here. Its entries mix path strings and
		/// X509Certificate objects.
		/// </summary>
		internal Hashtable _properties = null;
		/// <summary>
		/// Set directly by the certificate setter, or filled by initializeFromEnvironment with the
		/// certificate it builds from _clientIdentityBytes.
		/// </summary>
		internal X509Certificate _clientCert = null;

		
		/// <summary>
		/// Builds p.identity_data from the first identity source present (file path, then
		/// certificate, then bytes), copies the password, and turns trusted entries into
		/// certificates in a new p.trusted list. Failures surface as ConfigurationException.
		/// Because p is filled step by step, a throw partway leaves p partly filled.
		/// </summary>
		internal void initializeFromEnvironment(Hashtable env, SSLParams p)
		{
			p.storeInfo = this;
				if (null != _clientIdentity)
				{
					// The encoding is derived from the file name, and only the two codes checked
					// below are accepted.
					int cidEncoding = EMSSSL.encodingFromFilename(_clientIdentity);

					if (64 != cidEncoding && 256 != cidEncoding)
						throw new ConfigurationException("Only pkcs12 or pfx encoding supported for client identity");

					p.identity_data = new SSLCI(_clientIdentity, 64);
				}
				else if (null != _clientCert)
				{
					p.identity_data = new SSLCI(_clientCert, 0);
				}
				else if (null != _clientIdentityBytes)
				{
					// With code 1 the bytes are loaded without a password. Caching the result in
					// _clientCert means a later call takes the certificate branch above instead of
					// loading the bytes again.
					if (_clientIdentityBytesEncoding == 1)
					{
						X509Certificate2 cert2 = new X509Certificate2(_clientIdentityBytes);
						p.identity_data = new SSLCI(cert2, 0);
						_clientCert = cert2;
					}
					else if (_clientIdentityBytesEncoding == 64)
					{
						X509Certificate2 cert = null;
						try
						{
							// Any load failure here, such as a wrong password or malformed data,
							// is rethrown as a ConfigurationException that carries only the
							// original message.
							cert = new X509Certificate2(_clientIdentityBytes, _secureStringPassword);
						}
						catch (Exception ce)
						{
							throw new ConfigurationException(ce.Message);
						}
						p.identity_data = new SSLCI(cert, 0);
						_clientCert = cert;
					}
				}
				// The password is copied whichever identity source was used, including none.
				p._securePassword = _secureStringPassword;
			// A client identity file requires a password
				if (_clientIdentity != null && _secureStringPassword.Length == 0)
				{
					// Only a file-path identity requires a non-empty password. This check runs
					// after identity_data was already set on p.
					throw new ConfigurationException("_password cannot be null when clientIdentity is specified");
				}
				// Handle trusted certs
				ArrayList trustedList = null;
				// The list is null when no trusted certificate was ever added. In that case
				// p.trusted is left as it was.
				trustedList = (ArrayList)_properties["TIBCO.EMS.ssl.trusted_certs"];
				if (trustedList != null)
				{
					p.trusted = new ArrayList();
					IEnumerator trustedIter = trustedList.GetEnumerator();
					while (trustedIter.MoveNext())
					{
						Object tcert = trustedIter.Current;
						if (tcert is string)
						{
							try
							{
								// A string entry is treated as a certificate file path. A load
								// failure names that path in the exception.
								X509Certificate2 cert2 = new X509Certificate2((String)tcert);
								p.trusted.Add(cert2);
							}
							catch (Exception ce)
							{
								throw new ConfigurationException("Unable to read trusted cert from file = "+(string)tcert + " error = "+ce.Message);
							}
						}
						else if (tcert is X509Certificate)
						{
							// Entries that are neither a string nor an X509Certificate are
							// skipped. The public setters only ever add these two types.
							p.trusted.Add((X509Certificate)tcert);
						}
					}
				}
		}

		/// <summary>
		/// Creates the list on the first add, so an empty store has no list under the key at all.
		/// </summary>
		private void _AddTrustedCertificate(Object cert)
		{
            ArrayList list = (ArrayList)_properties["TIBCO.EMS.ssl.trusted_certs"];

			if (list == null)
			{
				list = new ArrayList();
				list.Add(cert);
				_properties.Add("TIBCO.EMS.ssl.trusted_certs", list);
			}
			else
			{
				list.Add(cert);
			}
		}


		internal void setSecureStringPassword(SecureString _securePassword)
		{
			// The old SecureString is cleared before the reference is swapped, so any other holder
			// of the old instance sees it emptied.
			this._secureStringPassword.Clear();
			this._secureStringPassword = _securePassword;
		}

		internal SecureString getSecureStringPassword()
		{
			return this._secureStringPassword;
		}

		/// <summary>
		/// Constructor
		/// </summary>
        public EMSSSLFileStoreInfo()
		{
			// Both fields start non-null, which later code relies on, for example
			// _secureStringPassword.Length and the _properties lookups.
			this._properties = new Hashtable();
			this._secureStringPassword = new SecureString();
		}

		/// <include file="web/nf4/TIBCO.EMS_APIReference.Overview.TIBCO_EMS_API.Classes.EMSSSLFileStoreInfo.SetSSLClientIdentity__System.String.xml" path='Method[@name="SetSSLClientIdentity"]/Description/*' />
		public void SetSSLClientIdentity(String clientIdentity)
		{
			if (null == clientIdentity)
				throw new System.ArgumentException("client identity cannot be null");
			// Only null is rejected here. The file itself is not read until
			// initializeFromEnvironment.
			_clientIdentity = clientIdentity;
		}

		
		internal void SetSSLClientIdentity(byte[] clientIdentity, int encoding)
		{
			if (null == clientIdentity)
				throw new System.ArgumentException("client identity cannot be null");

			// Only the codes 1 and 64 are accepted, matching the two branches
			// initializeFromEnvironment handles for bytes.
			if (encoding != 1 && encoding != 64)
				throw new System.ArgumentException("unsupported encoding " + encoding);

			_clientIdentityBytes = clientIdentity;
			_clientIdentityBytesEncoding = encoding;
		}
		
		/// <include file="web/nf4/TIBCO.EMS_APIReference.Overview.TIBCO_EMS_API.Classes.EMSSSLFileStoreInfo.SetSSLPassword__System.String.xml" path='Method[@name="SetSSLPassword"]/Description/*' />
		public void SetSSLPassword(char[] password)
		{
			if (null == password)
				throw new System.ArgumentException("password cannot be null");
			// Secure String
			_secureStringPassword.Clear();
			for (int strindex = 0; strindex < password.Length; strindex++)
				_secureStringPassword.AppendChar(password[strindex]);
				// After copying, the caller's char array is zeroed, so its buffer no longer holds
				// the password. An empty array leaves the stored password empty.
				Array.Clear(password, 0, password.Length);
		}

		/// <include file="web/nf4/TIBCO.EMS_APIReference.Overview.TIBCO_EMS_API.Classes.EMSSSLFileStoreInfo.SetSSLClientIdentity__System.Object.xml" path='Method[@name="SetSSLClientIdentity"]/Description/*' />
		public void SetSSLClientIdentity(System.Security.Cryptography.X509Certificates.X509Certificate cert)
		{
			if (null == cert)
				throw new System.ArgumentException("client identity certificate cannot be null");
			_clientCert = cert;
		}

		/// <include file="web/nf4/TIBCO.EMS_APIReference.Overview.TIBCO_EMS_API.Classes.EMSSSLFileStoreInfo.SetSSLTrustedCertificate__System.IO.FileStream.xml" path='Method[@name="SetSSLTrustedCertificate"]/Description/*' />
		public void SetSSLTrustedCertificate(String certificate)
		{
			if (null == certificate)
				throw new System.ArgumentException("trusted certificate file cannot be null");
			// The path is stored as given and only loaded as a file in initializeFromEnvironment.
			_AddTrustedCertificate(certificate);
		}

		/// <include file="web/nf4/TIBCO.EMS_APIReference.Overview.TIBCO_EMS_API.Classes.EMSSSLFileStoreInfo.SetSSLTrustedCertificate__System.Object.xml" path='Method[@name="SetSSLTrustedCertificate"]/Description/*' />
		public void SetSSLTrustedCertificate(X509Certificate cert)
		{
			if (null == cert)
				throw new System.ArgumentException("trusted cert cannot be null");
			_AddTrustedCertificate(cert);
		}

		
		/// <include file="web/nf4/TIBCO.EMS_APIReference.Overview.TIBCO_EMS_API.Classes.EMSSSLFileStoreInfo.SetTrustedCerts__System.Object.xml" path='Method[@name="ClearTrustedCerts"]/Description/*' />
		public void ClearTrustedCerts()
		{
			ArrayList list = (ArrayList)_properties["TIBCO.EMS.ssl.trusted_certs"];
			if ( list != null )
			{
				// The list is emptied in place and stays registered under its key, so later adds
				// reuse it.
				list.Clear();  
			}
		}

		/// <include file="web/nf4/TIBCO.EMS_APIReference.Overview.TIBCO_EMS_API.Classes.EMSSSLFileStoreInfo.ToString__.xml" path='Method[@name="ToString"]/Description/*' />
		public override String ToString() 
		{
			// Lists the identity in the order path, bytes, certificate, which differs from the
			// order initializeFromEnvironment uses. Concatenating a byte[] or a SecureString
			// appends its type name, not its contents.
			String str = "{EMSSSLFileStoreInfo: ";

				str += "(ssl_client_identity = ";
				if (null != _clientIdentity)
				{
					str += _clientIdentity;
					str += "), ";
				}
				else if (_clientIdentityBytes != null)
				{
					str += _clientIdentityBytes;
					str += ", ";
					str += "ssl_client_identity_encoding = ";
					str += _clientIdentityBytesEncoding;
					str += "), ";
				}
				else if (_clientCert != null)
				{
					str += "(cert_subj = ";
					str += _clientCert.Subject;
					str += ")), ";
				}
				
				// Covers the case where no identity source is set, so the identity part still
				// reads "null".
				if (_clientIdentity == null && _clientIdentityBytes == null && _clientCert == null)
				{
					str += "null";
					str += "), ";
				}

				str += "(ssl_psswd = ";
				if ((null != _secureStringPassword) & _secureStringPassword.Length > 0)
					str += _secureStringPassword;
				else
					str += "null";
				str += "), ";

				str += "(ssl_trusted = ";
				if (null != _properties)
				{
					ArrayList trusted = (ArrayList)_properties["TIBCO.EMS.ssl.trusted_certs"];
					// A missing list and an empty list both print "null".
					if (null == trusted || ((null != trusted) && trusted.Count == 0))
					{
						str += "null";
						str += ")";
					}
					else
					{
						int tcount = trusted.Count;
						// counter advances even over null entries, so each printed index matches
						// the entry's position. ", " is appended after every entry except the
						// last, e.g. three entries give two separators.
						int counter = 0;
						IEnumerator trustedIter = trusted.GetEnumerator();
						while (trustedIter.MoveNext())
						{
							Object tcert = trustedIter.Current;
							if (tcert != null)
							{
								str += "(trusted[" + counter + "] = ";
								if (tcert is X509Certificate)
									str += ((X509Certificate)tcert).Subject;
								else if (tcert is String)
									str += tcert;
								str += ")";
							}
							counter++;
							if (counter < trusted.Count)
								str += ", ";
						}
						str += ")";
					}
				} 
				else
				{
					str += "null";
					str += ")";
				}

				str += "}";

			return str;
		}
	}

}
