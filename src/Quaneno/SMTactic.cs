/*
 * Holds a tactic's static definition: tags, name and description, four icon assets, three flags,
 * allowed fighter classes, type, order, rarity and unlock rank. TacticCard reads several of these,
 * including FighterClass for its class limit and UnlockRank for its unlock check.
 */
using UnityEngine;

namespace Pellabex.Quaneno
{
    public class SMTactic : IStaticModel
    {
        protected string id;
        protected string[] tags;
        protected SMLocale name;
        protected SMLocale description;
        protected SMAsset icon;
        protected SMAsset dischargedIcon;
        protected SMAsset triggeredIcon;
        protected SMAsset disabledIcon;
        protected bool special;
        protected bool selectable;
        protected bool initial;
        /// <summary>
        /// fighterClass is an array, but TacticCard maps null to a null limitedClass and otherwise
        /// reads only element 0, so later entries do not affect it.
        /// </summary>
        protected SMFighterClass[] fighterClass;
        protected string type;
        protected bool fixedCount;
        protected int order;
        protected SMTacticRarity rarity;
        protected int unlockRank;

        public string Id => id;
        public string[] Tags => tags;
        public SMLocale Name => name;
        public SMLocale Description => description;
        public SMAsset Icon => icon;
        public SMAsset DischargedIcon => dischargedIcon;
        public SMAsset TriggeredIcon => triggeredIcon;
        public SMAsset DisabledIcon => disabledIcon;
        public bool Special => special;
        public bool Selectable => selectable;
        public bool Initial => initial;
        public SMFighterClass[] FighterClass => fighterClass;
        public string Type => type;
        public bool FixedCount => fixedCount;
        public int Order => order;
        public SMTacticRarity Rarity => rarity;
        public int UnlockRank => unlockRank;
    }
}
