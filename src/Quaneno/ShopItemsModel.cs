using System;
using Pellabex.Quaneno.Net;
using UnityEngine;

namespace Pellabex.Quaneno
{
	/// <summary>
	/// The shop catalogue from the last GetShop reply, kept for the session so the shop opens
	/// without asking the server again.
	/// </summary>
	public class ShopItemsModel
	{
		public FighterShopTacticData[] fighterShopTactics;
		public IAPHardCurrencyItemData[] iAPHardCurrencyItems;
		public IAPSoftCurrencyItemData[] iAPSoftCurrencyItems;
		public int softCurrencyMinPrice;
		public float softCurrencyConversionRate;
		public EquipmentRewardData equipmentReward;

		/// <summary>
		/// The daily equipment crate can be bought again one day after its last purchase (its date
		/// is the purchase time in milliseconds since 1970, UTC).
		/// </summary>
		public DateTime EquipmentRewardUnlockDateTime { get; private set; }

		/// <summary>
		/// The gems that buy an amount of gold. Example: a minimum of 5 and a rate of 0.02 for 1000
		/// gold gives 5 + floor(20) = 25 gems.
		/// </summary>
		public int GetGoldPrice(int amount)
		{
			return softCurrencyMinPrice + (int)Mathf.Floor(amount * softCurrencyConversionRate);
		}

		public bool IsEmpty
		{
			get { return fighterShopTactics == null; }
		}

		public void SetEquipmentRewardData(EquipmentRewardData data)
		{
			equipmentReward = data;

			long milliseconds;
			if (data != null && long.TryParse(data.date, out milliseconds) && milliseconds > 0)
			{
				EquipmentRewardUnlockDateTime = DateTime.SpecifyKind(new DateTime(1970, 1, 1), DateTimeKind.Utc).AddMilliseconds(milliseconds).AddDays(1);
			}
			else
			{
				EquipmentRewardUnlockDateTime = DateTime.MinValue;
			}
		}
	}
}
