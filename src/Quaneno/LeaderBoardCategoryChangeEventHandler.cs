namespace Pellabex.Quaneno
{
	/// <summary>
	/// Leaderboard category change callback carrying the category as an int index.
	/// </summary>
	public delegate void LeaderBoardCategoryChangeEventHandler (int categoryIndex);
}
