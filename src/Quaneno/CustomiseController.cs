/*
 * Runs the customise screen. On a forced activation it moves the main menu camera to its close-up
 * position and sets the menu fighter to idle. It listens for main view changes from Initialise
 * until Destroyed. When the user leaves this view with unsaved changes, it sends a snapshot of the
 * working model to the server. A rooster refresh signal makes the view check its roosters again.
 */
using Pellabex.Quaneno.Net;
using Pellabex.DLS;
using Pellabex.Signals;
using Pellabex.UI;
using UnityEngine;
using Zenject;

namespace Pellabex.Quaneno {
	public class CustomiseController : ControllerBase<CustomiseView> {
		[Inject] private ChangeViewCommand changeViewCommand;
		[Inject] private CameraController cameraController;
		[Inject] private SelectCustomisationNetworkCommand selectCustomisationNetworkCommand;
		[Inject] private MainViewChangedSignal mainViewChangedSignal;
		[Inject] private CustomiseWorkingModel customiseWorkingModel;
		[Inject] private PopupFactory popupFactory;
		[Inject] private RefreshRoostersSignal refreshRoostersSignal;

		private MenuFighterView menuFighterView;

		public override void Activate(object passthroughData, bool force) {
			// A non-forced activation leaves the camera and fighter as they are.
			if (!force) {
				return;
			}

			SwitchToCloseUpCamera();

			menuFighterView = Object.FindObjectOfType<MenuFighterView>();
			menuFighterView.Idle();
		}

		public override void Initialise() {
			mainViewChangedSignal.Event += OnMainViewChanged;
			refreshRoostersSignal.Event += OnRefreshRoosters;

			// Both signals are hooked before the base initialisation runs.
			base.Initialise();
		}

		public override void Destroyed() {
			mainViewChangedSignal.Event -= OnMainViewChanged;
			refreshRoostersSignal.Event -= OnRefreshRoosters;
		}

		private void OnMainViewChanged(ViewType previousView, ViewType newView) {
			// Reacts only when this view is the one being left; arriving here is ignored.
			if (previousView != view.ViewType) {
				return;
			}

			if (customiseWorkingModel.HasChanged) {
				// No success callback is given; a failure only shows an error popup, and the
				// working model is sent as a snapshot.
				selectCustomisationNetworkCommand.Execute(null,
					e => {
						popupFactory.CreatePopup<ErrorPopupView.Data>(new ErrorPopupView.Data("error_generic_title", "error_unable_to_save_customisations", "ok", null));
					},
					customiseWorkingModel.Snapshot());
			}
		}

		private void OnRefreshRoosters() {
			view.CheckForRoosters();
		}

		private void SwitchToCloseUpCamera() {
			cameraController.GetCamera<MainMenuCamera>().GoToCustomiseMenuPosition();

			// The camera snapshot is cleared after the move.
			cameraController.GetCamera<MainMenuCamera>().ClearSnapshot();
		}

		public override void Deactivate(bool force) {
			
		}
	}
}
