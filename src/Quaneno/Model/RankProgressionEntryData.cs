using System;
using System.Collections.Generic;
using UnityEngine;

namespace Pellabex.Quaneno.Model
{
	/// <summary>
	/// One row of the rank progression list. The row's info requests are passed on to whoever
	/// listens here (the leaderboard controller).
	/// </summary>
	public class RankProgressionEntryData
	{
		public event Action<GameObject, TacticCard> RequestTacticInfo;
		public event Action<FighterEquipmentItem> RequestEquipmentInfo;

		public RankProgressionEntryData(int index, SMRank smRank, int userRank, List<SMTactic> unlockedTactics, bool newRank)
		{
			Index = index;
			SmRank = smRank;
			UserRank = userRank;
			UnlockedTactics = unlockedTactics;
			NewRank = newRank;
			// As in LeaderboardEntryData, the row of the player's current rank is theirs; userRank
			// (the rank before a rank-up) only sets which rows show as reached.
			IsUserEntry = smRank.Rank == Global.User.Fighter.Rank;
		}

		public int Index { get; private set; }
		public SMRank SmRank { get; private set; }
		public int UserRank { get; private set; }
		public List<SMTactic> UnlockedTactics { get; private set; }
		public bool NewRank { get; private set; }
		public bool IsUserEntry { get; private set; }

		public void OnRequestTacticInfo(GameObject source, TacticCard tacticCard)
		{
			if (RequestTacticInfo != null)
				RequestTacticInfo(source, tacticCard);
		}

		public void OnRequestEquipmentInfo(FighterEquipmentItem equipmentItem)
		{
			if (RequestEquipmentInfo != null)
				RequestEquipmentInfo(equipmentItem);
		}
	}
}
