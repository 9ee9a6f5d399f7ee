using System.Collections.Generic;
using Pellabex.Quaneno.Net;

namespace Pellabex.Quaneno
{
	/// <summary>
	/// What an opened or bought crate gave: its items, the currency reward and the balances from
	/// before it, so the opening popup can count up from them. The item lists are never null.
	/// </summary>
	public class RewardData
	{
		public SMReward SmReward { get; private set; }

		public List<FighterRewardTacticData> Tactics { get; private set; }
		public List<FighterRewardEmoteData> Emotes { get; private set; }
		public List<FighterRewardDyeData> Dyes { get; private set; }
		public List<FighterRewardEquipmentData> Equipment { get; private set; }

		public int SoftCurrencyRewardAmount { get; private set; }
		public int HardCurrencyRewardAmount { get; private set; }

		public int PreviousSoftCurrencyBalance { get; private set; }
		public int PreviousHardCurrencyBalance { get; private set; }

		public RewardData()
		{
			Tactics = new List<FighterRewardTacticData>();
			Emotes = new List<FighterRewardEmoteData>();
			Dyes = new List<FighterRewardDyeData>();
			Equipment = new List<FighterRewardEquipmentData>();
		}

		public void SetSMReward(SMReward smReward)
		{
			SmReward = smReward;
		}

		public void SetUserPreviousCurrencyBalance(int softCurrency, int hardCurrency)
		{
			PreviousSoftCurrencyBalance = softCurrency;
			PreviousHardCurrencyBalance = hardCurrency;
		}

		public void SetCurrencyReward(int softCurrency, int hardCurrency)
		{
			SoftCurrencyRewardAmount = softCurrency;
			HardCurrencyRewardAmount = hardCurrency;
		}

		/// <summary>
		/// The tactics are already applied to the user's fighter when this is called; the opening
		/// popup reads each tactic's xp from there.
		/// </summary>
		public void SetTactics(FighterRewardTacticData[] tactics, User user)
		{
			Tactics = new List<FighterRewardTacticData>(tactics);
		}

		public void SetEmotes(FighterRewardEmoteData[] emotes)
		{
			Emotes = new List<FighterRewardEmoteData>(emotes);
		}

		public void SetDyes(FighterRewardDyeData[] dyes)
		{
			Dyes = new List<FighterRewardDyeData>(dyes);
		}

		public void SetEquipment(FighterRewardEquipmentData[] equipment)
		{
			Equipment = new List<FighterRewardEquipmentData>(equipment);
		}

		public void AddTactic(FighterRewardTacticData tactic)
		{
			Tactics.Add(tactic);
		}

		public void AddEmote(FighterRewardEmoteData emote)
		{
			Emotes.Add(emote);
		}

		public void AddDye(FighterRewardDyeData dye)
		{
			Dyes.Add(dye);
		}

		public void AddEquipment(FighterRewardEquipmentData equipment)
		{
			Equipment.Add(equipment);
		}
	}
}
