using System;

namespace Pellabex.Quaneno.Net
{
	/// <summary>
	/// A hard currency pack bought through the app stores. Each store uses its own product id.
	/// </summary>
	[Serializable]
	public class IAPHardCurrencyItemData
	{
		//savegame item id 
		public string id;
		public string name;
		public string description;
		public string image; //the image to show
		public string appStoreId; //product code for apple
		public string googlePlayId; //product code for google
		public int index; //order within a fixed group. This is the group index
		public float usd; //Price in USD
		public int appStoreTier; //appstore tier for localized pricing.
		public int hardCurrency; //reward from the item
	}
	/// <summary>
	/// Soft currency bought with hard currency, not through a store.
	/// </summary>
	[Serializable]
	public class IAPSoftCurrencyItemData
	{
		//savegame item id 
		public string id;
		public string name;
		public string description;
		public string image; //the image to show. Must exist within the assets.
		public int hardCurrencyCost; //cost of the item in hard currency
		public int softCurrency; //reward from the item
	}
	[Serializable]
	public class FighterShopTacticData
	{
		public string id; //code of the tactic
		public int amount; //amount of tactic
	}
	/// <summary>
	/// The daily equipment offer. date holds milliseconds as a string and must be above 0 for a
	/// purchase.
	/// </summary>
	[Serializable]
	public class EquipmentRewardData
	{
		//id of the reward
		public string id;

		//date of the purchase in milliseconds, must be greater than 0 for a purchase to happen
		public string date;

		public bool purchased;
	}

	/// <summary>
	/// The shop catalog, the soft currency pricing values and the daily equipment offer.
	/// </summary>
	[Serializable]
	public class GetShopMessage
{
		
		public IAPHardCurrencyItemData[] iAPHardCurrencyItems; //items avaliable for IAP transactions granting hard currency
		public IAPSoftCurrencyItemData[] iAPSoftCurrencyItems; //items avaliable for IAP transactions granting soft currency
		public FighterShopTacticData[] fighterShopTactics; //tactics that can be bought with hard currency
		public int softCurrencyMinPrice;
		/// <summary>
		/// Used together with softCurrencyMinPrice. The formula is not in this class.
		/// </summary>
		public float softCurrencyConversionRate;
		public EquipmentRewardData shopEquipmentReward; //the new shop process. Gives an equipment reward with the once-a-day date. If the date is greater than 0

	}
}
