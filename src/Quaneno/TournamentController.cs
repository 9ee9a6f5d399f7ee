/*
 * Runs the tournament screen: on activation it asks the game server for the current tournament and
 * shows a bracket, a qualifiers panel or an empty bracket depending on the reply. The same reply
 * may carry rewards, and the first one is shown as a capsule popup and opened on the server, with
 * the outcome passed on as signals. From the bracket the user can enter a fight lobby, watch a
 * fight whose resolution is "DEFAULT" as a playback built from a GetFight reply, or join an
 * "UNDEFINED" one through the lobby. Handlers are added once through a flag and removed in
 * Deactivate, which also clears the camera snapshot taken on activation.
 */
using UnityEngine;
using Pellabex.Quaneno.Controller;
using Pellabex.Quaneno.Net;
using Pellabex.Utils;
using Pellabex.UI;
using Pellabex.Signals;
using Pellabex.Quaneno;
using Zenject;

namespace Pellabex.Quaneno
{
    public class TournamentController : ControllerBase<TournamentView>
    {
        #region Fields

        // Injected fields        
        [Inject]
        private ChangeViewCommand changeViewCommand;

        [Inject]
        private LaunchPlaybackFightCommand launchPlaybackFightCommand;

        [Inject]
        private ChangeToTournamentLobbyCommand changeToTournamentLobbyCommand;

        [Inject]
        private CameraController cameraController;

        [Inject]
        private ViewLauncher viewLauncher;

        [Inject]
        private OpenRewardNetworkCommand openRewardNetworkCommand;

        [Inject]
        private PopupFactory popupFactory;

        [Inject]
        private CapsuleOpenSuccessSignal.Trigger capsuleOpenSuccessTrigger;

        [Inject]
        private CapsuleOpenFailSignal.Trigger capsuleOpenFailTrigger;

        /// <summary>
        /// Guards AddHandlers and RemoveHandlers, so repeated calls never subscribe twice or remove
        /// handlers that were not added.
        /// </summary>
        private bool handlersAdded;

        /// <summary>
        /// Replaced only when Activate receives non-null data, so a later activation without data
        /// keeps the previous item.
        /// </summary>
        private NewsItem newsItem;

        #endregion

        #region Controller Handlers

        /// <summary>
        /// stateData is optional: the qualifiers page needs the tournament's news item, and without
        /// one an empty bracket is shown when the server reports no tournament.
        /// </summary>
        public override void Activate(object stateData, bool force)
        {
            if (stateData != null)
            {
                // This is a hard cast, so non-null stateData of another type throws here.
                newsItem = (NewsItem)stateData;
            }

            AddHandlers();

            // The reply arrives in NetworkManagerOnGameClientMessage as GetTournament. Both panels
            // stay hidden until then.
            NetworkManager.SendGetTournamentMessage();

            view.SetQualifiersMessageVisibility(false);
            view.SetTournamentScheduleVisibility(false);

            // Taken here and cleared in Deactivate.
            cameraController.GetCamera<MainMenuCamera>().CreateSnapshot();

            BackButtonManager.Register(OnBackButton, 1);
        }

        private void OnBackButton()
        {
            Close();
        }

        private void TournamentView_OnFightSelected(TournamentFightData fight)
        {
            changeToTournamentLobbyCommand.Execute(null, null, fight);
        }

        /// <summary>
        /// Only fights with resolution "DEFAULT" can be watched. The disable overlay stays up until
        /// a GetFight reply or a GetTournamentFight error hides it.
        /// </summary>
        private void TournamentView_OnWatchSelected(TournamentFightData fight)
        {
            if (fight.resolution == "DEFAULT")
            {
                ViewUtils.Instance.ShowDisableOverlay();
                NetworkManager.SendGetTournamentFightMessage(fight.id);
            }
        }

        /// <summary>
        /// A live watch goes through the same lobby command as entering a fight, but only for
        /// resolution "UNDEFINED".
        /// </summary>
        private void TournamentView_OnLiveWatchSelected(TournamentFightData fight)
        {
            if (fight.resolution == "UNDEFINED")
            {
                changeToTournamentLobbyCommand.Execute(null, null, fight);
            }
        }

        private void TournamentView_OnCloseSelected(TournamentView source)
        {
            Close();
        }

        private void Close()
        {
            viewLauncher.ChangeView(ViewType.MainMenu);
        }

        public override void Deactivate(bool force)
        {
            // The spinner is left showing and is hidden by the next game-server message this
            // controller handles.
            view.ShowLoadingSpinner();

            RemoveHandlers();

            cameraController.GetCamera<MainMenuCamera>().ClearSnapshot();

            BackButtonManager.Unregister(OnBackButton);
        }

        #endregion

        #region Methods

        private void AddHandlers()
        {
            if (!handlersAdded)
            {
                handlersAdded = true;
                NetworkManager.OnGameClientMessage += NetworkManagerOnGameClientMessage;
                NetworkManager.OnGameClientErrorMessage += NetworkManagerOnGameClientErrorMessage;

                view.OnFightSelected += TournamentView_OnFightSelected;
                view.OnWatchSelected += TournamentView_OnWatchSelected;
                view.OnLiveWatchSelected += TournamentView_OnLiveWatchSelected;
                view.CloseSelected += TournamentView_OnCloseSelected;
            }
        }

        private void RemoveHandlers()
        {
            if (handlersAdded)
            {
                handlersAdded = false;

                NetworkManager.OnGameClientMessage -= NetworkManagerOnGameClientMessage;
                NetworkManager.OnGameClientErrorMessage -= NetworkManagerOnGameClientErrorMessage;

                view.OnFightSelected -= TournamentView_OnFightSelected;
                view.OnWatchSelected -= TournamentView_OnWatchSelected;
                view.OnLiveWatchSelected -= TournamentView_OnLiveWatchSelected;
                view.CloseSelected -= TournamentView_OnCloseSelected;
            }
        }

        #endregion

        #region Server Handlers

        private void NetworkManagerOnGameClientMessage(ServerCommand command, object data = null)
        {
            // Every game-server message hides the spinner, whatever its command.
            view.HideLoadingSpinner();

            switch (command)
            {
                case ServerCommand.GetTournament:
                    var getTournamentMessage = data as GetTournamentMessage;
                    // Tournament id 0 is the no-tournament case, and CheckForQualifiers chooses
                    // between qualifiers and an empty bracket. Otherwise the bracket is shown and
                    // moved to the current round.
                    if (getTournamentMessage.tournament.id == 0)
                    {
                        CheckForQualifiers();
                    }
                    else
                    {
                        view.SetQualifiersMessageVisibility(false);
                        view.SetTournamentScheduleVisibility(true);
                        view.Initialize(getTournamentMessage.tournament);
                        view.GoToCurrentRound(getTournamentMessage.tournament);
                    }

                    // Only the first reward is used, and only when its static model is found. The
                    // capsule popup is created before the open request is sent.
                    if (getTournamentMessage.rewards != null && getTournamentMessage.rewards.Length > 0)
                    {
                        FighterRewardData rewardData = getTournamentMessage.rewards[0];

                        SMReward rewardStaticData = StaticModelManager.GetStaticModelObject<SMReward>(rewardData.rewardId);
                        if (rewardStaticData != null)
                        {
                            var capsuleData = new CapsuleData(rewardData, rewardStaticData);

                            popupFactory.CreatePopup(capsuleData);

                            openRewardNetworkCommand.Execute(OnOpenTournamentRewardSuccess, OnOpenTournamentRewardFail, capsuleData);
                        }
                    }

                    break;

                case ServerCommand.GetFight:
                    ViewUtils.Instance.HideDisableOverlay();
                    var getFightMessage = data as GetFightMessage;
                    // Both users are new User objects, so the side is chosen by id. The local user
                    // is on the right only as users[1]. Example: ids [A, local] give userAtLeft
                    // false, while [local, B] or [A, B] give true.
                    var user1 = new User(getFightMessage.users[0]);
                    var user2 = new User(getFightMessage.users[1]);
                    FightControllerConfig config = new FightControllerConfig();
                    if (user2.Id == Global.User.Id)
                    {
                        config.userAtLeft = false;
                    }
                    else
                    {
                        config.userAtLeft = true;
                    }
                    // The whole GetFight message goes into customData for the playback. observer
                    // and tournament are true, and no host, port or token is set.
                    config.customData = getFightMessage;
                    config.seed = getFightMessage.seed;
                    config.teams = new TeamConfig[2];
                    config.teams[0] = new TeamConfig(0, 0);
                    config.teams[0].AddFighter(new FighterConfig(user1, new Enjin.Point3D(90, 180, 90), getFightMessage.users[0].fighter.classId, true));
                    config.teams[1] = new TeamConfig(1, 1);
                    config.teams[1].AddFighter(new FighterConfig(user2, new Enjin.Point3D(90, 180, 90), getFightMessage.users[1].fighter.classId, true));
                    config.cooperative = false;
                    config.observer = true;
                    config.tournament = true;
                    config.training = false;

                    ViewUtils.ShowLoadingPanel(false);
                    launchPlaybackFightCommand.Execute(OnLaunchPlaybackFightComplete, null, config);
                    break;

                case ServerCommand.GetTopRegionLeaderboard:
                    view.FillQualifiersTable(data as GetTopRegionLeaderboardMessage);
                    break;

                default:
                    break;
            }
        }

        private void CheckForQualifiers()
        {
            // Qualifiers show only with a news item whose start is still after server-adjusted UTC
            // now. Example: a start 90 seconds ahead gives TotalSeconds 90, which is above 0, so
            // qualifiers and the leaderboard request follow. A past start, a start exactly now, or
            // no news item gives an empty bracket through Initialize(null).
            if (newsItem != null && (newsItem.TournamentStartDate - DateUtils.GetUTCNowWithServerOffset()).TotalSeconds > 0)
            {
                view.InitializeQualifiers(newsItem);
                view.SetQualifiersMessageVisibility(true);
                // The reply fills the qualifiers table under the GetTopRegionLeaderboard case.
                NetworkManager.SendGetTopRegionLeaderboardMessage();
            }
            else
            {
                view.SetQualifiersMessageVisibility(false);
                view.SetTournamentScheduleVisibility(false);
                view.Initialize(null);
            }
        }

        private void OnLaunchPlaybackFightComplete(object obj)
        {
            // Hides the loading panel half a second after the playback launch completes.
            PersistentSingleton<CoroutineManager>.Instance.ExternalStartCoroutine(ViewUtils.DelayedHideLoadingPanel(0.5f));
        }

        private void NetworkManagerOnGameClientErrorMessage(ServerError error, ClientCommand command)
        {
            switch (command)
            {
                // Only a failed GetTournamentFight is handled, lifting the overlay that the watch
                // request put up.
                case ClientCommand.GetTournamentFight:
                    ViewUtils.Instance.HideDisableOverlay();
                    break;

                default:
                    break;
            }
        }

        /// <summary>
        /// The opened reward is forwarded as a success signal. On failure a fail signal fires and a
        /// generic error popup is shown.
        /// </summary>
        private void OnOpenTournamentRewardSuccess(object data)
        {
            var rewardData = data as RewardData;
            capsuleOpenSuccessTrigger.Fire(rewardData);
        }

        private void OnOpenTournamentRewardFail(ServerError error)
        {
            capsuleOpenFailTrigger.Fire();
            popupFactory.CreatePopup(new ErrorPopupView.Data("error_generic_title", "error_unable_to_open_reward", "ok"));
        }
        #endregion
    }
}
