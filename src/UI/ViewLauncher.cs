using System.Collections.Generic;
using Pellabex.Audio;
using UnityEngine;
using Zenject;

namespace Pellabex.UI
{
	/// <summary>
	/// Changes the current view: builds it through the ControllerMap when it has no controller yet,
	/// deactivates the previous view's controller, activates the new one with the passthrough data
	/// and shows the view in its container and each container above it.
	/// Views register themselves when injected; the first view of a type gets the controller.
	/// Controllers of views never changed to (sidebar, user bar, pieces embedded in a screen) are
	/// activated when they are on screen at a view change, or when they start inside the current
	/// view.
	/// </summary>
	public class ViewLauncher
	{
		private const string CHANGE_VIEW_SOUND = "uiChangeView";

		[Inject]
		private ControllerMap controllerMap;

		[Inject]
		private Signals.ViewChangedSignal.Trigger viewChangedTrigger;

		private readonly Dictionary<ViewType, IView> views = new Dictionary<ViewType, IView>();
		private readonly HashSet<ViewType> launchedTypes = new HashSet<ViewType>();
		private readonly Dictionary<ViewType, ViewType> openedOver = new Dictionary<ViewType, ViewType>();

		public ViewType CurrentView { get; private set; }

		public void ChangeView(ViewType viewType, object passthroughData = null, bool force = false, bool playSound = true)
		{
			if (!controllerMap.HasControllerInstance(viewType))
			{
				controllerMap.InstantiateView(viewType);
			}

			if (!controllerMap.HasControllerInstance(viewType))
			{
				Debug.LogWarning("No controller for view type " + viewType);
				return;
			}

			ViewType previousView = CurrentView;
			if (previousView != viewType && controllerMap.HasControllerInstance(previousView))
			{
				controllerMap.GetControllerInstance(previousView).InternalDeactivate(false);
			}

			if (previousView != viewType)
			{
				openedOver[viewType] = previousView;
			}

			CurrentView = viewType;
			launchedTypes.Add(viewType);
			controllerMap.GetControllerInstance(viewType).InternalActivate(passthroughData, force);

			// Shown after activation, so the show does not activate the controller without its data. It is shown in
			// every container up to its layer, so a panel inside the menu brings the menu back in front of a screen that
			// its layer showed meanwhile.
			for (Transform shown = views[viewType].transform; shown.parent != null; shown = shown.parent)
			{
				IViewContainer container = shown.parent.GetComponent<IViewContainer>();
				INavigableObject navigable = shown.GetComponent<INavigableObject>();
				if (container != null && navigable != null)
				{
					container.SetActiveView(navigable);
				}
			}

			foreach (KeyValuePair<ViewType, IView> entry in new List<KeyValuePair<ViewType, IView>>(views))
			{
				if (entry.Key != previousView && !launchedTypes.Contains(entry.Key) && entry.Value.gameObject.activeInHierarchy)
				{
					controllerMap.GetControllerInstance(entry.Key).InternalActivate(null, false);
				}
			}

			if (playSound)
			{
				AudioManager.TriggerAudioEvent(CHANGE_VIEW_SOUND);
			}
		}

		/// <summary>
		/// Gives the view its controller, unless another view of its type already has one.
		/// </summary>
		public void RegisterView(IView view)
		{
			if (views.ContainsKey(view.ViewType))
			{
				return;
			}

			views.Add(view.ViewType, view);
			controllerMap.InstantiateController(view.ViewType, view);

			if (!controllerMap.HasControllerInstance(view.ViewType))
			{
				views.Remove(view.ViewType);
			}
		}

		/// <summary>
		/// A view never changed to that starts inside the current view is activated with it.
		/// </summary>
		public void OnViewStarted(IView view)
		{
			IView current;
			if (launchedTypes.Contains(view.ViewType) || !views.TryGetValue(CurrentView, out current) || views.GetValueOrDefault(view.ViewType) != view)
			{
				return;
			}

			for (Transform parent = view.transform.parent; parent != null; parent = parent.parent)
			{
				if (parent == current.transform)
				{
					controllerMap.GetControllerInstance(view.ViewType).InternalActivate(null, false);
					return;
				}
			}
		}

		/// <summary>
		/// The current view, closed (a popup hidden or destroyed), gives the current view back to the one it was
		/// opened over, which stays on screen beneath it: that view's controller is activated again, and the change is
		/// told as a view change (the sidebar keeps its active view).
		/// </summary>
		public void OnViewClosed(IView view)
		{
			ViewType beneath;
			if (view.ViewType == CurrentView && views.GetValueOrDefault(CurrentView) == view && openedOver.TryGetValue(CurrentView, out beneath)
				&& controllerMap.HasControllerInstance(beneath) && views[beneath].gameObject.activeInHierarchy)
			{
				CurrentView = beneath;
				controllerMap.GetControllerInstance(beneath).InternalActivate(null, false);
				viewChangedTrigger.Fire(beneath);
			}
		}

		public void RemoveViewAndController(IView view)
		{
			views.Remove(view.ViewType);
			controllerMap.RemoveController(view);
		}
	}
}
