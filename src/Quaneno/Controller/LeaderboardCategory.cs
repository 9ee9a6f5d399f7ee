namespace Pellabex.Quaneno.Controller
{
	/// <summary>
	/// Leaderboard categories; RankProgression is -1, so League is 0 and Global 3.
	/// </summary>
	public enum LeaderboardCategory
	{
		RankProgression = -1,
		League,
		Region,
		Guilds,
		Global
	}
}
