namespace Pellabex.Quaneno
{
    /// <summary>
    /// An equipment item of one type (0 head, 1 armour, 2 weapon) with its per-level data; a null FighterClass means every class may wear it.
    /// </summary>
    public class SMEquipment : IStaticModel
    {
        protected string id;
        protected int type;
        protected SMEquipmentRarity rarity;
        protected SMEquipmentLevel[] levels;
        protected SMFighterClass[] fighterClass;
        protected bool typeDefault;
        protected bool initialSelected;
        protected bool initial;
        protected bool rewardable;
        protected int unlockRank;

        public string Id => id;
        public int Type => type;
        public SMEquipmentRarity Rarity => rarity;
        public SMEquipmentLevel[] Levels => levels;
        public SMFighterClass[] FighterClass => fighterClass;
        public bool TypeDefault => typeDefault;
        public bool InitialSelected => initialSelected;
        public bool Initial => initial;
        public bool Rewardable => rewardable;
        public int UnlockRank => unlockRank;
    }
}
