namespace Pellabex.Quaneno
{
    /// <summary>
    /// A dye: a primary and a secondary colour as RGBA arrays.
    /// </summary>
    public class SMDye : IStaticModel
    {
        protected string id;
        protected SMLocale name;
        protected float[] color0;
        protected float[] color1;

        public string Id => id;
        public SMLocale Name => name;
        public float[] Color0 => color0;
        public float[] Color1 => color1;
    }
}
