/*
 * Assigns a dye to one of the fighter's two dye slots. The player can pick the slot and the dye in
 * either order. Once both are chosen, the working model is updated, the view and the menu fighter
 * are redrawn, and the selection is cleared. Activate first syncs the working model to the user's
 * saved dyes for the current class.
 */
using UnityEngine;

namespace Pellabex.Quaneno.Controller {
	public class CustomiseDyeController : UI.ControllerBase<CustomiseDyeView> {
		[Zenject.Inject] private User user;
		[Zenject.Inject] private CustomiseWorkingModel customiseWorkingModel;
		[Zenject.Inject] private ClassTacticsWorkingModel classTacticsWorkingModel;

		private FighterDye dyeToChange;

		private MenuFighterView menuFighterView;
		/// <summary>
		/// -1 means no slot is picked; 0 is dye A and 1 is dye B.
		/// </summary>
		private int selectedSlotIndex = -1;

		public override void Activate(object passthroughData, bool force) {
			menuFighterView = Object.FindObjectOfType<MenuFighterView>();

			FighterDye dyeA, dyeB;
			user.Fighter.GetDyesForClass(classTacticsWorkingModel.ClassIndex, out dyeA, out dyeB);

			customiseWorkingModel.SyncDyesToUser(dyeA, dyeB);
			view.ClearDyes();

			view.DyeSelect += OnDyeSelect;
			view.DyeSlotSelect += OnDyeSlotSelect;
			view.Cancel += OnCancel;

			view.Populate(user.Fighter.Dyes, customiseWorkingModel.DyeA, customiseWorkingModel.DyeB);
			Reset();
		}

		public override void Deactivate(bool force) {
			view.DyeSelect -= OnDyeSelect;
			view.DyeSlotSelect -= OnDyeSlotSelect;
			view.Cancel -= OnCancel;

			view.ClearDyes();
		}

		private void OnCancel() {
			Reset();
		}

		private void OnDyeSlotSelect(int index) {
			// Picking the slot that is already selected cancels the whole pending choice.
			if (index == selectedSlotIndex) {
				Reset();
				return;
			}

			selectedSlotIndex = index;
			TrySwapDyes();
		}

		private void OnDyeSelect(FighterDye dye) {
			// Picking the same dye again likewise clears both the dye and any chosen slot.
			if (dye == dyeToChange) {
				Reset();
				return;
			}

			dyeToChange = dye;
			TrySwapDyes();
		}

		private void TrySwapDyes() {
			// Example: choosing slot 1 and then dye X makes the second call find both set, so
			// UpdateDyeB(X) runs.
			if (selectedSlotIndex == -1 || dyeToChange == null) {
				return;
			}

			if (selectedSlotIndex == 0) {
				customiseWorkingModel.UpdateDyeA(dyeToChange);
			}

			if (selectedSlotIndex == 1) {
				customiseWorkingModel.UpdateDyeB(dyeToChange);
			}

			view.UpdateDyes(customiseWorkingModel.DyeA, customiseWorkingModel.DyeB);
			// Uses the MenuFighterView found in Activate, so one must exist in the scene by then.
			menuFighterView.UpdateDyes(customiseWorkingModel.DyeA, customiseWorkingModel.DyeB);

			Reset();
		}

		private void Reset() {
			view.CancelSwap();

			selectedSlotIndex = -1;
			dyeToChange = null;
		}
	}
}
