namespace Pellabex.Quaneno
{
	/// <summary>
	/// Kinds of game events, from tutorial completion and rewards to fights, streams, streaks and
	/// tournaments.
	/// </summary>
	public enum EventType
	{
		TutorialComplete,
		Reward,
		Tactic,
		RankChange,
		StreamStart,
		Highlight,
		FightStart,
		FightComplete,
		FightRoundPerfect,
		TournamentFightStart,
		TournamentFightComplete,
		TournamentFightOdds,
		WinStreak,
		LoseStreak,
		Tournament
	}
}
