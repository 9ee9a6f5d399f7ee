namespace Pellabex.Quaneno
{
	/// <summary>
	/// Map node status: Closed at zero, then Open, then Selected.
	/// </summary>
	public enum MapNodeStatus
	{
		Closed,
		Open,
		Selected
	}
}
