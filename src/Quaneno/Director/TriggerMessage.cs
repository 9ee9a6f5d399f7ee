namespace Pellabex.Quaneno.Director
{
	/// <summary>
	/// Messages a cutscene's trigger events send to its CutsceneRoot. The environment ones switch
	/// the arena layer on the cutscene camera; any other goes on to the root's listeners.
	/// </summary>
	public enum TriggerMessage
	{
		HideEnvironment,
		ShowEnvironment
	}
}
