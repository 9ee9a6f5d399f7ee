/*
 * Server options: by default the server listens on all IPv4 interfaces with a backlog of 200.
 * realTime sets NoDelay, and a non-null secureConfig selects secure connections.
 */
using System.Net.Security;
using System.Security;
using System.Security.Authentication;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;


namespace Evtavan
{
	public class ServerConfig
	{
		public  int connectionQueueSize = 200;
		public  string ip = "0.0.0.0";
		public int port;                       
		public bool realTime;

		public SecureServerConfig secureConfig;
	}
}
