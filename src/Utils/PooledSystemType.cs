namespace Pellabex.Utils
{
	/// <summary>
	/// The pool groups of PooledSystemManager; a whole group is cleared at once (ClearGroup).
	/// </summary>
	public enum PooledSystemType
	{
		Menu,
		Fight
	}
}
