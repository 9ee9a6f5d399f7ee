/*
 * Shows the user's two free reward crates and opens the first one when it is clicked. Activate
 * subscribes to the refresh signal and builds the crates, and every refresh rebuilds them from
 * user.FreeRewards and the injected reward lookup. Opening shows a popup for the crate and runs
 * the network command. The outcome is reported through the success or fail signal, and a failure
 * also adds a generic error popup. Deactivate removes both the refresh handler and the click
 * handler.
 */
using UnityEngine;
using Pellabex.Quaneno.Net;
using Pellabex.Quaneno.Model;
using Zenject;
using Pellabex.Signals;
using System.Collections.Generic;
using Pellabex.UI;
using Pellabex.Assets;
using Pellabex.Quaneno.Controller;

namespace Pellabex.Quaneno.Controller
{
	public class FreeCrateController : ControllerBase<FreeCrateView>
	{
        [Inject] RefreshViewSignal refreshViewSignal;

        [Inject] ChangeViewCommand changeViewCommand;
        [Inject] OpenRewardNetworkCommand openRewardNetworkCommand;

        [Inject] Dictionary<string, SMReward> smRewards;
        [Inject] PopupFactory popupFactory;
        [Inject] User user;

        [Inject] RefreshViewSignal.Trigger refreshViewTrigger;
        [Inject] CapsuleOpenSuccessSignal.Trigger crateOpenSuccessTrigger;
        [Inject] CapsuleOpenFailSignal.Trigger crateOpenFailTrigger;

        public FreeCrateController()
        {
        }

        public override void Activate(object passthroughData, bool force)
        {
            // Refresh view signal
            refreshViewSignal.Event += OnRefreshView;

            // Initialise Free Crate
            BuildFreeCrate();
        }

        private void BuildFreeCrate()
        {
            // Removed first, so rebuilding on each refresh leaves at most one click handler
            // attached, and none when there are no rewards to show.
            view.FreeCrateClick -= OnFreeCrateClick;

            if (user.FreeRewards == null)
            {
                return;
            }

            FighterRewardData rewardData0 = user.FreeRewards[0];
            FighterRewardData rewardData1 = user.FreeRewards[1];

            if (rewardData0 != null)
            {
                // Both reward ids must be keys in smRewards, because the dictionary indexer throws
                // otherwise.
                SMReward smReward0 = smRewards[rewardData0.rewardId];
                SMReward smReward1 = smRewards[rewardData1.rewardId];

                CapsuleData capsuleData0 = new CapsuleData(rewardData0, smReward0, null);
                CapsuleData capsuleData1 = new CapsuleData(rewardData1, smReward1, null);

                view.Initialize(capsuleData0, capsuleData1);

                view.FreeCrateClick += OnFreeCrateClick;
            }
        }

        private void OnFreeCrateClick()
        {
            // Only the first crate responds to clicks, and only while it is unlocked.
            if (view.Crate0Data.IsUnlocked)
            {
                TryOpenCrate(view.Crate0Data);
            }
        }

        public void TryOpenCrate(CapsuleData capsuleData)
        {
            popupFactory.CreatePopup<CapsuleData>(capsuleData);

            openRewardNetworkCommand.Execute(OnOpenSuccess, OnOpenFail, capsuleData);
        }

        private void OnOpenFail(ServerError error)
        {
            crateOpenFailTrigger.Fire();

            popupFactory.CreatePopup<ErrorPopupView.Data>(new ErrorPopupView.Data("error_generic_title", "error_unable_to_open_reward", "ok", null, string.Empty, null, true));
        }

        private void OnOpenSuccess(object data)
        {
            // The as-cast yields null if data is not a RewardData, and that null is what gets
            // fired.
            RewardData rewardData = data as RewardData;

            crateOpenSuccessTrigger.Fire(rewardData);
        }

        public void OnRefreshView()
        {
            BuildFreeCrate();
        }

        public override void Deactivate(bool force)
        {
            refreshViewSignal.Event -= OnRefreshView;

            view.FreeCrateClick -= OnFreeCrateClick;
        }
    }
}
