namespace Pellabex.Quaneno
{
	/// <summary>
	/// Scroller node phases from None through walking stages and fighting to Finished.
	/// </summary>
	public enum ScrollerNodeState
	{
		None,
		Prewalking,
		Walking,
		Postwalking,
		Fighting,
		Finished
	}
}
