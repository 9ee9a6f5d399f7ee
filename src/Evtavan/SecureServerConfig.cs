using System.Net.Security;
using System.Security;
using System.Security.Authentication;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace Evtavan
{
	public class SecureServerConfig
	{
		// Certificate is a PKCS, but can contain certificate and private key.
		public byte[] certificate;
		public string password = string.Empty;

		/// <summary>
		/// When false, the validation callback also accepts clients that present no certificate.
		/// </summary>
		public bool clientCertificateRequired;

	}
}
