namespace Pellabex.Quaneno
{
	/// <summary>
	/// Use button callback passing the sender and a tactic card.
	/// </summary>
	public delegate void UseButtonClickEventHandler<in T>(T source, TacticCard tacticCard);
}
