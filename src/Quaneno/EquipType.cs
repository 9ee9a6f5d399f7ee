namespace Pellabex.Quaneno
{
	/// <summary>
	/// Equipment type ids as plain ints, the values FighterEquipmentItem.EquipmentType holds
	/// (same order as EquipmentType).
	/// </summary>
	public class EquipType
	{
		public const int Hat = 0;
		public const int Armor = 1;
		public const int Weapon = 2;
	}
}
