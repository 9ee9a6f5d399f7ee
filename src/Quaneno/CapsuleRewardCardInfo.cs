/*
 * Immutable record describing one reward card revealed from a capsule: its category, display
 * strings, quantity progress before and after the reward, rarity and level state. Every value is
 * set once in the constructor. Only the icon asset id, category, name, type, status and new-flag
 * are required; the rest have defaults.
 */
using UnityEngine;

namespace Pellabex.Quaneno
{
    public class CapsuleRewardCardInfo
    {
        public enum CardType { SoftCurrency = 0, HardCurrency = 1, Tactic = 2, Dye = 3, Emote = 4, EmoteText = 5, Equipment = 6 }
        public CapsuleRewardCardInfo.CardType RewardCardType { get; private set; }
        public string CardName { get; private set; }
        public string TypeName { get; private set; }
        public string Status { get; private set; }
        public bool IsNew { get; private set; }
        public int RewardedQuantity { get; private set; }
        public int OldQuantity { get; private set; }
        public int NewQuantity { get; private set; }
        public int LevelMaxQuantity { get; private set; }
        public int Rarity { get; private set; }
        public bool IsMaxLevel { get; private set; }
		public bool IsPrestiged { get; private set; }

		public string IconAssetId { get; private set; }

		/// <summary>
		/// Optional counts default to 0 and Rarity defaults to -1, so a currency card can omit
		/// progress fields. Nothing here derives one count from another: a card with oldQuantity 3
		/// and rewardedQuantity 2 must pass newQuantity 5 explicitly.
		/// </summary>
		public CapsuleRewardCardInfo(string iconAssetId, CapsuleRewardCardInfo.CardType cardType, string name, string type, string status, bool isNew, int rewardedQuantity = 0, int oldQuantity = 0, int newQuantity = 0, int levelMaxQuantity = 0, int rarity = -1, bool isMaxLevel = false, bool isPrestiged = false)
        {
			IconAssetId = iconAssetId;
            RewardCardType = cardType;
            CardName = name;
            TypeName = type;
            Status = status;
            IsNew = isNew;
            RewardedQuantity = rewardedQuantity;
            OldQuantity = oldQuantity;
            NewQuantity = newQuantity;
            LevelMaxQuantity = levelMaxQuantity;
            Rarity = rarity;
            IsMaxLevel = isMaxLevel;
			IsPrestiged = isPrestiged;
        }
    }
}
