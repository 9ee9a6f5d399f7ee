/*
 * Holds the static definition of a reward: name, images and crate assets, purchase settings, the
 * rules for generating its contents, fixed override contents, and offer display items. Content
 * generation is given as min/max arrays for soft and hard currency, tactics, equipment, dyes and
 * emotes, plus tactic rarities with random biases. The class only stores these values behind
 * get-only properties and does no generation, validation or date handling, so callers must
 * interpret them.
 */
namespace Pellabex.Quaneno
{
    public class SMReward : IStaticModel
    {
        protected string id;
        protected SMLocale name;
        protected SMLocale description;
        protected SMAsset imageSmall;
        protected SMAsset colorMapSmall;
        protected SMAsset imageLarge;
        protected SMAsset colorMapLarge;
        /// <summary>
        /// colorPrimary0 and colorPrimary1 are raw float arrays whose length and meaning this class
        /// does not fix.
        /// </summary>
        protected float[] colorPrimary0;
        protected float[] colorPrimary1;
        protected SMAsset crateModel;
        protected SMAsset crateTexture;
        protected string type;
        protected bool rankBasedImage;
        protected int unlockTime;
        protected bool showCrate;
        protected float openHardCurrencyFactor;

        // Legacy
        protected bool legacyPurchasable;
        /// <summary>
        /// The legacy pair sits alongside purchasable and hardCurrencyPrice, and both sets are
        /// exposed, so a reader has to choose which pair applies.
        /// </summary>
        protected int legacyHardCurrencyPrice;

        protected bool purchasable;
        /// <summary>
        /// The start and end dates are kept as raw strings, and this class neither parses them nor
        /// checks that the start comes before the end.
        /// </summary>
        protected string purchasableStartDate;
        protected string purchasableEndDate;
        /// <summary>
        /// hardCurrencyPrice is an array rather than a single price, and how an index into it is
        /// chosen is not defined here.
        /// </summary>
        protected int[] hardCurrencyPrice;

        /// <summary>
        /// Soft and hard currency each use a bool array plus separate min and max int arrays, and
        /// this class does not check that their lengths agree or that a min entry does not exceed
        /// its max.
        /// </summary>
        protected bool[] rewardSoftCurrencies;
        protected int[] minSoftCurrencies;        
        protected int[] maxSoftCurrencies;

        protected bool[] rewardHardCurrencies;
        protected int[] minHardCurrencies;        
        protected int[] maxHardCurrencies;

        /// <summary>
        /// minTactics and maxTactics are single values, unlike the per-index arrays around them.
        /// </summary>
        protected int minTactics;
        protected int maxTactics;

        protected SMTacticRarity[] tacticRarities;
        /// <summary>
        /// No code here ties tacticRarityRandomBiases to the same length as tacticRarities.
        /// </summary>
        protected float[] tacticRarityRandomBiases;

        protected int[] minRarityTactics;
        protected int[] maxRarityTactics;
        protected int[] maxTacticXp;

        protected int[] minEquipments;
        protected int[] maxEquipments;

        protected int[] minEquipmentRarities;
        protected int[] maxEquipmentRarities;
        protected int[] maxEquipmentXp;

        protected int[] minDyes;
        protected int[] maxDyes;
        protected int[] minDyeRarities;
        protected int[] maxDyeRarities;        
        protected int[] minEmotes;
        protected int[] maxEmotes;

        protected int[] minEmoteRarities;
        protected int[] maxEmoteRarities;

        /// <summary>
        /// randomBias is a single float, separate from the per-rarity biases above.
        /// </summary>
        protected float randomBias;
        protected int[] rankTacticXp;

        /// <summary>
        /// overrideContents is only stored as a flag next to the fixed contents below, so readers
        /// decide how it affects the other fields.
        /// </summary>
        protected bool overrideContents;
        protected int overrideSoftCurrency;
        protected int overrideHardCurrency;
        /// <summary>
        /// overrideTactics, overrideTacticXp and overrideTacticNew are three separate arrays with
        /// no length check between them.
        /// </summary>
        protected SMTactic[] overrideTactics;
        protected int[] overrideTacticXp;
        protected bool[] overrideTacticNew;
        protected SMEquipment[] overrideEquipments;
        protected SMDye[] overrideDyes;
        protected SMEmote[] overrideEmotes;

        /// <summary>
        /// The offer item titles, images and amounts are likewise independent arrays, and amounts
        /// are SMLocale rather than numbers.
        /// </summary>
        protected SMLocale[] offerItemTitles;
        protected SMAsset[] offerItemImages;
        protected SMLocale[] offerItemAmounts;
        protected SMAsset offerSoftImage;
        protected SMAsset offerHardImage;

        // Properties
        public string Id => id;
        public SMLocale Name => name;
        public SMLocale Description => description;
        public SMAsset ImageSmall => imageSmall;
        public SMAsset ColorMapSmall => colorMapSmall;
        public SMAsset ImageLarge => imageLarge;
        public SMAsset ColorMapLarge => colorMapLarge;
        public float[] ColorPrimary0 => colorPrimary0;
        public float[] ColorPrimary1 => colorPrimary1;
        public SMAsset CrateModel => crateModel;
        public SMAsset CrateTexture => crateTexture;
        public string Type => type;
        public bool RankBasedImage => rankBasedImage;
        public int UnlockTime => unlockTime;
        public bool ShowCrate => showCrate;
        public float OpenHardCurrencyFactor => openHardCurrencyFactor;
        public bool LegacyPurchasable => legacyPurchasable;
        public int LegacyHardCurrencyPrice => legacyHardCurrencyPrice;
        public bool Purchasable => purchasable;
        public string PurchasableStartDate => purchasableStartDate;
        public string PurchasableEndDate => purchasableEndDate;
        public int[] HardCurrencyPrice => hardCurrencyPrice;
        public bool[] RewardSoftCurrencies => rewardSoftCurrencies;
        public int[] MinSoftCurrencies => minSoftCurrencies;
        public int[] MaxSoftCurrencies => maxSoftCurrencies;
        public bool[] RewardHardCurrencies => rewardHardCurrencies;
        public int[] MinHardCurrencies => minHardCurrencies;
        public int[] MaxHardCurrencies => maxHardCurrencies;
        public int MinTactics => minTactics;
        public int MaxTactics => maxTactics;
        public SMTacticRarity[] TacticRarities => tacticRarities;
        public float[] TacticRarityRandomBiases => tacticRarityRandomBiases;
        public int[] MinRarityTactics => minRarityTactics;
        public int[] MaxRarityTactics => maxRarityTactics;
        public int[] MaxTacticXp => maxTacticXp;
        public int[] MinEquipments => minEquipments;
        public int[] MaxEquipments => maxEquipments;
        public int[] MinEquipmentRarities => minEquipmentRarities;
        public int[] MaxEquipmentRarities => maxEquipmentRarities;
        public int[] MaxEquipmentXp => maxEquipmentXp;
        public int[] MinDyes => minDyes;
        public int[] MaxDyes => maxDyes;
        public int[] MinDyeRarities => minDyeRarities;
        public int[] MaxDyeRarities => maxDyeRarities;
        public int[] MinEmotes => minEmotes;
        public int[] MaxEmotes => maxEmotes;
        public int[] MinEmoteRarities => minEmoteRarities;
        public int[] MaxEmoteRarities => maxEmoteRarities;
        public float RandomBias => randomBias;
        public int[] RankTacticXp => rankTacticXp;
        public bool OverrideContents => overrideContents;
        public int OverrideSoftCurrency => overrideSoftCurrency;
        public int OverrideHardCurrency => overrideHardCurrency;
        public SMTactic[] OverrideTactics => overrideTactics;
        public int[] OverrideTacticXp => overrideTacticXp;
        public bool[] OverrideTacticNew => overrideTacticNew;
        public SMEquipment[] OverrideEquipments => overrideEquipments;
        public SMDye[] OverrideDyes => overrideDyes;
        public SMEmote[] OverrideEmotes => overrideEmotes;

        public SMLocale[] OfferItemTitles => offerItemTitles;
        public SMAsset[] OfferItemImages => offerItemImages;
        public SMLocale[] OfferItemAmounts => offerItemAmounts;
        public SMAsset OfferSoftImage => offerSoftImage;
        public SMAsset OfferHardImage => offerHardImage;
    }
}
