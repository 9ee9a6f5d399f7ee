namespace Pellabex.Quaneno.Admin
{
    /// <summary>
    /// Two mobile platforms are listed, iOS and Android, with IOS as zero.
    /// </summary>
    public enum Platform
    {
        IOS,
        Android
    }
}
