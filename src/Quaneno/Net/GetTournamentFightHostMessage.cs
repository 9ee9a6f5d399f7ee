/*
 * Serializable payload holding a host name string and an integer port.
 */
using System;

namespace Pellabex.Quaneno.Net
{
	[Serializable]
	public class GetTournamentFightHostMessage
	{
		public string host;
		public int port;
	}
}
