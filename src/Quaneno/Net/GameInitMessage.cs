/*
 * Serializable payload with user, guild, rewards, a server UTC date string, a recovery flag,
 * groups and overrides.
 */
using System;

namespace Pellabex.Quaneno.Net
{
	[Serializable]
	public class GameInitMessage
	{
		public UserData user;
		public GuildData guild;
		public FighterRewardData[] rewards;
		public string serverUTCDate;
		public bool recovered;
		public string groups;
		public OverrideData[] overrides;
	}
}
