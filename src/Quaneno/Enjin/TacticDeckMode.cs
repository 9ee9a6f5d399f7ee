namespace Pellabex.Quaneno.Enjin
{
	/// <summary>
	/// Tactic deck modes, NORMAL at zero or SAME_CARD at one.
	/// </summary>
	public enum TacticDeckMode
	{
		NORMAL,
		SAME_CARD
	}
}
