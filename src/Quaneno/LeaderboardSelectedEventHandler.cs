namespace Pellabex.Quaneno
{
	/// <summary>
	/// Callback signature taking only the sender, for selecting leaderboards.
	/// </summary>
	public delegate void LeaderboardSelectedEventHandler(object source);
}
