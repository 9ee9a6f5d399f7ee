/*
 * Switches the active view: the handler logs the screen name to analytics, records it on the App
 * singleton when one exists, resets Time.timeScale to 1, asks the ViewLauncher to change views and
 * then fires ViewChangedSignal with the same type.
 */
using Pellabex.Analytics;
using Pellabex.Signals;
using Pellabex.UI;
using Pellabex.Utils;
using UnityEngine;
using Zenject;
using Zenject.Commands;

namespace Pellabex.Quaneno
{
	/// <summary>
	/// Used to change the current view, if there is one.
	/// </summary>
	public class ChangeViewCommand : Command<ViewType, object, bool>
	{
		/// <summary>
		/// Shorthand that never forces the change.
		/// </summary>
		public void Execute(ViewType viewType, object passthroughData = null)
		{
			Execute(viewType, passthroughData, false);
		}
	}

	public class ChangeViewCommandHandler : ICommandHandler<ViewType, object, bool>
	{
		[Inject] private ViewLauncher viewLauncher;
		[Inject] private ViewChangedSignal.Trigger viewChangedTrigger;

		public void Execute(ViewType viewType, object passthroughData, bool force)
		{
			AnalyticManager.LogScreen($"{viewType}");

			if (PersistentSingleton<App>.Instance != null)
			{
				PersistentSingleton<App>.Instance.activeView = viewType;
			}

			Time.timeScale = 1f;

			viewLauncher.ChangeView(viewType, passthroughData, force);

			viewChangedTrigger.Fire(viewType);
		}
	}
}
