/*
 * Lists states from uninitialised through streaming to destroyed.
 */
namespace Pellabex.Bugeye
{
	public enum BugeyeState
	{
		/// <summary>
		/// Uninitialised is zero, the default value.
		/// </summary>
		Uninitialised,
        Initialised,
		StartingStream,
		Streaming,
		StoppingStream,
        Destroyed
	}
}
