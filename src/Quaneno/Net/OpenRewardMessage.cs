using System;

namespace Pellabex.Quaneno.Net
{
	/// <summary>
	/// Result of opening a reward. The balance fields leave out the training reward, while
	/// hardCurrencyCost includes it.
	/// </summary>
	[Serializable]
	public class OpenRewardMessage
	{
		public int rewardSoftCurrency; //raw reward increment
		public int rewardHardCurrency; //raw reward increment
		public int softCurrency; //total balance of soft currency after opening. Without training reward
		public int hardCurrency; //total balance of hard currency after opening. Without training reward
		public int hardCurrencyCost; //the total amount of hard currency spent in the reward (includes training reward)
		public FighterRewardTacticData[] tactics;
		public FighterRewardEquipmentData[] equipments;
		public FighterRewardDyeData[] dyes;
		public FighterRewardEmoteData[] emotes;
		public bool hasTrainingReward; //indicates the reward has a training reward
		public FighterRewardData trainingReward; //the training reward data, will be null in case the reward is not training

		/// <summary>
		/// The base soft currency plus each item's softCurrency; null arrays add nothing. For
		/// example, 100 base plus equipment 20 plus dye 5 gives 125.
		/// </summary>
		public int TotalSoftCurrencyIncrement
		{
			get
			{
				int increment = rewardSoftCurrency;

				if (equipments != null)
				{
					foreach (var equipment in equipments)
					{
						increment += equipment.softCurrency;
					}
				}

				if (dyes != null)
				{
					foreach (var dye in dyes)
					{
						increment += dye.softCurrency;
					}
				}

				if (emotes != null)
				{
					foreach (var emote in emotes)
					{
						increment += emote.softCurrency;
					}
				}

				return increment;
			}
		}

		/// <summary>
		/// Works the same way with the hard currency fields. It sums increments only and does not
		/// include hardCurrencyCost.
		/// </summary>
		public int TotalHardCurrencyIncrement
		{
			get
			{
				int increment = rewardHardCurrency;

				if (equipments != null)
				{
					foreach (var equipment in equipments)
					{
						increment += equipment.hardCurrency;
					}
				}

				if (dyes != null)
				{
					foreach (var dye in dyes)
					{
						increment += dye.hardCurrency;
					}
				}

				if (emotes != null)
				{
					foreach (var emote in emotes)
					{
						increment += emote.hardCurrency;
					}
				}

				return increment;
			}
		}
	}
}
