using System;


namespace Pellabex.Quaneno.Net
{
	/// <summary>
	/// Serializable so the engine's JSON utility can fill these public fields straight from a
	/// server message.
	/// </summary>
	[Serializable]
	public class FightUserInOutMessage
	{
		public int userId;

		//display name
		public string name;

		public int fighterId;
		public string classId;
		public BasicFighterEquipmentData[] equipments;

		public string dye0Id;
		public string dye1Id;

		//if this data is for an observer or a user
		public bool isObserver;
	}
}
