/*
 * This is a plain data record with no behaviour. Each property returns its protected field as it
 * is, arrays included. Because arrays are reference types, a caller that changes an element
 * changes the model that everyone shares.
 */
namespace Pellabex.Quaneno
{
    /// <summary>
    /// One level of an equipment item: the stat modifiers it gives and how it looks on each fighter class.
    /// </summary>
    public class SMEquipmentLevel : IStaticModel
    {
        protected string id;
        protected SMLocale name;
        protected SMLocale description;
        protected SMAsset image;
        /// <summary>
        /// There is one entry per fighter class this level can be shown on. Each entry is an
        /// SMEquipmentLevelFighterClass, which carries the data for attaching the model.
        /// </summary>
        protected SMEquipmentLevelFighterClass[] fighterClasses;
        protected int prestigeLevel;
        protected float blockingDamage;
        protected float specialCharge;
        protected float blockDuration;
        protected float blockStunDuration;
        protected float defensiveTacticDuration;
        protected float parryChance;
        protected float speed;
        protected float bot;
        protected int health;
        protected float damage;
        /// <summary>
        /// Damage and resistance each come with an array of tag strings. This class does not decide
        /// what the tags apply to.
        /// </summary>
        protected string[] damageTags;
        protected float resistance;
        protected string[] resistanceTags;
        /// <summary>
        /// The two default colours are float arrays, like the RGBA arrays that SMDye uses for its
        /// colours.
        /// </summary>
        protected bool colourise;
        protected float[] defaultColor1;
        protected float[] defaultColor2;

        public string Id => id;
        public SMLocale Name => name;
        public SMLocale Description => description;
        public SMAsset Image => image;
        public SMEquipmentLevelFighterClass[] FighterClasses => fighterClasses;
        public int PrestigeLevel => prestigeLevel;
        public float BlockingDamage => blockingDamage;
        public float SpecialCharge => specialCharge;
        public float BlockDuration => blockDuration;
        public float BlockStunDuration => blockStunDuration;
        public float DefensiveTacticDuration => defensiveTacticDuration;
        public float ParryChance => parryChance;
        public float Speed => speed;
        public float Bot => bot;
        public int Health => health;
        public float Damage => damage;
        public string[] DamageTags => damageTags;
        public float Resistance => resistance;
        public string[] ResistanceTags => resistanceTags;
        public bool Colourise => colourise;
        public float[] DefaultColor1 => defaultColor1;
        public float[] DefaultColor2 => defaultColor2;
    }
}
