namespace Pellabex.Quaneno
{
    /// <summary>
    /// An emote: its name, the text it shows and an optional image shown instead of the text.
    /// </summary>
    public class SMEmote : IStaticModel
    {
        protected string id;
        protected SMLocale name;
        protected SMLocale description;
        protected SMAsset image;

        public string Id => id;
        public SMLocale Name => name;
        public SMLocale Description => description;
        public SMAsset Image => image;
    }
}
