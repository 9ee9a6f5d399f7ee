/*
 * Read-only shop item view: title, price, amount, purchase cap, item type, XP progress, untyped
 * data payload and image.
 */
using UnityEngine.UI;

namespace Pellabex.Quaneno
{
	public interface IShopItemView
	{
		string Title { get; }
		int Price { get; }
		int Amount { get; }
		
		int MaxPurchases { get; }
		
		ShopItemType ShopItemType { get; }

		int CurrentLevelXP { get; }
		int CurrentLevelMaxXP { get; }

		object Data { get; }

		ShopItemType GetShopItemType();

		Image GetImage();
	}
}
