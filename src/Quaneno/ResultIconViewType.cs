namespace Pellabex.Quaneno
{
	/// <summary>
	/// Result icon kinds: loss, perfect, victory, timeout or draw; Loss is zero.
	/// </summary>
	public enum ResultIconViewType
	{
		Loss,
		Perfect,
		Victory,
		Timeout,
		Draw
	}
}
