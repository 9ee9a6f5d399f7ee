namespace Pellabex.UI
{
	/// <summary>
	/// Back-button priorities for BackButtonManager.Register (a higher number runs first): above
	/// the menu screens' default 0.
	/// </summary>
	public static class BackButtonPriority
	{
		public const int CurrentScene = 1;
	}
}
