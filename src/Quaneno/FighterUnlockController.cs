/*
 * Runs the fighter-unlock screen. Activate points the main-menu camera at the shared menu fighter
 * model, shows the unlocked fighter as a silhouette and wires the view's events. The view then
 * drives the sequence: the victory animation removes the silhouette and shakes the camera, and its
 * completion starts the card reveal. On close, the previously selected fighter is put back before
 * switching to the map view.
 */
using UnityEngine;
using Zenject;
using Pellabex.UI;
using Pellabex.DLS;

namespace Pellabex.Quaneno
{
	public class FighterUnlockController : ControllerBase<FighterUnlockView>
	{
		[Inject]
		private ViewLauncher viewLauncher;

		[Inject]
		private CameraController cameraController;

		private MenuFighterView menuFighterView;
		private int lastFighterIndex;

		public override void Activate (object passthroughData, bool force)
		{
			FighterUnlockView.Data data = passthroughData as FighterUnlockView.Data;

			// Remembered so that OnClose can put the user's own fighter back on the shared model
			// after the unlocked one has been shown.
			lastFighterIndex = Global.User.Fighter.ClassIndex;

			cameraController.GetCamera<MainMenuCamera>().GoToLevelUpViewPosition();
			cameraController.GetCamera<MainMenuCamera>().ClearSnapshot();

			menuFighterView = Object.FindObjectOfType<MenuFighterView>();
			menuFighterView.UpdateFighter(data.UnlockedFighterSM.InitialIndex);
			menuFighterView.EnableSilhouette();
			menuFighterView.RotateFighterParallel();

			// Deactivate removes these same three handlers, so a later Activate does not attach
			// them twice.
			view.Close += OnClose;
			view.PlayVictoryAnimation += OnPlayVictoryAnimation;
			view.VictoryAnimationComplete += OnVictoryAnimationComplete;

			view.Initialize(data);
		}

		private void OnPlayVictoryAnimation()
		{
			menuFighterView.DisableSilhouette();
			cameraController.GetCamera<MainMenuCamera>().StartShakeTween(0.1f, 0.5f);
			menuFighterView.TriggerVictoryAnimation();
		}

		private void OnVictoryAnimationComplete()
		{
			cameraController.GetCamera<MainMenuCamera>().GoToFighterUnlockedPosition();
			view.StartCardReveal();
		}

		private void OnClose (FighterUnlockView source)
		{
			menuFighterView.UpdateFighter(lastFighterIndex);
			menuFighterView.PostFighterUnlocked();

			DLSManager.DispatchEvent("ON_FIGHTER_UNLOCK_CLOSED");
			viewLauncher.ChangeView(ViewType.MapView, null);
		}

		public override void Deactivate (bool force)
		{
			view.PlayVictoryAnimation -= OnPlayVictoryAnimation;
			view.VictoryAnimationComplete -= OnVictoryAnimationComplete;
			view.Close -= OnClose;
		}
	}
}
