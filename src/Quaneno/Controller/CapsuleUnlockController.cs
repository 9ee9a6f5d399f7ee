/*
 * Runs the capsule popup. Activate fills the view from the passthrough data and the user's
 * rewards, then hooks the two button events. The open button either starts an unlock request for a
 * locked capsule or opens an unlocked one. The open-now button opens the capsule if the user has
 * enough hard currency, and otherwise shows an out-of-currency popup. The lockInteractions flag
 * blocks repeat clicks while a request is pending, and each network callback clears it again.
 * Deactivate removes the same event hooks and tutorial actions.
 */
using Pellabex.DLS;
using Pellabex.Quaneno.Net;
using Pellabex.Signals;
using Pellabex.UI;
using System.Linq;
using Zenject;

namespace Pellabex.Quaneno.Controller {
    public class CapsuleUnlockController : ControllerBase<CapsuleUnlockView> {
        [Inject] private User user;
        [Inject] private UnlockRewardNetworkCommand unlockRewardNetworkCommand;
        [Inject] private OpenRewardNetworkCommand openRewardNetworkCommand;
        [Inject] private RefreshViewSignal.Trigger refreshViewTrigger;
        [Inject] private PopupFactory popupFactory;
        [Inject] private CapsuleOpenSuccessSignal.Trigger capsuleOpenSuccessTrigger;
        [Inject] private CapsuleOpenFailSignal.Trigger capsuleOpenFailTrigger;

        /// <summary>
        /// Replaced on each Activate by an `as` cast, so the click handlers below need the
        /// passthrough object to be a CapsuleUnlockData.
        /// </summary>
        private CapsuleUnlockData capsuleUnlockData;
        /// <summary>
        /// Set just before a request starts; every click handler returns at once while it is true,
        /// and each success or fail callback resets it.
        /// </summary>
        private bool lockInteractions;

        public override void Activate(object passthroughData, bool force) {
            capsuleUnlockData = passthroughData as CapsuleUnlockData;

            var rewards = user.Rewards.ToList();
            view.Populate(capsuleUnlockData, rewards);

            view.OpenClick += OnOpenClick;
            view.OpenNowClick += OnOpenNowClick;

            // The pulse actions are registered only while the tutorial is unfinished, and
            // Deactivate tests the same flag before unregistering them.
            if (!Global.TutorialComplete) {
                DLSManager.RegisterAction("CapsuleUnlockView.EnableUnlockPulse", view.EnableUnlockButtonPulse);
                DLSManager.RegisterAction("CapsuleUnlockView.DisableUnlockPulse", view.DisableUnlockButtonPulse);
            }

            DLSManager.DispatchEvent("ON_CRATE_UNLOCK_POPUP");
        }

        public override void Deactivate(bool force) {
            view.OpenClick -= OnOpenClick;
            view.OpenNowClick -= OnOpenNowClick;

            if (!Global.TutorialComplete) {
                DLSManager.Unregister("CapsuleUnlockView.EnableUnlockPulse");
                DLSManager.Unregister("CapsuleUnlockView.DisableUnlockPulse");
            }
        }

        private void OnOpenClick(CapsuleUnlockView source) {
            if (lockInteractions) {
                return;
            }

            // A locked capsule closes the view before the unlock request goes out, so the unlock
            // callbacks only refresh through a signal or show a popup.
            if (capsuleUnlockData.CapsuleData.IsLocked) {
                DLSManager.DispatchEvent("ON_CRATE_UNLOCK_STARTED");

                lockInteractions = true;

                view.Close();

                unlockRewardNetworkCommand.Execute(OnUnlockSuccess, OnUnlockFail, capsuleUnlockData.CapsuleData.Id);
            } else if (capsuleUnlockData.CapsuleData.IsUnlocked) {
                lockInteractions = true;

                TryOpenCapsule(capsuleUnlockData.CapsuleData);
            }
        }

        private void OnOpenNowClick(CapsuleUnlockView source) {
            if (lockInteractions) {
                return;
            }

            // Example: with 50 hard currency and a cost of 50, the >= test passes and the capsule
            // opens; with 49 the view closes and the popup appears instead.
            if (user.HardCurrency >= capsuleUnlockData.CapsuleData.OpenNowCost) {
                lockInteractions = true;

                TryOpenCapsule(capsuleUnlockData.CapsuleData);
            } else {
                view.Close();
                popupFactory.CreatePopup<OutOfCurrencyPopupView.Data>(new OutOfCurrencyPopupView.Data("gems", false));
            }
        }

        /// <summary>
        /// Shows a popup for the capsule first, then starts the open request, whose result arrives
        /// in OnOpenSuccess or OnOpenFail.
        /// </summary>
        public void TryOpenCapsule(CapsuleData capsuleData) {
            popupFactory.CreatePopup<CapsuleData>(capsuleData);

            openRewardNetworkCommand.Execute(OnOpenSuccess, OnOpenFail, capsuleData);
        }

        private void OnOpenFail(ServerError error) {
            capsuleOpenFailTrigger.Fire();

            lockInteractions = false;
            view.Close();
            popupFactory.CreatePopup<ErrorPopupView.Data>(
                new ErrorPopupView.Data("error_generic_title",
                    "error_unable_to_open_reward",
                    "ok",
                    null,
                    string.Empty,
                    null,
                    true));
        }

        /// <summary>
        /// If the payload is not RewardData, rewardData is null and is still passed to the success
        /// signal.
        /// </summary>
        private void OnOpenSuccess(object data) {
            lockInteractions = false;

            var rewardData = data as RewardData;

            capsuleOpenSuccessTrigger.Fire(rewardData);
            view.Close();
        }

        private void OnUnlockFail(ServerError error) {
            lockInteractions = false;

            popupFactory.CreatePopup<ErrorPopupView.Data>(new ErrorPopupView.Data("error_generic_title", "error_unable_to_unlock_reward", "ok", null));
        }

        /// <summary>
        /// A successful unlock does not open the capsule; it only fires a refresh so the view can
        /// show the new state.
        /// </summary>
        private void OnUnlockSuccess(object obj) {
            lockInteractions = false;

            refreshViewTrigger.Fire();
        }
    }

    public class CapsuleUnlockData {
        public CapsuleUnlockData(UnityEngine.Transform slotTransform, CapsuleData capsuleData) {
            SlotTransform = slotTransform;
            CapsuleData = capsuleData;
        }

        public UnityEngine.Transform SlotTransform { get; private set; }

        public CapsuleData CapsuleData { get; private set; }
    }
}
