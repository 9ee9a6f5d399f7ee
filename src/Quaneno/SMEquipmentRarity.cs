/*
 * This is a data-only record. Each property returns its field, and the int and float arrays are
 * handed out by reference.
 */
namespace Pellabex.Quaneno
{
    /// <summary>
    /// Per-rarity equipment progression: XP per level and upgrade costs.
    /// </summary>
    public class SMEquipmentRarity : IStaticModel
    {
        protected string id;
        protected SMLocale name;
        protected int rarity;
        protected float[] rarityColor;
        /// <summary>
        /// LevelXp and UpgradeSoftCurrencyCost are both per-level arrays. Their lengths are not
        /// checked against each other or against the item's levels here.
        /// </summary>
        protected int[] levelXp;
        protected int[] upgradeSoftCurrencyCost;
        protected int baseSoftCurrencyCost;
        protected int softCurrencyCostIncrement;
        protected int maxDailyPurchases;

        public string Id => id;
        public SMLocale Name => name;
        public int Rarity => rarity;
        public float[] RarityColor => rarityColor;
        public int[] LevelXp => levelXp;
        public int[] UpgradeSoftCurrencyCost => upgradeSoftCurrencyCost;
        public int BaseSoftCurrencyCost => baseSoftCurrencyCost;
        public int SoftCurrencyCostIncrement => softCurrencyCostIncrement;
        public int MaxDailyPurchases => maxDailyPurchases;
    }
}
