namespace Pellabex.Quaneno.Enjin
{
	/// <summary>
	/// Two sides, Right declared first so it is the zero default.
	/// </summary>
	public enum Side
	{
		Right,
		Left
	}
}
