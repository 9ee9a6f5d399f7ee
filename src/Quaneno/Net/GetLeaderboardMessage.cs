/*
 * Serializable leaderboard payload: an offset, arrays of user and guild entries, and userGuildId.
 */
using System;


namespace Pellabex.Quaneno.Net
{
	[Serializable]
	public class GetLeaderboardMessage
	{
		public int offset;

		public LeaderboardUserData[] users;

		public LeaderboardGuildData[] guilds;

		public int userGuildId;
	}
}
