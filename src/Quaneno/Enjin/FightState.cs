namespace Pellabex.Quaneno.Enjin
{
	/// <summary>
	/// Fight phases: None at zero, then Fighting, Finished and Results.
	/// </summary>
	public enum FightState
	{
		None,
		Fighting,
		Finished,
		Results
	}
}
