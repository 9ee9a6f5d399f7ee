namespace Pellabex.UI
{
	/// <summary>
	/// A view driven by a controller: it reports its type and raises its activation, deactivation
	/// and destruction.
	/// </summary>
	public interface IView : INavigableObject
	{
		event ViewActivatedEventHandler ViewActivated;
		event ViewDeactivatedEventHandler ViewDeactivated;
		event ViewDestroyedEventHandler ViewDestroyed;

		ViewType ViewType { get; }

		void Initialise();

		void Activate();

		void Deactivate();
	}
}
