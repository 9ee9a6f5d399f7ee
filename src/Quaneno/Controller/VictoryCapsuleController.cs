/*
 * Runs the victory capsule view. Activation builds the view from the user and rebuilds it on each
 * refresh signal. Clicking the capsule shows a capsule popup for the user's first victory reward
 * and sends an open-reward network request. On success the view's open handler runs and a success
 * signal fires with the returned reward; on failure a fail signal fires and a generic error popup
 * appears.
 */
using Zenject;
using Pellabex.UI;
using Pellabex.Signals;
using System.Collections.Generic;
using Pellabex.Quaneno.Net;
using Pellabex.Quaneno;
using Pellabex.Utils;

namespace Pellabex.Quaneno.Controller
{
	public class VictoryCapsuleController : ControllerBase<VictoryCapsuleView>
	{
        [Inject]
        RefreshViewSignal refreshViewSignal;
        [Inject]
        ChangeViewCommand changeViewCommand;
        [Inject]
        OpenRewardNetworkCommand openRewardNetworkCommand;
        [Inject]
        Dictionary<string, SMReward> smRewards;
        [Inject]
        PopupFactory popupFactory;
        [Inject]
        User user;
        [Inject]
        RefreshViewSignal.Trigger refreshViewTrigger;
        [Inject]
        CapsuleOpenSuccessSignal.Trigger capsuleOpenSuccessTrigger;
        [Inject]
        CapsuleOpenFailSignal.Trigger capsuleOpenFailTrigger;

        public VictoryCapsuleController ()
		{
		}

        public override void Activate(object passthroughData, bool force)
        {
            refreshViewSignal.Event += OnRefreshView;
            BuildVictoryCapsule();
        }

        void BuildVictoryCapsule()
        {
            // Removing the handler before adding it keeps exactly one subscription however many
            // times refreshes rebuild the view.
            view.VictoryCapsuleClick -= OnVictoryCapsuleClick;
            view.Initialize(user);
            view.VictoryCapsuleClick += OnVictoryCapsuleClick;
        }

        private void OnVictoryCapsuleClick()
        {
            // The click checks the first reward through view.User, while TryOpenCapsule reads the
            // injected user; the list must hold at least one entry, or indexing throws.
            if (view.User.VictoryRewards[0] != null)
            {
                TryOpenCapsule();
            }
        }

        public void TryOpenCapsule()
        {
            FighterRewardData fighterRewardData = user.VictoryRewards[0];
            // The reward id must be a key in smRewards, or the dictionary lookup throws before any
            // popup or request happens.
            CapsuleData capsuleData = new CapsuleData(fighterRewardData, smRewards[fighterRewardData.rewardId], null);
            // The popup is created before the request is sent, so it is already showing when the
            // result returns.
            popupFactory.CreatePopup(capsuleData);
            openRewardNetworkCommand.Execute(OnOpenSuccess, (ServerError error) => OnOpenFail(error), capsuleData);
        }

        private void OnOpenFail(ServerError error)
        {
            capsuleOpenFailTrigger.Fire();
            popupFactory.CreatePopup(new ErrorPopupView.Data("error_generic_title", "error_unable_to_open_reward", "ok"));
        }

        private void OnOpenSuccess(object data)
        {
            view.OnVictoryCapsuleOpen();
            // If data is not a RewardData, reward is null, and the success signal still fires with
            // it.
            RewardData reward = data as RewardData;            
            capsuleOpenSuccessTrigger.Fire(reward);
        }

        public void OnRefreshView()
        {
            BuildVictoryCapsule();
        }

        public override void Deactivate( bool force )
		{
            refreshViewSignal.Event -= OnRefreshView;
            view.VictoryCapsuleClick -= OnVictoryCapsuleClick;
        }
	}
}
