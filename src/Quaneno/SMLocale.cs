namespace Pellabex.Quaneno
{
    /// <summary>
    /// One localised text: its key and a column per language.
    /// </summary>
    public class SMLocale : IStaticModel
    {
        protected string id;
        protected string en;
        protected string es;

        public string Id => id;
        public string En => en;
        public string Es => es;
    }
}
