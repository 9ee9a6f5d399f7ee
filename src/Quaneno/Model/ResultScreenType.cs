namespace Pellabex.Quaneno.Model
{
	/// <summary>
	/// Result screen variants for tutorial, VS, map, training and tournament fights.
	/// </summary>
	public enum ResultScreenType
	{
		Tutorial,
		VS,
		MapVS,
		MapScroller,
		Training,
		TournamentVS,
		TournamentObserver,
		TournamentReplay
	}
}
