/*
 * Holds one fighter class row from the static model. StaticModelManager creates the instance, sets
 * id, then writes each protected field whose name matches a key of the JSON row, turning ids into
 * SMLocale, SMAsset and SMTactic rows. The properties only expose those fields.
 */
namespace Pellabex.Quaneno
{
    /// <summary>
    /// A fighter class: its look, portraits, starting dyes, unlock rank and the body size the fight engine collides with.
    /// </summary>
    public class SMFighterClass : IStaticModel
    {
        protected string id;
        protected SMLocale name;
        protected SMAsset asset;
        protected SMAsset portraitAsset;
        protected SMAsset portraitInactiveAsset;
        protected SMAsset portraitLockedAsset;
        protected SMAsset tacticLockedIcon;
        protected string[] initialDyes;
        protected int initialIndex;
        protected bool selectable;
        protected int unlockRank;
        /// <summary>
        /// Both tactic arrays arrive as lists of ids; an id with no SMTactic row throws during
        /// Populate, so the whole static model load fails.
        /// </summary>
        protected SMTactic[] unlockTactics;
        protected SMTactic[] startDeck;
        protected bool knockable;
        protected float[] size;

        /// <summary>
        /// ProcessOverrides maps a property name to its field by lower-casing the first letter, so
        /// each field must keep that pairing with its property.
        /// </summary>
        public string Id => id;
        public SMLocale Name => name;
        public SMAsset Asset => asset;
        public SMAsset PortraitAsset => portraitAsset;
        public SMAsset PortraitInactiveAsset => portraitInactiveAsset;
        public SMAsset PortraitLockedAsset => portraitLockedAsset;
        public SMAsset TacticLockedIcon => tacticLockedIcon;
        public string[] InitialDyes => initialDyes;
        public int InitialIndex => initialIndex;
        public bool Selectable => selectable;
        public int UnlockRank => unlockRank;
        public SMTactic[] UnlockTactics => unlockTactics;
        public SMTactic[] StartDeck => startDeck;
        public bool Knockable => knockable;
        public float[] Size => size;
    }
}
