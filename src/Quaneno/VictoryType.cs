namespace Pellabex.Quaneno
{
	/// <summary>
	/// Victory kinds: plain Victory at zero, Perfect or Timeout.
	/// </summary>
	public enum VictoryType
	{
		Victory,
		Perfect,
		Timeout
	}
}
