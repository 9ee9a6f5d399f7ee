/*
 * Client options: realTime sets socket NoDelay, and a non-null secureConfig makes Client build a
 * secure Connection.
 */
namespace Evtavan
{
	public class ClientConfig
	{
		public bool realTime;

		public SecureClientConfig secureConfig;
	}
}
