namespace Pellabex.Quaneno
{
	/// <summary>
	/// Matchmaking states; WaitingFightReady is explicitly 5, so later members are 6, 7, 8.
	/// </summary>
	public enum MatchmakingState
	{
		Initial,
		Matchmaking,
		Matched,
		Connected,
		WaitingFightReady = 5,
		WaitingFightStart,
		FightStarted,
		Cancelled
	}
}
