namespace Pellabex.Quaneno
{
	/// <summary>
	/// Shop item types with explicit values: Gems 0, Gold 1, Tactic 2, Capsule 3, Offer 4.
	/// </summary>
	public enum ShopItemType
	{
		Tactic = 2,
		Capsule,
		Gems = 0,
		Gold,
		Offer = 4
	}
}
