using System.Net.Security;
using System.Security;
using System.Security.Authentication;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace Evtavan
{
	public class SecureClientConfig
	{
		/// <summary>
		/// The name the server certificate must match; it is passed to AuthenticateAsClient.
		/// </summary>
		public string targetHost = string.Empty;

		/// <summary>
		/// When null, Connection accepts only certificates with no policy errors.
		/// </summary>
		public RemoteCertificateValidationCallback remoteCertificateValidationCallback;

		// Certificate is a PKCS, but can contain certificate and private key.
		public byte[] certificate;
		public string password = string.Empty;

	}
}
