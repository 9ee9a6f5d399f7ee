/*
 * Serializable payload holding a token string together with a host name and integer port.
 */
using System;

namespace Pellabex.Quaneno.Net
{
	[Serializable]
	public class MatchFoundMessage
	{
		public string token;
		public string host;
		public int port;
	}
}
