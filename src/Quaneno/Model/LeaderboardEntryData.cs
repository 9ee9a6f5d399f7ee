/*
 * Describes one leaderboard row: its Index and Offset, plus at most one payload (a user, a guild,
 * or a rank with its unlocked tactics) chosen by the constructor, while the others stay null.
 */
using System;
using Pellabex.Quaneno.Model;
using Pellabex.Quaneno.Net;

namespace Pellabex.Quaneno.Model
{
	public class LeaderboardEntryData
	{
		public LeaderboardEntryData(int index, int offset)
		{
			Index = index;
			Offset = offset;
		}

		public LeaderboardEntryData(int index, int offset, LeaderboardUserData userData) : this(index, offset)
		{
			UserData = userData;
			IsUserEntry = userData.id == Global.User.Id;
		}

		public LeaderboardEntryData(int index, int offset, LeaderboardGuildData guildData, bool isUserGuild) : this(index, offset)
		{
			IsUserEntry = isUserGuild;
			GuildData = guildData;
		}

		public LeaderboardEntryData(int index, int offset, SMRank smRank, System.Collections.Generic.List<SMTactic> unlockedTactics) : this(index, offset)
		{
			IsUserEntry = smRank.Rank == Global.User.Fighter.Rank;
			SmRank = smRank;
			UnlockedTactics = unlockedTactics;
		}

		public int Index
		{
			get;
			private set;
		}

		public int Offset
		{
			get;
			private set;
		}

		public LeaderboardUserData UserData
		{
			get;
			private set;
		}

		public LeaderboardGuildData GuildData
		{
			get;
			private set;
		}

		/// <summary>
		/// Marks the local player's row. User rows compare ids with Global.User, guild rows take
		/// the caller's flag, and rank rows compare against the player fighter's current rank.
		/// </summary>
		public bool IsUserEntry
		{
			get;
			private set;
		}

		public SMRank SmRank
		{
			get;
			private set;
		}

		public System.Collections.Generic.List<SMTactic> UnlockedTactics
		{
			get;
			private set;
		}
	}
}
