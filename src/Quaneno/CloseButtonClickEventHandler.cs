namespace Pellabex.Quaneno
{
	/// <summary>
	/// Close button click callback, contravariant in the sender type it receives.
	/// </summary>
	public delegate void CloseButtonClickEventHandler<in T>(T source);
}
