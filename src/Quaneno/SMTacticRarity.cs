/*
 * Holds a tactic rarity's settings: name, icon, color, a level xp table, upgrade costs, fighter xp
 * per upgrade, a base purchase cost and its increment, a daily purchase cap, and guild request and
 * donation amounts.
 */
using UnityEngine;

namespace Pellabex.Quaneno
{
    public class SMTacticRarity : IStaticModel
    {
        protected string id;
        protected SMLocale name;
        protected SMAsset icon;
        protected float[] rarityColor;
        protected int rarity;
        /// <summary>
        /// TacticCard treats levelXp.Length as the level cap, so a tactic whose Level equals this
        /// length counts as max level.
        /// </summary>
        protected int[] levelXp;
        /// <summary>
        /// TacticCard reads this array at fighterTactic.LevelIndex and returns 0 when the index is
        /// at or past its length.
        /// </summary>
        protected int[] upgradeSoftCurrencyCost;
        protected int[] upgradeFighterXpIncrement;

        protected int baseSoftCurrencyCost;
        protected int softCurrencyCostIncrement;

        protected int maxDailyPurchases;

        protected int guildTacticRequestXp;
        protected int guildTacticDonationSoftCurrency;
        protected int guildTacticDonationXp;

        public string Id => id;
        public SMLocale Name => name;
        public SMAsset Icon => icon;
        public float[] RarityColor => rarityColor;
        public int Rarity => rarity;
        public int[] LevelXp => levelXp;
        public int[] UpgradeSoftCurrencyCost => upgradeSoftCurrencyCost;
        public int[] UpgradeFighterXpIncrement => upgradeFighterXpIncrement;
        public int BaseSoftCurrencyCost => baseSoftCurrencyCost;
        public int SoftCurrencyCostIncrement => softCurrencyCostIncrement;
        public int MaxDailyPurchases => maxDailyPurchases;
        public int GuildTacticRequestXp => guildTacticRequestXp;
        public int GuildTacticDonationSoftCurrency => guildTacticDonationSoftCurrency;
        public int GuildTacticDonationXp => guildTacticDonationXp;
    }
}
