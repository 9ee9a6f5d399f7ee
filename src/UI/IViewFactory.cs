namespace Pellabex.UI
{
	/// <summary>
	/// Builds a view for the ControllerMap.
	/// </summary>
	public interface IViewFactory
	{
		IView Build();
	}
}
