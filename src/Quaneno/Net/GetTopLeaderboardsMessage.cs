using System;

namespace Pellabex.Quaneno.Net
{
	/// <summary>
	/// One leaderboard row for a user, with that user's guild badge ids and dye overrides.
	/// </summary>
	[Serializable]
	public class LeaderboardUserData
	{
		public string name;
		public int id;

		public int rank;
		public int elo;
		public int victories;
		public int loses;
		public int draws;
		public string guildName; // user's guild name

		//user's guild badge
		public int badgeBackground;
		public int badgeForeground;
		
		//user's guild badge color overrides
		public int badgeBackgroundDye0;
		public int badgeBackgroundDye1;
		public int badgeForegroundDye;

		public int rankPoints;
	}
	/// <summary>
	/// One leaderboard row for a guild.
	/// </summary>
	[Serializable]
	public class LeaderboardGuildData
	{
		public int id;
		public string name;
		public string description;

		//guild badge
		public int badgeBackground;
		public int badgeForeground;
		
		//guild badge color overrides
		public int badgeBackgroundDye0;
		public int badgeBackgroundDye1;
		public int badgeForegroundDye;

		public int rank;
		public int userCount;

		public int elo;
	}
	/// <summary>
	/// offset is where this page starts, so a row's position is offset plus its index.
	/// </summary>
	[Serializable]
	public class GetTopWorldLeaderboardMessage
	{
		/** starting point for the user to be selected*/
		public int offset;
		/** this will never return null */
		public LeaderboardUserData[] users;
	}
	[Serializable]
	public class GetTopRegionLeaderboardMessage
	{
		/** starting point for the user to be selected*/
		public int offset;
		/** this will never return null */
		public LeaderboardUserData[] users;
	}
	[Serializable]
	public class GetLeagueLeaderboardMessage
	{
		/** starting point for the user to be selected*/
		public int offset;
		/** this will never return null */
		public LeaderboardUserData[] rankUsers;
	}
	/// <summary>
	/// Compare userGuildId with each guild's id to find and mark the client's own guild; -1 means
	/// the user has no guild.
	/// </summary>
	[Serializable]
	public class GetTopGuildLeaderboardMessage
	{
		/** starting point for the guild to be selected*/
		public int offset;

		/** this will never return null */
		public LeaderboardGuildData[] guilds;

		/** if the client has a guild, this is its id, otherwise -1; 
		Should be used to compare here it needs to be marked with position*/
		public int userGuildId;
	}
	[Serializable]
	public class GetHallOfFameMessage
	{
		/** starting point for the user to be selected*/
		public int offset;
		/** this will never return null */
		public LeaderboardUserData[] users;
	}
}
