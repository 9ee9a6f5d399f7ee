/*
 * Shows the user's reward capsules and handles opening them. Activate subscribes to the refresh
 * signal and builds the capsule views. If the user has tournament rewards, it also shows a popup
 * for the first one and sends an open request. Clicking a capsule either opens the unlock screen
 * or starts an open request. The open callbacks fire the success or fail signal, and the fail
 * callback also shows an error popup.
 */
using Pellabex.UI;
using Pellabex.Quaneno.Controller;
using System.Collections.Generic;
using Zenject;

namespace Pellabex.Quaneno.Controller
{
    public class CapsuleListController : ControllerBase<CapsuleListView>
    {
        [Inject]
		private CapsuleView.Factory capsuleViewFactory;

        [Inject]
        private User user;

        [Inject]
        private ChangeViewCommand changeViewCommand;
        
        [Inject]
        private OpenRewardNetworkCommand openRewardNetworkCommand;
		
		[Inject]
		private Dictionary<string, SMReward> smRewards;

        [Inject]
        private Signals.RefreshViewSignal refreshViewSignal;

        [Inject]
        private PopupFactory popupFactory;
        
        [Inject]
        private Signals.CapsuleOpenSuccessSignal.Trigger capsuleOpenSuccessTrigger;
        
        [Inject] 
        private Signals.CapsuleOpenFailSignal.Trigger capsuleOpenFailTrigger;
        
        /// <summary>
        /// Keeps the capsule views built so far, so that their click handlers can be detached on
        /// the next rebuild; otherwise old views would still call OnCapsuleClick.
        /// </summary>
        private readonly List<CapsuleView> capsuleViews = new List<CapsuleView>();


        /// <summary>
        /// Only the refresh handler is detached here. Activate adds it each time, so two Activate
        /// calls without a Deactivate between them would make each refresh rebuild twice.
        /// </summary>
        public override void Deactivate(bool force)
        {
            refreshViewSignal.Event -= this.OnRefreshView;
        }


        public override void Activate(object passthroughData, bool force)
		{
            refreshViewSignal.Event += this.OnRefreshView;
            
            this.BuildCapsules();
            
            //check if we received new crates from tournaments that we havent shown
            if (user.TournamentRewards.Length > 0)
            {
	            // Only the first tournament reward is shown on each activation. Its rewardId must
	            // be a key of smRewards, or the indexer throws KeyNotFoundException.
	            var userReward = user.TournamentRewards[0];
	            var rewardData = new CapsuleData(userReward, this.smRewards[userReward.rewardId], null);
	            popupFactory.CreatePopup(rewardData);

	            // The popup is created before the request is sent, in the same order as
	            // TryOpenCapsule.
	            this.openRewardNetworkCommand.Execute(this.OnOpenSuccess, this.OnOpenFail, rewardData);
            }
		}


        private void BuildCapsules()
        {
            foreach (var capsuleView in this.capsuleViews)
            {
                capsuleView.CapsuleClick -= this.OnCapsuleClick;
            }
            this.capsuleViews.Clear();

            view.ClearCapsules();
            view.EnableSlots();

	        // With null rewards the view is left cleared, with its slots enabled and no capsules.
	        if (user.Rewards == null) return;
	        
	        // Runs before the loop reads each reward's slotIndex.
	        user.AssignRewardSlots();

	        // Only the first four entries are considered. With six rewards, indices 0 to 3 are
	        // used, and a null entry among them adds no capsule.
	        for (int i = 0; i < System.Math.Min(4, user.Rewards.Length); i++)
	        {
		        var rewardData = user.Rewards[i];
		        if (rewardData != null)
		        {
			        var capsuleData = new CapsuleData(rewardData, this.smRewards[rewardData.rewardId]);
			        var capsule = this.capsuleViewFactory.Create(capsuleData);
			        capsule.CapsuleClick += this.OnCapsuleClick;
			        this.capsuleViews.Add(capsule);
			        
			        // The capsule goes into the slot given by the reward's slotIndex, not by the
			        // loop index.
			        view.AddCapsule(rewardData.slotIndex, capsule);
		        }
	        }
        }
        
        
        private void OnRefreshView()
        {
            this.BuildCapsules();
        }


        private void OnCapsuleClick(CapsuleView source)
        {
            DLS.DLSManager.DispatchEvent("ON_CRATE_CLICK");
            CapsuleUnlockData data = new CapsuleUnlockData(source.transform, source.Data);
            // Locked or unlocking capsules go to the unlock screen and unlocked ones are opened.
            // Any other state does nothing beyond the event sent above.
            if (data.CapsuleData.IsLocked || data.CapsuleData.IsUnlocking)
            {
                changeViewCommand.Execute(ViewType.CapsuleUnlockView, data, false);
            }
            else if (data.CapsuleData.IsUnlocked)
            {
                this.TryOpenCapsule(data.CapsuleData);
            }
        }
        

        public void TryOpenCapsule(CapsuleData capsuleData)
        {
            popupFactory.CreatePopup(capsuleData);
            this.openRewardNetworkCommand.Execute(this.OnOpenSuccess, this.OnOpenFail, capsuleData);
        }
        
        
        //---------------------------------------------------------------------
        // Events
        //---------------------------------------------------------------------

        private void OnOpenFail(Net.ServerError error)
        {
            capsuleOpenFailTrigger.Fire();
            popupFactory.CreatePopup(new ErrorPopupView.Data("error_generic_title", "error_unable_to_open_reward", "ok"));   
        }
        
   
        private void OnOpenSuccess(object data)
        {
            // If the payload is not a RewardData this is null, and the null is still fired.
            var rewardData = data as RewardData;
            capsuleOpenSuccessTrigger.Fire(rewardData);     
            DLS.DLSManager.DispatchEvent("ON_CRATE_OPEN");
        }
    }
}
