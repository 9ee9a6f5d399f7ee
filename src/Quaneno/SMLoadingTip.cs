namespace Pellabex.Quaneno
{
    /// <summary>
    /// A tip shown on the loading screen.
    /// </summary>
    public class SMLoadingTip : IStaticModel
    {
        protected string id;
        protected SMLocale tip;

        public string Id => id;
        public SMLocale Tip => tip;
    }
}
