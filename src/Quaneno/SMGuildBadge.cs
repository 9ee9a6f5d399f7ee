namespace Pellabex.Quaneno
{
    /// <summary>
    /// One guild badge part: a background or foreground image, or one of the badge colours (Type names which).
    /// </summary>
    public class SMGuildBadge : IStaticModel
    {
        protected string id;
        protected string type;
        protected SMLocale name;
        protected SMAsset asset;
        protected float[] color;

        public string Id => id;
        public string Type => type;
        public SMLocale Name => name;
        public SMAsset Asset => asset;
        public float[] Color => color;
    }
}
