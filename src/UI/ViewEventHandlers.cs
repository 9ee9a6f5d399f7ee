/*
 * Signatures of the view lifecycle events; ViewBase passes itself as source to each, and
 * ViewStarted is not part of IView.
 */
namespace Pellabex.UI
{
	public delegate void ViewActivatedEventHandler(IView source);

	public delegate void ViewDeactivatedEventHandler(IView source);

	public delegate void ViewDestroyedEventHandler(IView source);

	public delegate void ViewStartedEventHandler(IView source);
}
