/*
 * Runs the main menu screen. It turns view events into navigation commands, refreshes menu state
 * on each activation and plays the post-fight result sequence. Activate always registers the
 * tutorial-script (DLS) button actions and the refresh handler, which Deactivate removes again.
 * Its camera reset, news refresh, network subscriptions and script start run only on a forced or
 * first activation. A FightResultData passed to Activate builds a timed GoTweenFlow of result
 * icons, reward capsule, gold award and rank change; the fight button and main raycaster stay off
 * until it ends, and then any unlocked fighter is shown. A fight press goes through a network sync
 * and a full-reward-slot warning before matchmaking, or starts a scripted tutorial fight while the
 * tutorial is incomplete.
 */
using UnityEngine;
using Pellabex.Utils;
using Pellabex.Assets;
using Pellabex.DLS;
using Pellabex.UI;
using Zenject;
using System.Collections.Generic;
using UnityEngine.UI;
using Pellabex.Quaneno.Model;
using Pellabex.Quaneno.Net;
using Pellabex.Quaneno.Enjin;
using Pellabex.Signals;
using System;

namespace Pellabex.Quaneno.Controller
{
    public class MainMenuController : ControllerBase<MainMenuView>
    {

        [Inject] private ChangeViewCommand changeViewCommand;
        [Inject] private TournamentSelectedSignal.Trigger tournamentSelectedTrigger;
        [Inject] private User user;
        [Inject] private LaunchTrainingFightCommand launchTrainingFightCommand;
        [Inject] private LaunchTutorialFightCommand launchTutorialFightCommand;
        [Inject] private PopupFactory popupFactory;
        [Inject] private CameraController cameraController;
        [Inject] private ViewRegistry viewRegistry;
        [Inject] private MenuSetupCompleteSignal.Trigger menuSetupCompleteSignalTrigger;
        [Inject] private CheckNetworkSyncThenLaunchCommand checkNetworkSyncThenLaunchCommand;
        [Inject] private ViewLauncher viewLauncher;
        [Inject] private GetNewsFeedNetworkCommand getNewsFeedNetworkCommand;
        [Inject] private NewsFeedModel newsFeedModel;
        [Inject] private GetMessagesNetworkCommand getMessagesNetworkCommand;
        [Inject] private RefreshViewSignal refreshViewSignal;
        [Inject] private RefreshViewSignal.Trigger refreshViewTrigger;
        [Inject] private GraphicRaycaster mainRaycaster;
        [Inject] private OpenRankViewSignal openRankViewSignal;
        [Inject] private UpdateSoftCurrencyDisplaySignal.Trigger updateSoftCurrencyTrigger;

        /// <summary>
        /// True until the first activation, which is a full entry even without force: a menu built
        /// again after a fight is first shown by the result's OK or a screen's close.
        /// </summary>
        private bool firstActivation = true;
        /// <summary>
        /// Empty means no fighter was unlocked. It is set from each non-training fight result and
        /// read once the result animations finish.
        /// </summary>
        private string unlockedFighterId = string.Empty;

        /// <summary>
        /// True while the result icons animate; OnMultiplayerSelected ignores fight presses until
        /// ProcessPostMenuAnimationComplete clears it.
        /// </summary>
        private bool blockFightButton;

        private GoTweenFlow resultIconFlow;
        private FightResultData fightResult;

        /// <summary>
        /// Once a full entry with the tutorial complete sets this, later forced activations skip
        /// the network subscriptions, message requests and script start until Initialise resets it.
        /// </summary>
        private bool processingDLS;

        /// <summary>
        /// Upcoming tournament news found by CheckForTournamentNews and handed to the tournament
        /// view; null until one is found.
        /// </summary>
        private NewsItem tournamentNewsItem;

        public override void Initialise()
        {
            view.ViewStarted += OnViewstarted;
            view.Initialise();
            view.MultiplayerSelected += OnMultiplayerSelected;
            view.RaidSelected += OnRaidSelected;
            view.TournamentSelected += OnTournamentSelected;
            view.NewsFeedSelected += OnNewsFeedSelected;
            view.CheckForTournamentData += OnCheckForTournamentData;
            openRankViewSignal.Event += OnOpenRank;

            processingDLS = false;

            BackButtonManager.Register(OnBackButton);
        }

        // A menu built again (after a fight) registers its own.
        public override void Destroyed()
        {
            BackButtonManager.Unregister(OnBackButton);
        }

        private void OnOpenRank()
        {
            view.HideUI();
            view.ShowRankInfo();
        }

        private void OnBackButton()
        {
            if (Global.TutorialComplete)
            {
                App.Instance.ShowSendToBackgroundPopup();
            }
        }

        private void OnNewsFeedSelected(object source)
        {
            viewLauncher.ChangeView(ViewType.NewsFeed, null, true);
        }

        private void OnTournamentSelected(object source)
        {
            viewLauncher.ChangeView(ViewType.TournamentView, tournamentNewsItem, true);
        }

        private void OnViewstarted(IView source)
        {
            // Unsubscribes itself so MenuSetupCompleteSignal fires only for the first view start.
            view.ViewStarted -= OnViewstarted;

            menuSetupCompleteSignalTrigger.Fire();
        }

        private void OnRaidSelected(object source)
        {
            // Four or more held rewards count as full. The popup's accept still opens the raid
            // lobby, and its cancel option passes no callback.
            if (Global.User.Rewards != null && Global.User.Rewards.Length >= 4)
            {
                popupFactory.CreatePopup(new ErrorPopupView.Data("reward_slot_full_title", "reward_slot_full", "option_accept", OnFullRewardSlotPopupAcceptRaid, "option_cancel", null, true));
            }
            else
            {
                changeViewCommand.Execute(ViewType.RaidLobby, -1);
            }
        }

        private void OnFullRewardSlotPopupAcceptRaid()
        {
            changeViewCommand.Execute(ViewType.RaidLobby, -1);
        }

        public override void Activate(object passthroughData, bool force)
        {
            force |= firstActivation;
            firstActivation = false;

            view.ProcessMatchmakingSessionTime();

            // Requires a MenuFighterView in the scene; FindObjectOfType returns null otherwise and
            // the call throws.
            UnityEngine.Object.FindObjectOfType<MenuFighterView>().Cycle();

            if (force)
            {
                cameraController.GetCamera<MainMenuCamera>().GoToMainMenuPosition();
                cameraController.GetCamera<MainMenuCamera>().ClearSnapshot();
            }

            if (force)
            {
                UpdateNewsButton();
            }

            // Only a fight result passed through starts the result sequence; any other passthrough
            // object, or null, skips it.
            FightResultData data = passthroughData as FightResultData;
            if (data != null)
            {
                SetupResultIcons(data);
            }

            if (Global.TutorialComplete)
            {
                if(!processingDLS && force)
                {
                    // Removing before adding keeps a single subscription per handler across
                    // repeated entries, because removing a handler that was never added does
                    // nothing.
                    NetworkManager.OnGameClientMessage -= NetworkManagerOnGameClientMessage;
                    NetworkManager.OnGameClientErrorMessage -= NetworkManagerOnGameClientErrorMessage;
                    NetworkManager.OnGameClientMessage += NetworkManagerOnGameClientMessage;
                    NetworkManager.OnGameClientErrorMessage += NetworkManagerOnGameClientErrorMessage;
                    getMessagesNetworkCommand.Execute();
                    NetworkManager.SendGetTournamentMessage();

                    // Clears the registered script actions, loads the main menu tutorial script
                    // from its text asset and dispatches the entry event.
                    DLSManager.ResetDLSActions();
                    DLSManager.ProcessDLSData(AssetManager.GetUnityAsset<TextAsset>("tutorial_main_menu").text);
                    processingDLS = true;
                    DLSManager.DispatchEvent("ON_MAIN_MENU_ENTER");

                    // An extra script event is dispatched while the user's name still equals
                    // "You".
                    if (Global.User.Name == "You")
                    {
                        DLSManager.DispatchEvent("ON_USERNAME_NOT_SELECTED");
                    }
                }

                view.ShowFightButton();
            }

            // These registrations run on every activation and pair one for one with the Unregister
            // calls in Deactivate.
            DLSManager.RegisterAction("MainMenu.DisableFightButton", view.DisableFightButton);
            DLSManager.RegisterAction("MainMenu.EnableFightButton", view.EnableFightButton);
            DLSManager.RegisterAction("MainMenu.DisableFightButtonPulse", view.DisableFightButtonPulse);
            DLSManager.RegisterAction("MainMenu.EnableFightButtonPulse", view.EnableFightButtonPulse);
            DLSManager.RegisterAction("MainMenu.ShowVictoryBar", view.ShowVictoryBar);
            DLSManager.RegisterAction("MainMenu.ShowVictoryCrateInfo", view.ShowVictoryCratePopUp);

            // Deactivate removes this again, so the refresh handler is attached only while the
            // menu is active.
            refreshViewSignal.Event += OnRefreshView;
        }

        private void OnCheckForTournamentData()
        {
            NetworkManager.SendGetTournamentMessage();
        }

        private void NetworkManagerOnGameClientMessage(ServerCommand command, object data = null)
        {
            switch(command)
            {
                case ServerCommand.GetTournament:
                    // The untyped payload is cast to the tournament response, and its tournament
                    // value decides whether the tournament button is visible.
                    GetTournamentMessage response = data as GetTournamentMessage;
                    view.SetTournamentButtonVisibility(response.tournament);
                    break;
            }
        }

        private void NetworkManagerOnGameClientErrorMessage(ServerError error, ClientCommand command)
        {
            // No error leads to any action here; the GetTournamentFight case has an empty body.
            switch (command)
            {
                case ClientCommand.GetTournamentFight:
                    break;
            }
        }

        private void OnRefreshView()
        {
            if (Global.TutorialComplete)
            {
                //Set the visibility of the fight button - the user will have been fighting and they will need to show it again when they return to the main menu.
                view.ShowFightButton();
            }
        }

        private void SetupResultIcons(FightResultData fightResult)
        {
            // Training results return before anything is stored. They keep the previous unlocked
            // fighter id and never reach ProcessPostMenuAnimationComplete.
            if (fightResult.resultScreenType == ResultScreenType.Training)
            {
                return;
            }

            this.fightResult = fightResult;
            unlockedFighterId = fightResult.UnlockedFighterId;

            // A reward is waiting when a reward date exists and its cooldown date is not earlier
            // than the server-adjusted current time. The counters count as reset when the points
            // went from above zero to zero.
            bool victoryRewardWaiting = user.Fighter.HasVictoryRewardDate && !(user.Fighter.VictoryRewardCooldownDate.CompareTo(DateUtils.GetUTCNowWithServerOffset()) < 0);
            bool victoryCountersReset = user.Fighter.PreviousVictoryRewardPoints > 0 && user.Fighter.VictoryRewardPoints == 0;
            List<AbstractGoTween> tweens = new List<AbstractGoTween>();

            //Hide the icons on the victory cabinet.
            view.HideResultIcons();

            //Only show result icons if a victory crate is not waiting to be opened, or it has stopped waiting to be opened.
            if (!victoryRewardWaiting || victoryRewardWaiting && victoryCountersReset)
            {
                //Bring in the victory/defeat/draw icon.
                if (fightResult.resultScreenType != ResultScreenType.VS)
                {
                    view.HideResultIconsAfter();
                    view.AddResultIcons(fightResult);
                    tweens.Add(view.AnimateResultIcons());
                    blockFightButton = true;
                }
            }

            //Show new top right capsule on the main menu if we have a reward to show.
            if (fightResult.HasReward && Global.TutorialComplete)
            {
                // The capsule goes into the slot of the first reward in the result.
                int capsuleIndex = fightResult.Rewards[0].slotIndex;
                view.HideCapsuleAtSlot(capsuleIndex);
                view.AddMainMenuCapsule(fightResult, capsuleIndex);
                tweens.Add(view.AnimateMainMenuCapsule());
            }

            //If the player is the winner, show a gold delay and award the gold
            if (fightResult.PlayerIsWinner)
            {
                // Its begin handler awards the gold as soon as the flow reaches this tween; the
                // one-second duration only adds length to the flow.
                GoTween goldTween = new GoTween(view.gameObject, 1f, new GoTweenConfig());
                goldTween.setOnBeginHandler(OnGoldDelayComplete);
                tweens.Add(goldTween);
            }

            //An extra tween has been added here to give the user time to see they have won (the gold icon prompt) before shoing the raking animations.
            if (Global.User.Fighter.Rank < Global.User.Fighter.MaxRank)
            {
                // MaxRank is set to the current rank before the tween, so the same rank does not
                // trigger the leaderboard again on a later activation.
                Global.User.Fighter.SetMaxRank(Global.User.Fighter.Rank);
                GoTween rankDelayTween = new GoTween(view.gameObject, 1f, new GoTweenConfig());
                rankDelayTween.setOnCompleteHandler(OnNewRankDelayComplete);
                tweens.Add(rankDelayTween);
            }

            //If there's any animations play them.
            if (tweens.Count > 0)
            {
                // Input on the main canvas stays off until ProcessPostMenuAnimationComplete, which
                // runs from the flow's completion handler.
                mainRaycaster.enabled = false;

                resultIconFlow = new GoTweenFlow();
                float insertTime = 1.0f;

                // The first item starts at 1.0 s and each later one 0.75 s after the previous.
                // With icons, capsule, gold and rank delay all present, they begin at 1.0, 1.75,
                // 2.5 and 3.25 s.
                for (int i = 0; i < tweens.Count; i++)
                {
                    resultIconFlow.insert(insertTime, tweens[i]);
                    insertTime += 0.75f;
                }

                resultIconFlow.setOnCompleteHandler(OnMenuItemAnimationComplete);
                resultIconFlow.play();
            }
            else
            {
                ProcessPostMenuAnimationComplete();
            }
        }

        private void OnGoldDelayComplete(AbstractGoTween abstractGoTween)
        {
            abstractGoTween.destroy();

            // The signal fires before SetSoftCurrency, so it receives the balance from before the
            // update alongside the result's value.
            updateSoftCurrencyTrigger.Fire(fightResult.SoftCurrency, Global.User.SoftCurrency, Global.User.HardCurrency, Vector3.zero);
            Global.User.SetSoftCurrency(fightResult.SoftCurrency);
        }

        private void OnNewRankDelayComplete(AbstractGoTween abstractGoTween)
        {
            abstractGoTween.destroy();
            // Opens the leaderboard panel with the current rank plus one as passthrough data.
            changeViewCommand.Execute(ViewType.LeaderboardPanel, Global.User.Fighter.Rank + 1);
        }

        private void OnMenuItemAnimationComplete(AbstractGoTween abstractGoTween)
        {
            // Destroys the finished flow and drops the reference before the icons are hidden and
            // the capsule state is refreshed.
            abstractGoTween.destroy();
            resultIconFlow = null;

            view.HideResultIcons();
            view.UpdateVictoryCapsuleViewState();

            ProcessPostMenuAnimationComplete();
        }

        /// <summary>
        /// Reached after the flow completes, or directly when no animations were queued, so the
        /// fight button and raycaster are released on both paths.
        /// </summary>
        private void ProcessPostMenuAnimationComplete()
        {
            blockFightButton = false;
            mainRaycaster.enabled = true;

            if (!string.IsNullOrEmpty(unlockedFighterId))
            {
                CoroutineManager.Instance.ExternalStartCoroutine(ShowFighterUnlockFromPvP(unlockedFighterId));
            }
        }

        private System.Collections.IEnumerator ShowFighterUnlockFromPvP(string fighterId)
        {
            // Defers the view change to the end of the current frame, after the menu updates made
            // during it.
            yield return new WaitForEndOfFrame();
            SMFighterClass unlockedFighterSM = StaticModelManager.GetStaticModelObject<SMFighterClass>(fighterId);
            viewLauncher.ChangeView(ViewType.FighterUnlockView, new FighterUnlockView.Data(unlockedFighterSM), true);
        }

        public override void Deactivate(bool force)
        {
            // Restores input even if a result flow is still playing when the menu is left.
            mainRaycaster.enabled = true;
            refreshViewSignal.Event -= OnRefreshView;

            DLSManager.Unregister("MainMenu.DisableFightButton");
            DLSManager.Unregister("MainMenu.EnableFightButton");
            DLSManager.Unregister("MainMenu.DisableFightButtonPulse");
            DLSManager.Unregister("MainMenu.EnableFightButtonPulse");
            DLSManager.Unregister("MainMenu.ShowVictoryBar");
            DLSManager.Unregister("MainMenu.ShowVictoryCrateInfo");
        }

        private void UpdateNewsButton()
        {
            // The news button is offered only when the fighter level meets the configured minimum
            // and the feed is enabled; otherwise it is hidden.
            if (user.Fighter.Level >= ConfigManager.GetConfig<int>("news_feed_min_user_level") && ConfigManager.GetConfig<bool>("news_feed_enabled"))
            {
                // The unread marker is cleared before the request and turned back on by the
                // callback only if unread items remain.
                view.EnableUnreadNewsRooster(false);

                getNewsFeedNetworkCommand.Execute((o) =>
                {
                    if (newsFeedModel.NewsItems.Count > 0)
                    {
                        view.EnableNewsButton(true);
                        // The button previews the first item in the model's news list.
                        view.SetNewsButtonItem(newsFeedModel.NewsItems[0]);

                        CheckForTournamentNews(newsFeedModel.NewsItems);

                        if (newsFeedModel.UnreadItemsCount > 0)
                        {
                            view.EnableUnreadNewsRooster(true);
                        }
                    }
                    else
                    {
                        view.EnableNewsButton(false);
                    }
                });
            }
            else
            {
                view.EnableNewsButton(false);
            }
        }

        private void CheckForTournamentNews(List<NewsItem> newsItems)
        {
            // Every item is checked. Each one that starts after the server-adjusted current time
            // shows the qualifiers, and the last such item in list order becomes
            // tournamentNewsItem. With items starting in two days and in five days, in that order,
            // the five-day item is kept.
            foreach(NewsItem n in newsItems)
            {
                if ((n.TournamentStartDate - DateUtils.GetUTCNowWithServerOffset()).TotalSeconds > 0)
                {
                    tournamentNewsItem = n;
                    view.ShowTournamentQualifiers(n.TournamentStartDate);
                }
            }
        }

        private void OnMultiplayerSelected(object source)
        {
            // Before the tutorial is complete, presses are ignored unless Global.tryingNode is
            // set.
            if (!Global.TutorialComplete && !Global.tryingNode)
            {
                return;
            }

            if (blockFightButton)
            {
                return;
            }

            DLSManager.DispatchEvent("ON_FIGHT_BUTTON_CLICK");

            if (Global.TutorialComplete)
            {
                ViewUtils.ShowSpinnerLoadingPanel();

                // Returns at once; the spinner is hidden later in OnSyncComplete or OnSyncFail.
                checkNetworkSyncThenLaunchCommand.Execute(OnSyncComplete,OnSyncFail);
                return;
            }
            else
            {
                // Only the first of the two team slots is filled, holding the user at the given
                // position, with a fixed seed of 100 and the "arena_market_night" arena.
                FightControllerConfig fightControllerConfig = new FightControllerConfig();
                fightControllerConfig.cooperative = false;
                fightControllerConfig.observer = false;
                fightControllerConfig.tournament = false;
                fightControllerConfig.training = false;
                fightControllerConfig.userAtLeft = true;
                fightControllerConfig.seed = 100;
                fightControllerConfig.teams = new TeamConfig[2];
                fightControllerConfig.teams[0] = new TeamConfig(0, 0);
                fightControllerConfig.teams[0].AddFighter(new FighterConfig(Global.User, new Point3D(90, 180, 90), Global.User.Fighter.ClassId, true));
                fightControllerConfig.arenaId = "arena_market_night";
                launchTutorialFightCommand.Execute(null, null, fightControllerConfig);
            }
        }

        private void OnSyncFail()
        {
            ViewUtils.HideSpinnerLoadingPanel();
        }

        private void OnSyncComplete(object obj)
        {
            ViewUtils.HideSpinnerLoadingPanel();

            // crateWarning defaults to 1 on first use. The full-slot popup appears only while it
            // is 1, so any other stored value goes straight to matchmaking.
            if (!PlayerPrefs.HasKey("crateWarning"))
            {
                PlayerPrefs.SetInt("crateWarning", 1);
            }

            if (Global.User.Rewards != null && Global.User.Rewards.Length >= 4 && PlayerPrefs.GetInt("crateWarning") == 1)
            {
                popupFactory.CreatePopup(new ErrorPopupView.Data("reward_slot_full_title", "reward_slot_full", "option_accept", OnFullRewardSlotPopupAccept, "option_cancel", null, true));
            }
            else
            {
                changeViewCommand.Execute(ViewType.Matchmaking, -1);
            }
        }

        /// <summary>
        /// Accepting the warning proceeds to matchmaking even though the reward slots are full.
        /// </summary>
        private void OnFullRewardSlotPopupAccept()
        {
            changeViewCommand.Execute(ViewType.Matchmaking, -1);
        }
    }
}
