/*
 * Serializable payload whose only field is an array of guild data records.
 */
using System;

namespace Pellabex.Quaneno.Net
{
	[Serializable]
	public class GetGuildsMessage
	{
		public GuildData[] guilds;
	}
}
