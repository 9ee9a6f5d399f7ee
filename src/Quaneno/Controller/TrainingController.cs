/*
 * Drives the training view from the user's first free reward. Activate subscribes to the refresh
 * signal and builds the view, and every refresh rebuilds it. A build pairs that reward with its
 * SMReward, looked up by rewardId, into a CapsuleData for the view, then hooks the click handler.
 * A click on an unlocked capsule shows a popup and runs the open-reward network command. That
 * command's success or failure callback fires the matching signal, and failure also shows an error
 * popup. Deactivate drops both subscriptions.
 */
using System.Collections.Generic;
using Zenject;
using Pellabex.Quaneno.Net;
using Pellabex.UI;
using Pellabex.Signals;

namespace Pellabex.Quaneno.Controller
{
	public class TrainingController : ControllerBase<TrainingView>
	{
		[Inject]
		private RefreshViewSignal refreshViewSignal;

		[Inject]
		private ChangeViewCommand changeViewCommand;
		
		[Inject]
		private OpenRewardNetworkCommand openRewardNetworkCommand;
		
		[Inject]
		private Dictionary<string, SMReward> smRewards;

		[Inject]
		private PopupFactory popupFactory;

		[Inject]
		private User user;

		[Inject]
		private RefreshViewSignal.Trigger refreshViewTrigger;
		
		[Inject]
		private CapsuleOpenSuccessSignal.Trigger capsuleOpenSuccessTrigger;

		[Inject]
		private CapsuleOpenFailSignal.Trigger capsuleOpenFailTrigger;

		public override void Activate(object passthroughData, bool force)
		{
			refreshViewSignal.Event += OnRefreshView;

			BuildTraining();
		}
		
		void BuildTraining()
		{
			// Unhooked first so repeated builds keep at most one click handler; if there is no
			// reward data the handler stays off.
			view.TrainingClick -= OnTrainingClick;

			if (user.FreeRewards == null)
			{
				return;
			}

			var trainingData = user.FreeRewards[0];

			if (trainingData != null)
			{
				// The Dictionary indexer throws KeyNotFoundException when rewardId has no entry in
				// smRewards.
				var smReward = smRewards[trainingData.rewardId];
				var capsuleData = new CapsuleData(trainingData, smReward, null);

				view.Initialize(capsuleData);

				view.TrainingClick += OnTrainingClick;
			}
		}

		void OnTrainingClick()
		{
			if (view.Data.IsUnlocked)
			{
				TryOpenCapsule(view.Data);
			}
		}
		
		public void TryOpenCapsule(CapsuleData capsuleData)
		{
			popupFactory.CreatePopup(capsuleData);

			openRewardNetworkCommand.Execute(OnOpenSuccess, OnOpenFail, capsuleData);
		}

		void OnOpenFail(ServerError error)
		{
			capsuleOpenFailTrigger.Fire();

			var data = new ErrorPopupView.Data(
				"error_generic_title",
				"error_unable_to_open_reward",
				"ok",
				null,
				string.Empty,
				null,
				true);

			popupFactory.CreatePopup(data);
		}

		void OnOpenSuccess(object data)
		{
			// The as cast yields null when data is not a RewardData, and that null is still passed
			// to the success signal.
			var rewardData = data as RewardData;

			capsuleOpenSuccessTrigger.Fire(rewardData);
		}
		
		public void OnRefreshView()
		{
			BuildTraining();
		}

		public override void Deactivate(bool force)
		{
			refreshViewSignal.Event -= OnRefreshView;
			view.TrainingClick -= OnTrainingClick;
		}
	}
}
