/*
 * Synchronously clears all views, finalizes and drops any running fight, and switches to the
 * main-menu camera. It then opens the reconnect lobby view with the fight config as its data and
 * no sound. It waits for no arena or setup callbacks, unlike the menu handler.
 */
namespace Pellabex.Quaneno
{
	using Zenject;
	using Zenject.Commands;
	using Pellabex.UI;

    public class ChangeToReconnectLobbyCommandHandler : ICommandHandler<FightControllerConfig>
	{
		[Inject]
		private ViewRegistry viewRegistry;

		[Inject]
		private ViewLauncher viewLauncher;

		[Inject]
		private CameraController cameraController;

		public void Execute(FightControllerConfig config)
		{
			viewRegistry.DestroyAll();

			// Kill fight.
			if (App.fightController != null)
			{
				App.fightController.FinalizeAll();
				App.fightController = null;
			}

			// Set the camera renderer to main menu camera.
			cameraController.Initialize(new MainMenuCameraData());
			cameraController.SwitchTo<MainMenuCamera>();

			// Launch reconnect view.
			viewLauncher.ChangeView(ViewType.ReconnectLobby, config, playSound: false);
		}
	}
}
