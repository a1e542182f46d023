using System;
using System.Security.Cryptography.X509Certificates;

namespace TIBCO.EMS
{
	/// <summary>
	/// Arguments of the EMSSSLHostNameVerifier callback: the host connected to, the name the
	/// client expects, the common name in the server certificate, and the certificate with its
	/// chain. The callback returns whether the name is acceptable.
	/// </summary>
	public class EMSSSLHostNameVerifierArgs : EventArgs
	{
		private string _connectedHostName = null;
		private string _expectedHostName = null;
		private string _certificateCommonName = null;
		private X509Certificate _certificate = null;
		private X509Chain _chain = null;

		internal EMSSSLHostNameVerifierArgs(string connectedHostName, string expectedHostName,
			string certificateCommonName, X509Certificate certificate, X509Chain chain) : base()
		{
			_connectedHostName = connectedHostName;
			_expectedHostName = expectedHostName;
			_certificateCommonName = certificateCommonName;
			_certificate = certificate;
			_chain = chain;
		}

		public string ConnectedHostName
		{
			get { return _connectedHostName; }
		}

		/// <summary>May be null when no target host name was set.</summary>
		public string ExpectedHostName
		{
			get { return _expectedHostName; }
		}

		public string CertificateCommonName
		{
			get { return _certificateCommonName; }
		}

		public X509Certificate Certificate
		{
			get { return _certificate; }
		}

		public X509Chain Chain
		{
			get { return _chain; }
		}
	}
}
