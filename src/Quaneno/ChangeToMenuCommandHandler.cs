/*
 * Tears down all registered views and any running fight, switches to the main-menu camera, creates
 * the menu button and game views, and starts loading the menu arena. Two independent callbacks,
 * the menu setup signal and the arena load event, each set a flag and call CheckComplete. Only
 * when both flags are true does it report completion, hide the loading panel and show the
 * requested menu. The target menu and passthrough data wait in fields until then.
 */
namespace Pellabex.Quaneno
{
	using Pellabex.Commands;
	using Pellabex.Signals;
	using Pellabex.UI;
	using Pellabex.Utils;
	using UnityEngine;
	using Zenject;

	public class ChangeToMenuCommandHandler : AsyncCommandHandler<ViewType, object>
	{
		#region Injected

		[Inject]
		private CameraController cameraController;

		[Inject]
		private MenuGameView.Factory menuGameViewFactory;

		[Inject]
		private MenuButtonsView.Factory menuButtonsViewFactory;

		[Inject]
		private ViewLauncher viewLauncher;

		[Inject]
		private ViewRegistry viewRegistry;

		[Inject]
		private ArenaManager arenaManager;

		[Inject]
		private MenuSetupCompleteSignal menuSetupCompleteSignal;

		[Inject]
		private ViewChangedSignal.Trigger viewChangedTrigger;

		#endregion

		#region Private fields

		private ViewType menuToLoad;

		private bool viewLoaded;
		private bool arenaLoaded;

		private object passthroughData;

		#endregion

		public override void Execute(ViewType menuToLoad, object passthroughData)
		{
			this.menuToLoad = menuToLoad;
			this.passthroughData = passthroughData;

			// Kill.
			viewRegistry.DestroyAll();
			// Both flags are reset on every Execute so completion needs a fresh pair of callbacks.
			viewLoaded = false;
			arenaLoaded = false;

			// Kill fight.
			if (App.fightController != null)
			{
				App.fightController.FinalizeAll();
				App.fightController = null;
			}

			// Set the camera renderer to main menu camera.
			cameraController.Initialize(new MainMenuCameraData());
			cameraController.SwitchTo<MainMenuCamera>();

			// Stop darken.
			Shader.DisableKeyword(ShaderKeywords.DARKEN_ON);

			var buttonsView = menuButtonsViewFactory.Create();
			menuSetupCompleteSignal.Event += OnMenuSetupComplete;
			viewRegistry.Add(buttonsView);

			var menuGameView = menuGameViewFactory.Create();
			viewRegistry.Add(menuGameView.gameObject);

			// Load Menu arena (if not already loaded).
			arenaManager.ArenaLoadComplete += OnArenaLoadComplete;
			arenaManager.SetActiveArena("arena_plinth");
		}

		private void OnMenuSetupComplete()
		{
			// Unsubscribes on the first signal so later menu setups don't re-enter this handler.
			menuSetupCompleteSignal.Event -= OnMenuSetupComplete;
			viewLoaded = true;
			CheckComplete();
		}

		private void CheckComplete()
		{
			if (arenaLoaded && viewLoaded)
			{
				OnComplete("arena_plinth");
				// The arena handler is unhooked only here, after both loads are done, even if the
				// arena finished first.
				arenaManager.ArenaLoadComplete -= OnArenaLoadComplete;

				ViewUtils.HideBlackLoadingPanel();

				// Show our view
				// Entering the menu is a full entry: the menu sets up its network and DLS on a forced activation.
				viewLauncher.ChangeView(menuToLoad, passthroughData, true);
				viewChangedTrigger.Fire(menuToLoad);
			}
		}

		private void OnArenaLoadComplete(string arenaid)
		{
			arenaLoaded = true;
			CheckComplete();
		}
	}
}
