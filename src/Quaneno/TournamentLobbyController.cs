/*
 * Runs the waiting room before a tournament match. Activate takes TournamentFightData, builds the
 * 3D lobby scene and subscribes to game and fight client events. If the server-adjusted clock has
 * not passed the match end, it asks the game server for the fight host. The host reply connects
 * the fight client, which then sends the tournament init. FightUserIn/Out messages show or hide
 * the two fighters, FightReady builds the fight config and FightStart launches the fight with it.
 * Every error or disconnect goes to Cancel, which runs once, closes the fight client and fades
 * back to the tournament view. Deactivate undoes every subscription and destroys the lobby scene.
 */
using System;
using System.Collections.Generic;
using Zenject;
using Pellabex.UI;
using Pellabex.Utils;
using Pellabex.Quaneno.Net;
using Pellabex.Quaneno.Enjin;
using Pellabex.Audio;
using Pellabex.Quaneno.Controller;

namespace Pellabex.Quaneno
{
    public class TournamentLobbyController : ControllerBase<TournamentLobbyView>
    {
        [Inject]
        private PopupFactory popupFactory;

        [Inject]
        private LaunchNetworkFightCommand launchNetworkFightCommand;

        [Inject]
        private TournamentLobbyGameView.Factory tournamentLobby3DViewFactory;

        [Inject]
        private Dictionary<string, SMDye> dyes;

        [Inject]
        private ChangeToMenuCommand changeToMenuCommand;

        [Inject]
        private CameraController cameraController;

        // The game space.
        private TournamentLobbyGameView tournamentLobbyGameView;

        // Whether the user is at the left or at the right.
        private bool userIsAtLeft;

        // The tournament fight data.
        private TournamentFightData fightData;

        // The date when the match will have to end.
        private DateTime matchEndDate;

        // The config for starting the fight.
        private FightControllerConfig config;

        // Whether a cancel operation is in progress.
        private bool cancelInProgress;

        // Whether the match didn't start in time.
        private bool matchTimeout;



        public override void Activate(object stateData, bool force)
        {
            // stateData must be a TournamentFightData. Otherwise the "as" cast yields null and the
            // next line throws.
            fightData = stateData as TournamentFightData;
            matchTimeout = false;
            cancelInProgress = false;
            matchEndDate = fightData.MatchEndUtcDateTime;
            tournamentLobbyGameView = tournamentLobby3DViewFactory.Create();

            // Register to network manager events.
            NetworkManager.OnGameClientMessage += NetworkManagerOnGameClientMessage;
            NetworkManager.OnGameClientErrorMessage += NetworkManagerOnGameClientErrorMessage;
            NetworkManager.OnGameClientDisconnect += NetworkManagerOnGameClientDisconnect;
            NetworkManager.OnFightClientConnect += NetworkManagerOnFightClientConnect;
            NetworkManager.OnFightClientError += NetworkManagerOnFightClientError;
            NetworkManager.OnFightClientMessage += NetworkManagerOnFightClientMessage;
            NetworkManager.OnFightClientErrorMessage += NetworkManagerOnFightClientErrorMessage;
            NetworkManager.OnFightClientDisconnect += NetworkManagerOnFightClientDisconnect;

            // Register to the view events.
            view.OnCancelButtonPressed += OnCancelButtonPressed;

            // Fill in the view label information with the tournament info.
            view.InitializeAll(fightData);

            // Connecting to phase 2 if match is still not ended.
            if (DateUtils.GetUTCNowWithServerOffset().CompareTo(matchEndDate) <= 0)
            {
                NetworkManager.SendGetTournamentFightHostMessage(fightData.id);
            }

            // Cleared so a config from an earlier activation can't be launched. FightReady fills
            // it again before FightStart uses it.
            config = null;

            // Set the camera.
            cameraController.GetCamera<MainMenuCamera>().GoToMainMenuPosition();
            cameraController.GetCamera<MainMenuCamera>().ClearSnapshot();

            // Register this view with the back button manager.
            BackButtonManager.Register(OnBackButton, 1);
        }


        public override void Deactivate(bool force)
        {
            // Unregister from network manager events.
            NetworkManager.OnGameClientMessage -= NetworkManagerOnGameClientMessage;
            NetworkManager.OnGameClientErrorMessage -= NetworkManagerOnGameClientErrorMessage;
            NetworkManager.OnGameClientDisconnect -= NetworkManagerOnGameClientDisconnect;
            NetworkManager.OnFightClientConnect -= NetworkManagerOnFightClientConnect;
            NetworkManager.OnFightClientError -= NetworkManagerOnFightClientError;
            NetworkManager.OnFightClientMessage -= NetworkManagerOnFightClientMessage;
            NetworkManager.OnFightClientErrorMessage -= NetworkManagerOnFightClientErrorMessage;
            NetworkManager.OnFightClientDisconnect -= NetworkManagerOnFightClientDisconnect;

            // Unregister from the view events.
            view.OnCancelButtonPressed -= OnCancelButtonPressed;

            // Clear texts.
            view.SetUserName0Text(string.Empty);
            view.SetUserName1Text(string.Empty);
            tournamentLobbyGameView.HideLeftFighter();
            tournamentLobbyGameView.HideRightFighter();

            // The fighters are hidden first, then the scene object is destroyed, and the reference
            // is dropped so no handler reaches the destroyed view.
            UnityEngine.Object.Destroy(tournamentLobbyGameView.gameObject);
            tournamentLobbyGameView = null;

            // Unregister this view with the back button manager.
            BackButtonManager.Unregister(OnBackButton);
        }


        private void OnBackButton()
        {
            Cancel(false);
        }


        private void NetworkManagerOnGameClientMessage(ServerCommand command, object data = null)
        {
            switch (command)
            {
                // Only the host reply is handled; it supplies the host and port for the fight
                // server. Other game-client commands are ignored.
                case ServerCommand.GetTournamentFightHost:
                {
                    GetTournamentFightHostMessage getTournamentFightHostMessage = data as GetTournamentFightHostMessage;

                    // Connecting to the fight server.
                    NetworkManager.ConnectFightClient(getTournamentFightHostMessage.host, getTournamentFightHostMessage.port);
                }
                break;
            }
        }


        private void NetworkManagerOnGameClientErrorMessage(ServerError error, ClientCommand command)
        {
            Cancel();
        }


        private void NetworkManagerOnGameClientDisconnect()
        {
            Cancel();
        }


        /// <summary>
        /// Runs for first connections and for reconnections alike, and sends the init that names
        /// the user and this fight.
        /// </summary>
        private void NetworkManagerOnFightClientConnect(bool isReconnection)
        {
            NetworkManager.SendFighterTournamentFightInitMessage(Global.User.Id, Global.User.Uid, fightData.id);
        }


        private void NetworkManagerOnFightClientError(NetworkError error, string errorCode)
        {
            Cancel();
        }


        private void NetworkManagerOnFightClientMessage(ServerCommand command, object data = null)
        {
            // Skip all handling.
            if (cancelInProgress)
            {
                return;
            }

            switch (command)
            {
                case ServerCommand.FightInit:
                    break;

                case ServerCommand.FightReady:
                {
                    FightReadyMessage fightReadyMessage = data as FightReadyMessage;

                    config = new FightControllerConfig();

                    // Allocating teams.
                    User user0 = fightReadyMessage.users[0].id == Global.User.Id ? Global.User : new User(fightReadyMessage.users[0]);
                    User user1 = fightReadyMessage.users[1].id == Global.User.Id ? Global.User : new User(fightReadyMessage.users[1]);

                    // Only a participant sends the ready reply. A user in neither slot joins as an
                    // observer and sends nothing.
                    if (Global.User.Id == user0.Id || Global.User.Id == user1.Id)
                    {
                        NetworkManager.SendFightReadyMessage();
                        config.observer = false;
                    }
                    else
                    {
                        config.observer = true;
                    }

                    // The local user is on the left only when in slot 0. Observers and the slot-1
                    // user get false.
                    config.userAtLeft = user0.Id == Global.User.Id;

                    Global.NetworkTickFrequency = fightReadyMessage.frequency;

                    config.seed = fightReadyMessage.seed;
                    config.tournament = true;
                    config.training = false;
                    config.id = fightData.id;
                    config.token = fightData.token;

                    // Create the teams.
                    config.teams = new TeamConfig[2];

                    config.teams[0] = new TeamConfig(0, 0);
                    config.teams[0].AddFighter(new FighterConfig(user0, new Point3D(90, 180, 90), user0.Fighter.ClassId, true));

                    config.teams[1] = new TeamConfig(1, 1);
                    config.teams[1].AddFighter(new FighterConfig(user1, new Point3D(90, 180, 90), user1.Fighter.ClassId, true));

                    config.cooperative = false;
                    break;
                }

                case ServerCommand.FightStart:
                    // Hide the overlay so we can see the game once it's loaded.
                    ViewUtils.ShowLoadingPanel(false);
                    // Launches with the config built at FightReady.
                    // OnLaunchNetworkFightCommandComplete runs when the launch completes.
                    launchNetworkFightCommand.Execute(OnLaunchNetworkFightCommandComplete, null, config);
                    break;

                case ServerCommand.FightCancel:
                    break;

                case ServerCommand.FightMatchTimeout:
                    // Only records the timeout. Cancel reads this flag later to choose the timeout
                    // popup over the generic error.
                    matchTimeout = true;
                    break;

                case ServerCommand.FightUserIn:
                    ProcessInOutMessage(data as FightUserInOutMessage, false);
                    break;

                case ServerCommand.FightUserOut:
                    ProcessInOutMessage(data as FightUserInOutMessage, true);
                    break;
            }
        }


        // This is done only to trigger the lazy building of fighter objects.
        private void OnLaunchNetworkFightCommandComplete(object obj)
        {
            // Hides the loading panel 0.5 seconds later, through a coroutine started on the shared
            // CoroutineManager.
            PersistentSingleton<CoroutineManager>.Instance.ExternalStartCoroutine(ViewUtils.DelayedHideLoadingPanel(0.5f));
        }


        // Method for processing arrival/departure of fighters/observers.
        private void ProcessInOutMessage(FightUserInOutMessage message, bool isOut)
        {
            // Playing fighter.
            if (!message.isObserver)
            {
                // Both dye ids must be keys of the injected dyes dictionary, or the lookup throws.
                // Observers skip this block and only get a sound.
                FighterDye dye0 = new FighterDye(dyes[message.dye0Id]);
                FighterDye dye1 = new FighterDye(dyes[message.dye1Id]);

                // User 0.
                if (message.fighterId == fightData.fighter0Id)
                {
                    if (isOut)
                    {
                        view.SetUserName0Text(string.Empty);
                        tournamentLobbyGameView.HideLeftFighter();
                    }
                    else
                    {
                        view.SetUserName0Text(fightData.userName0);

                        List<FighterEquipmentInstance> user0EquipmentInstances = GetFighterEquipmentInstances(message, dye0);

                        tournamentLobbyGameView.ShowLeftFighter(message.classId, dye0, dye1, user0EquipmentInstances);
                    }
                }

                // User 1.
                if (message.fighterId == fightData.fighter1Id)
                {
                    if (isOut)
                    {
                        view.SetUserName1Text(string.Empty);
                        tournamentLobbyGameView.HideRightFighter();
                    }
                    else
                    {
                        view.SetUserName1Text(fightData.userName1);

                        List<FighterEquipmentInstance> user1EquipmentInstances = GetFighterEquipmentInstances(message, dye0);

                        tournamentLobbyGameView.ShowRightFighter(message.classId, dye0, dye1, user1EquipmentInstances);
                    }
                }
            }

            // Play SFX sound.
            if (!isOut)
            {
                if (!message.isObserver)
                {
                    AudioManager.TriggerAudioEvent("fightUserIn", "fighter");
                }
                else
                {
                    AudioManager.TriggerAudioEvent("fightUserIn", "observer");
                }
            }
            else
            {
                if (!message.isObserver)
                {
                    AudioManager.TriggerAudioEvent("fightUserOut", "fighter");
                }
                else
                {
                    AudioManager.TriggerAudioEvent("fightUserOut", "observer");
                }
            }
        }


        /// <summary>
        /// Builds one display instance per equipment entry, in message order; an empty equipments
        /// array gives an empty list. Each item's model is looked up by its id. A generic item uses
        /// its "generic" class variant; any other uses the variant for the fighter's classId.
        /// </summary>
        private static List<FighterEquipmentInstance> GetFighterEquipmentInstances(FightUserInOutMessage message, FighterDye fighterDyeA)
        {
            List<FighterEquipmentInstance> fighterEquipmentInstances = new List<FighterEquipmentInstance>();

            for (int i = 0; i < message.equipments.Length; i++)
            {
                BasicFighterEquipmentData data = message.equipments[i];
                FighterEquipmentItem fighterEquipmentItem = new FighterEquipmentItem(data, StaticModelManager.GetStaticModelObject<SMEquipment>(data.id));
                FighterEquipmentItemClass fighterEquipmentItemClass = !fighterEquipmentItem.GenericItem ?  fighterEquipmentItem.GetFighterEquipmentItemClass(message.classId) : fighterEquipmentItem.GetFighterEquipmentItemClass("generic");

                // Items flagged UseFighterDye take the passed fighter dye; any other item keeps
                // its own DefaultDye.
                if (fighterEquipmentItem.UseFighterDye)
                {
                    fighterEquipmentInstances.Add(new FighterEquipmentInstance(fighterEquipmentItemClass, fighterEquipmentItem.UseFighterDye, fighterDyeA));
                }
                else
                {
                    fighterEquipmentInstances.Add(new FighterEquipmentInstance(fighterEquipmentItemClass, fighterEquipmentItem.UseFighterDye, fighterEquipmentItem.DefaultDye));
                }
            }

            return fighterEquipmentInstances;
        }


        private void NetworkManagerOnFightClientErrorMessage(ServerError error, ClientCommand command)
        {
            // A failed chat command does not end the lobby. Any other command error cancels, with
            // the generic error popup.
            switch (command)
            {
                // Ignore chat errors.
                case ClientCommand.FightChat:
                    break;

                default:
                    Cancel();
                    break;
            }
        }


        private void NetworkManagerOnFightClientDisconnect()
        {
            Cancel();
        }


        private void OnCancelButtonPressed()
        {
            Cancel(false);
        }


        /// <summary>
        /// showError defaults to true, so network failures show the generic popup, while the back
        /// and cancel buttons pass false. A recorded match timeout shows its popup whatever
        /// showError is.
        /// </summary>
        private void Cancel(bool showError = true)
        {
            // Cancel can be reached from several events, such as an error and then a disconnect.
            // The flag makes only the first call act, and later calls return here.
            if (cancelInProgress)
            {
                return;
            }

            cancelInProgress = true;

            // The fight client closes before the fade. The menu change waits for the fade-in
            // callback.
            NetworkManager.CloseFightClient();

            ViewUtils.ShowBlackLoadingPanel(true, OnCancelFadeInComplete);

            if (matchTimeout)
            {
                // Users whose fighter is one of the two get the participant timeout text; anyone
                // else gets the observer text.
                if (Global.User.Fighter.Id == fightData.fighter0Id || Global.User.Fighter.Id == fightData.fighter1Id)
                {
                    popupFactory.CreatePopup<ErrorPopupView.Data>(new ErrorPopupView.Data("tournament_match_timeout_title".ToLocale(), "tournament_match_timeout_content".ToLocale(), "ok".ToLocale(), null, string.Empty, null, true));
                }
                else
                {
                    popupFactory.CreatePopup<ErrorPopupView.Data>(new ErrorPopupView.Data("tournament_match_obs_timeout_title".ToLocale(), "tournament_match_obs_timeout_content".ToLocale(), "ok".ToLocale(), null, string.Empty, null, true));
                }
            }
            else if (showError)
            {
                popupFactory.CreatePopup<ErrorPopupView.Data>(new ErrorPopupView.Data("fight_start_error_title".ToLocale(), "fight_start_error_content".ToLocale(), "ok".ToLocale(), null, string.Empty, null, true));
            }
        }


        private void OnCancelFadeInComplete()
        {
            // The normal loading panel is hidden while the black panel covers the screen. The view
            // then changes to the tournament menu, and the black panel fades out in the change's
            // completion callback.
            ViewUtils.HideLoadingPanel();

            changeToMenuCommand.Execute(obj =>
            {
                ViewUtils.HideBlackLoadingPanel(true);
            }, null, ViewType.TournamentView, null);
        }
    }
}
