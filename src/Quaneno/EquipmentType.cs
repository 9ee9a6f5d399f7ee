namespace Pellabex.Quaneno
{
	/// <summary>
	/// Equipment slots; the int value is the equipment type id of SMEquipment.Type.
	/// </summary>
	public enum EquipmentType
	{
		Head = 0,
		Armor = 1,
		Weapon = 2
	}
}
