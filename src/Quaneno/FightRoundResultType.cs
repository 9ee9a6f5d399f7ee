namespace Pellabex.Quaneno
{
	/// <summary>
	/// Round outcomes Wins0, Wins1 or Draw, with values 0, 1 and 2.
	/// </summary>
	public enum FightRoundResultType
	{
		Wins0,
		Wins1,
		Draw
	}
}
