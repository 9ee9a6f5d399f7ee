/*
 * This is a data-only record. Every property hands back its field, and the placement arrays come
 * back by reference, so editing them changes the shared model.
 */
namespace Pellabex.Quaneno
{
    /// <summary>
    /// How an equipment level is attached to one fighter class: model, optional texture, material and particles, and up to two bone placements.
    /// </summary>
    public class SMEquipmentLevelFighterClass : IStaticModel
    {
        protected string id;
        protected SMAsset asset;
        protected SMAsset texture;
        protected SMAsset extraMaterial;
        protected SMAsset particleSystem;
        /// <summary>
        /// Bones are given as int indices. Position, rotation and scale are float arrays whose
        /// lengths are not checked here.
        /// </summary>
        protected int attachBone;
        protected float[] position;
        protected float[] rotation;
        protected float[] scale;
        /// <summary>
        /// The second placement fields, attachBone2 through scale2, sit next to useBone2. The class
        /// itself neither ties them together nor checks them.
        /// </summary>
        protected bool useBone2;
        protected int attachBone2;
        protected float[] position2;
        protected float[] rotation2;
        protected float[] scale2;
        protected bool useMeshEmitter;

        public string Id => id;
        public SMAsset Asset => asset;
        public SMAsset Texture => texture;
        public SMAsset ExtraMaterial => extraMaterial;
        public SMAsset ParticleSystem => particleSystem;
        public int AttachBone => attachBone;
        public float[] Position => position;
        public float[] Rotation => rotation;
        public float[] Scale => scale;
        public bool UseBone2 => useBone2;
        public int AttachBone2 => attachBone2;
        public float[] Position2 => position2;
        public float[] Rotation2 => rotation2;
        public float[] Scale2 => scale2;
        public bool UseMeshEmitter => useMeshEmitter;
    }
}
