namespace Pellabex.Quaneno
{
    /// <summary>
    /// An asset bundle the client may download, with the client versions it serves and its file version per platform.
    /// </summary>
    public class SMAssetBundle : IStaticModel
    {
        protected string id;
        protected bool active;
        protected bool development;
        protected int minClientVersion;
        protected int maxClientVersion;
        protected int versionIOS;
        protected int versionAndroid;

        public string Id => id;
        public bool Active => active;
        public bool Development => development;
        public int MinClientVersion => minClientVersion;
        public int MaxClientVersion => maxClientVersion;
        public int VersionIOS => versionIOS;
        public int VersionAndroid => versionAndroid;
    }
}
