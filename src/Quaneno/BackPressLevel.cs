namespace Pellabex.Quaneno
{
	/// <summary>
	/// Named back-button priority levels for BackButtonManager.Register (a higher number runs first).
	/// </summary>
	public static class BackPressLevel
	{
		public const int Overlay = 2;
	}
}
