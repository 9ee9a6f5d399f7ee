namespace Pellabex.UI
{
	/// <summary>
	/// Controller of one view, created by the ControllerMap and driven by the ViewLauncher.
	/// </summary>
	public interface IController
	{
		void SetView(IView view);

		void Initialise();

		void InternalActivate(object passthroughData, bool force);

		void InternalDeactivate(bool force);

		void Destroyed();
	}
}
