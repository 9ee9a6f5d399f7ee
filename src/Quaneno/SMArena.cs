/*
 * The class holds no logic. Every property returns its protected field unchanged, and nothing in
 * the class assigns those fields.
 */
namespace Pellabex.Quaneno
{
    /// <summary>
    /// An arena: the scene asset to load, its lighting and fog, and the rank that unlocks it.
    /// </summary>
    public class SMArena : IStaticModel
    {
        protected string id;
        protected SMLocale name;
        protected SMAsset asset;
        protected SMAsset image;
        protected SMAsset imageDisabled;
        /// <summary>
        /// The colours are float arrays, not Unity Color values, and their lengths are not checked
        /// here. The arrays are returned by reference, so changing an element changes the shared
        /// model.
        /// </summary>
        protected float[] ambientColor;
        protected bool fogEnabled;
        protected float[] fogColor;
        protected float fogDensity;
        protected int unlockRank;
        protected bool isFightArena;

        public string Id => id;
        public SMLocale Name => name;
        public SMAsset Asset => asset;
        public SMAsset Image => image;
        public SMAsset ImageDisabled => imageDisabled;
        public float[] AmbientColor => ambientColor;
        public bool FogEnabled => fogEnabled;
        public float[] FogColor => fogColor;
        public float FogDensity => fogDensity;
        public int UnlockRank => unlockRank;
        public bool IsFightArena => isFightArena;
    }
}
