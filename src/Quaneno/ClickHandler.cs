namespace Pellabex.Quaneno
{
    /// <summary>
    /// Map node click callback passing the clicked view and its index.
    /// </summary>
    public delegate void ClickHandler(IMapNodeView source, int index);
}
