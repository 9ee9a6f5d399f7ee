/*
 * Combines one tactic's static definition, level parameters and rarity, plus WorkingTactic and
 * FighterTactic state when given, into one card with derived values. The full constructor adds
 * that state and a deck id. The short constructor stores only static data and marks the card as
 * info-only.
 */
using System;

namespace Pellabex.Quaneno
{
    public class TacticCard
    {
        private readonly WorkingTactic workingTactic;
        public readonly FighterTactic fighterTactic;
        public readonly SMTactic smTactic;
        public readonly SMTacticParameters smTacticParameters;
        public readonly SMTacticRarity rarity;

        private readonly int currentDeckId;

        public TacticCard(WorkingTactic workingTactic, FighterTactic fighterTactic, SMTactic smTactic, SMTacticParameters smTacticParameters, SMTacticRarity rarity, bool isFound, int userSoftCurrency, int currentDeckId, bool infoDisplayOnly = false)
        {
            this.workingTactic = workingTactic;
            this.fighterTactic = fighterTactic;
            this.smTactic = smTactic;
            this.smTacticParameters = smTacticParameters;
            this.rarity = rarity;
            this.currentDeckId = currentDeckId;
            this.InfoDisplayOnly = infoDisplayOnly;
            this.IsFound = isFound;
        }

        /// <summary>
        /// Leaves workingTactic and fighterTactic null, so Index is -1 and InDeck is false, while
        /// UpgradeCost, CanUpgrade and IsMaxLevel throw NullReferenceException if read.
        /// </summary>
        public TacticCard(SMTactic smTactic, SMTacticParameters smTacticParameters, SMTacticRarity rarity, bool isFound)
        {
            this.smTactic = smTactic;
            this.smTacticParameters = smTacticParameters;
            this.rarity = rarity;
            this.IsFound = isFound;
            this.InfoDisplayOnly = true;
        }

        public string Id => smTactic.Id;

        public string ImagePath => smTactic.Icon.Id;

        public string TacticNameKey => smTactic.Name.Id;

        public string TacticDescriptionKey => smTactic.Description.Id;

        public string DisabledId => smTactic.DisabledIcon.Id;

        /// <summary>
        /// Returns null when the class array is null and otherwise only element 0, so a non-null
        /// array must hold at least one entry.
        /// </summary>
        public SMFighterClass limitedClass  {get {return smTactic.FighterClass!=null ? smTactic.FighterClass[0]:null;}}

        public int EnergyCost => smTacticParameters.EnergyCost;

        public int UnlockRank => smTactic.UnlockRank;

        public bool IsFound { get; private set; }
        
        public int UpgradeCost {
            get {
                // Example: with costs {100, 250} and LevelIndex 1 the cost is 250, while
                // LevelIndex 2 is past the end and gives 0.
                return fighterTactic.LevelIndex < this.rarity.UpgradeSoftCurrencyCost.Length
                    ? this.rarity.UpgradeSoftCurrencyCost[fighterTactic.LevelIndex]
                    : 0;
            }
        }

        public int Index
        {
            // Reads the working tactic's Indices slot for currentDeckId, and InDeck counts any
            // value above -1 as in the deck.
            get { return workingTactic != null ? workingTactic.Indices[currentDeckId] : -1; }
        }

        public bool InDeck => Index > -1;
        /// <summary>
        /// True when not at max level and XpRelativeToLevel has reached MaxXpRelativeToLevel, so
        /// 120 of 120 gives true and 119 of 120 gives false.
        /// </summary>
        public bool CanUpgrade => !IsMaxLevel && !(this.fighterTactic.XpRelativeToLevel < this.fighterTactic.MaxXpRelativeToLevel);

        public bool IsMaxLevel => this.fighterTactic.Level == this.rarity.LevelXp.Length;

        public bool IsSpecial => this.smTactic.Special;

        /// <summary>
        /// Compares the current user's fighter rank with UnlockRank, so rank 5 with UnlockRank 8 is
        /// unlocked and rank 9 is not.
        /// </summary>
        public bool IsUnlocked => Global.User.Fighter.Rank <= this.UnlockRank;

        public bool InfoDisplayOnly { get; private set; }
    }
}
