using System;
using Pellabex.Utils;

namespace Pellabex.Quaneno.Net
{
	/// <summary>
	/// A tactic's level and total xp, plus its slot in the team.
	/// </summary>
	[Serializable]
	public class GetFightFighterTacticData
	{
		//id
		public string id;

		//level
		public int level;

		//total xp
		public int xp;

		//index of the tactic within the user's tactic team
		public int index;
	}
	[Serializable]
	public class GetFightFighterEquipmentData
	{
		//id
		public string id;

		//quality
		public int level;

		//index of the equipment within the user's equipment team
		public int index;
	}
	[Serializable]
	public class GetFightFighterDyeData
	{
		//id
		public string id;
	}
	/// <summary>
	/// A fighter's state as recorded for the fight, so a replay can use the same stats, gear and
	/// dyes.
	/// </summary>
	[Serializable]
	public class GetFightFighterData
	{
		//fighter id
		public int id;

		//type of fighter
		public string classId;

		//color overrides for the fighter
		public string dye0Id;
		public string dye1Id;

		//total xp
		public int xp;

		//current level for the given xp
		public int level;

		//class rank
		public int rank;

		//total rank points
		public int rankPoints;

		//score
		public int elo;

		//victory count
		public int victories;

		//defeat count
		public int loses;


		//draw count
		public int draws;

		//tactics of fighter if any
		public GetFightFighterTacticData[] tactics;

		//equipments of fighter if any
		public GetFightFighterEquipmentData[] equipments;

		//fighter dyes
		public GetFightFighterDyeData[] dyes;
	}
	[Serializable]
	public class GetFightUserData
	{
		//Unique user id
		public int id;

		//User's display name
		public string name;

		//User's fighter
		public GetFightFighterData fighter;

		//tactic frame bindings
		public GetFightFrameTacticData[] tactics;
	}
	/// <summary>
	/// Binds a tactic to a logic frame.
	/// </summary>
	[Serializable]
	public class GetFightFrameTacticData
	{
		//bound frame
		public int frame;

		//tactic id
		public string tacticId;
	}
	/// <summary>
	/// Everything needed to replay a fight: the seed, model and enjin versions and the frame rate
	/// all feed the logic.
	/// </summary>
	[Serializable]
	public class GetFightMessage
	{
		//seed used for logic.
		public int seed;

		//client's static model version to be used on logic.
		public int staticModelVersion;

		//client's enjin version to be used on logic.
		public int enjinVersion;

		//logic's frame per second
		public int frequency;

		//result of the game
		public string result;

		//date this fight took place, this indicates the match initiation
		public string creationDate;

		//user 0 id followed by user 1 id.
		public GetFightUserData[] users;
	}
}
