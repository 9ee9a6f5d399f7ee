namespace Pellabex.Quaneno
{
	/// <summary>
	/// Fight outcome labels: draw, perfect, timeout or KO, Draw being zero.
	/// </summary>
	public enum FightLabel
	{
		Draw,
		Perfect,
		Timeout,
		KO
	}
}
