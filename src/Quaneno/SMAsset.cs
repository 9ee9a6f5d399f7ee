namespace Pellabex.Quaneno
{
    /// <summary>
    /// An asset known to the static model, referred to by its id (a bundle asset, sprite, prefab or scene name).
    /// </summary>
    public class SMAsset : IStaticModel
    {
        protected string id;

        public string Id => id;
    }
}
