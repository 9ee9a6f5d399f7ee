/*
 * Drives the client from matchmaking into a networked fight, tracking its progress in the state
 * field. Activate subscribes to game-server, fight-server and view events, then asks the game
 * server to start matchmaking. A MatchFound reply stores the fight host, port and token and opens
 * the fight connection. On connect the token goes out in a fight-init, and FightInit and
 * FightReady advance the state until FightReady builds a FightControllerConfig and launches the
 * fight. Errors, refused connections and user cancels end in Cancel, which returns to the main
 * menu, and Deactivate removes each subscription Activate adds.
 */
using Pellabex.Quaneno.Enjin;
using Pellabex.UI;
using Pellabex.Utils;
using UnityEngine;
using Pellabex.Quaneno.Controller;
using Pellabex.Quaneno.Net;
using Pellabex.Signals;
using Zenject;

namespace Pellabex.Quaneno
{
    public class MatchmakingController : ControllerBase<MatchmakingView>
    {
        #region Injects

        [Inject]
        private PopupFactory popupFactory;

        [Inject]
        private User user;

        [Inject]
        private LaunchNetworkFightCommand launchNetworkFightCommand;

        [Inject]
        private ChangeViewCommand changeViewCommand;

        [Inject]
        private CameraController cameraController;

        [Inject]
        private ArenaManager arenaManager;

        /// <summary>
        /// Current matchmaking step. Back and cancel input only act in Initial or Matchmaking, and
        /// a fight-server disconnect restarts matchmaking in every state except FightStarted.
        /// </summary>
        private MatchmakingState state;

        private FightReadyMessage fightReadyMessage;

        /// <summary>
        /// Token from MatchFound, sent in the fight-init on connect and copied into the fight
        /// config.
        /// </summary>
        private string fightToken;

        private bool userIsAtLeft;

        /// <summary>
        /// Fight server address from MatchFound, copied into the fight config in InitFight together
        /// with port.
        /// </summary>
        private string host;

        private int port;

        #endregion

        #region Handlers

        /// <summary>
        /// Every handler is subscribed before StartMatchmaking sends its request, so the handlers
        /// are in place before any reply.
        /// </summary>
        public override void Activate(object passthroughData, bool force)
        {
            NetworkManager.OnGameClientMessage += NetworkManagerOnGameClientMessage;
            NetworkManager.OnGameClientErrorMessage += NetworkManagerOnGameClientErrorMessage;
            NetworkManager.OnGameClientDisconnect += NetworkManagerOnGameClientDisconnect;

            NetworkManager.OnFightClientConnect += NetworkManagerOnFightClientConnect;
            NetworkManager.OnFightClientError += NetworkManagerOnFightClientError;
            NetworkManager.OnFightClientMessage += NetworkManagerOnFightClientMessage;
            NetworkManager.OnFightClientErrorMessage += NetworkManagerOnFightClientErrorMessage;
            NetworkManager.OnFightClientDisconnect += NetworkManagerOnFightClientDisconnect;

            view.OnCancelButtonPressed += MatchmakingViewOnCancelButtonPressed;

            // Resetting to Initial first makes the switch to Matchmaking a real change, so
            // SwitchState logs no warning on activation.
            state = MatchmakingState.Initial;
            StartMatchmaking();

            // Registered after matchmaking starts and unregistered both in Deactivate and on the
            // first press.
            BackButtonManager.Register(OnBackButton, 1);
        }

        public override void Deactivate(bool force)
        {
            NetworkManager.OnGameClientMessage -= NetworkManagerOnGameClientMessage;
            NetworkManager.OnGameClientErrorMessage -= NetworkManagerOnGameClientErrorMessage;
            NetworkManager.OnGameClientDisconnect -= NetworkManagerOnGameClientDisconnect;

            NetworkManager.OnFightClientConnect -= NetworkManagerOnFightClientConnect;
            NetworkManager.OnFightClientError -= NetworkManagerOnFightClientError;
            NetworkManager.OnFightClientMessage -= NetworkManagerOnFightClientMessage;
            NetworkManager.OnFightClientErrorMessage -= NetworkManagerOnFightClientErrorMessage;
            NetworkManager.OnFightClientDisconnect -= NetworkManagerOnFightClientDisconnect;

            view.OnCancelButtonPressed -= MatchmakingViewOnCancelButtonPressed;

            BackButtonManager.Unregister(OnBackButton);
        }

        #endregion

        /// <summary>
        /// Unregisters itself first, so further presses no longer reach this handler. In Initial it
        /// cancels with the error popup. In Matchmaking it only asks the server to cancel, and the
        /// popup-free Cancel(false) follows when the Ack arrives. In later states the press is
        /// ignored.
        /// </summary>
        private void OnBackButton()
        {
            BackButtonManager.Unregister(OnBackButton);

            switch (state)
            {
                case MatchmakingState.Initial:
                    Cancel(true);
                    break;

                case MatchmakingState.Matchmaking:
                    NetworkManager.SendCancelMatchmakingMessage();
                    break;
            }
        }

        #region Methods

        /// <summary>
        /// Setting the current state again leaves it unchanged and only logs a warning. For
        /// example, StartMatchmaking while already in Matchmaking warns and still sends the start
        /// message.
        /// </summary>
        private void SwitchState(MatchmakingState state)
        {
            if (state != this.state)
            {
                this.state = state;
            }
            else
            {
                Debug.LogWarning(string.Format("MatchmakingController.SwitchState wrong state {0}", state));
            }
        }

        private void StartMatchmaking()
        {
            SwitchState(MatchmakingState.Matchmaking);
            NetworkManager.SendStartMatchmakingMessage();
        }

        #endregion

        #region Game Server Handlers

        private void NetworkManagerOnGameClientMessage(ServerCommand command, object data = null)
        {
            switch (command)
            {
                case ServerCommand.MatchFound:
                    // Hides the loading panel and stores host, port and token for the later
                    // fight-init and config. It then opens the fight connection, and the connect
                    // event continues in NetworkManagerOnFightClientConnect.
                    ViewUtils.ShowLoadingPanel(false);
                    SwitchState(MatchmakingState.Matched);
                    var message = data as MatchFoundMessage;
                    host = message.host;
                    port = message.port;
                    fightToken = message.token;
                    NetworkManager.ConnectFightClient(message.host, message.port);
                    break;

                // An Ack for CancelMatchmaking completes a cancel that the back or cancel button
                // requested, so Cancel(false) skips the error popup. Acks for other commands are
                // ignored.
                case ServerCommand.Ack:
                    var ackMessage = (data as AckMessage);
                    if (ackMessage.command == ClientCommand.CancelMatchmaking)
                    {
                        Cancel(false);
                    }

                    break;

                default:
                    break;
            }
        }

        /// <summary>
        /// Only a failed StartMatchmaking request aborts, with the error popup. Errors for other
        /// commands are ignored here.
        /// </summary>
        private void NetworkManagerOnGameClientErrorMessage(ServerError error, ClientCommand command)
        {
            switch (command)
            {
                case ClientCommand.StartMatchmaking:
                    Cancel();
                    break;

                default:
                    break;
            }
        }

        /// <summary>
        /// Losing the game-server connection cancels with the error popup, whatever the current
        /// state.
        /// </summary>
        private void NetworkManagerOnGameClientDisconnect()
        {
            Cancel();
        }

        #endregion

        #region Fight Server Handlers

        /// <summary>
        /// isReconnection is not consulted, so each connect while subscribed sends a fight-init
        /// with the stored token.
        /// </summary>
        private void NetworkManagerOnFightClientConnect(bool isReconnection)
        {
            SwitchState(MatchmakingState.Connected);
            NetworkManager.SendFighterFightInitMessage(Global.User.Id, Global.User.Uid, fightToken);
        }

        /// <summary>
        /// Only a refused connection cancels. Other network errors are ignored here.
        /// </summary>
        private void NetworkManagerOnFightClientError(NetworkError error, string errorCode)
        {
            switch (error)
            {
                case NetworkError.ConnectionRefused:
                    Cancel();
                    break;

                default:
                    break;
            }
        }

        /// <summary>
        /// FightInit moves to WaitingFightReady. FightReady moves to WaitingFightStart and builds
        /// the fight. FightStart moves to FightStarted, after which a disconnect no longer restarts
        /// matchmaking. FightCancel returns to the menu with the error popup.
        /// </summary>
        private void NetworkManagerOnFightClientMessage(ServerCommand command, object data = null)
        {
            switch (command)
            {
                case ServerCommand.FightInit:
                    SwitchState(MatchmakingState.WaitingFightReady);
                    break;

                case ServerCommand.FightReady:
                    Debug.Log("FightReady handled in MatchmakingController");
                    SwitchState(MatchmakingState.WaitingFightStart);
                    fightReadyMessage = data as FightReadyMessage;
                    InitFight(fightReadyMessage);
                    break;

                case ServerCommand.FightStart:
                    SwitchState(MatchmakingState.FightStarted);
                    break;

                case ServerCommand.FightCancel:
                    Cancel();
                    break;

                default:
                    break;
            }
        }

        /// <summary>
        /// Each user is the local Global.User when its id matches, otherwise a new User built from
        /// the message. This keeps the reference test on userAtLeft valid. Example: users
        /// [opponent, local] gives user1 a new User and user2 Global.User, so userAtLeft is false.
        /// The message must hold at least two users.
        /// </summary>
        private void InitFight(FightReadyMessage fightReadyMessage)
        {
            // Create 1st user
            var user1 = fightReadyMessage.users[0].id == Global.User.Id ? Global.User : new User(fightReadyMessage.users[0]);

            // Create 2nd user
            var user2 = fightReadyMessage.users[1].id == Global.User.Id ? Global.User : new User(fightReadyMessage.users[1]);

            FightControllerConfig config = new FightControllerConfig();
            config.userAtLeft = user1 == Global.User;

            // The server's tick frequency is written to the global before the launch, so it is
            // already set when the fight starts.
            Global.NetworkTickFrequency = fightReadyMessage.frequency;
            config.seed = fightReadyMessage.seed;
            config.host = host;
            config.port = port;
            config.tournament = false;
            config.training = false;
            config.token = fightToken;

            // Two one-fighter teams: team 0 holds users[0] and team 1 holds users[1], with the
            // same Point3D for both. Each fighter class is read from that User's Fighter.
            config.teams = new TeamConfig[2];

            config.teams[0] = new TeamConfig(0, 0);
            config.teams[0].AddFighter(new FighterConfig(user1, new Point3D(90f, 180f, 90f), user1.Fighter.ClassId, true));

            config.teams[1] = new TeamConfig(1, 1);
            config.teams[1].AddFighter(new FighterConfig(user2, new Point3D(90f, 180f, 90f), user2.Fighter.ClassId, true));

            config.cooperative = false;

            config.observer = false;
            // The arena is chosen from the local user's rank, not from the server message.
            config.arenaId = arenaManager.GetCurrentArenaForRank(Global.User.Fighter.Rank).Id;

            // Only a completion callback is passed; no error callback is given.
            launchNetworkFightCommand.Execute(OnLaunchNetworkFightCommandComplete, null, config);
        }

        /// <summary>
        /// Tells the fight server this client is ready only after the local launch has completed.
        /// The loading panel is then hidden half a second later by a coroutine on the persistent
        /// CoroutineManager.
        /// </summary>
        private void OnLaunchNetworkFightCommandComplete(object obj)
        {
            NetworkManager.SendFightReadyMessage();
            PersistentSingleton<CoroutineManager>.Instance.ExternalStartCoroutine(ViewUtils.DelayedHideLoadingPanel(0.5f));
        }

        /// <summary>
        /// A server error for FightInit or FightReady cancels with the error popup. Errors for
        /// other commands are ignored.
        /// </summary>
        private void NetworkManagerOnFightClientErrorMessage(ServerError error, ClientCommand command)
        {
            switch (command)
            {
                case ClientCommand.FightInit:
                    Cancel();
                    break;

                case ClientCommand.FightReady:
                    Cancel();
                    break;

                default:
                    break;
            }
        }

        /// <summary>
        /// From Connected, WaitingFightReady or WaitingFightStart, this moves back to Matchmaking
        /// and sends a new start request. Host, port and token are replaced when the next
        /// MatchFound arrives.
        /// </summary>
        private void NetworkManagerOnFightClientDisconnect()
        {
            var currentState = state;
            switch (currentState)
            {
                case MatchmakingState.FightStarted:
                    break;

                default:
                    // Disconnected before the fight started, so look for a new match
                    StartMatchmaking();
                    break;
            }            
        }

        #endregion

        #region View Handlers

        /// <summary>
        /// Unsubscribes itself first, so repeated taps send at most one cancel. Initial cancels
        /// with the error popup. Matchmaking asks the server to cancel and waits for the Ack
        /// handled above. In later states the tap does nothing.
        /// </summary>
        private void MatchmakingViewOnCancelButtonPressed()
        {
            view.OnCancelButtonPressed -= MatchmakingViewOnCancelButtonPressed;

            switch (state)
            {
                case MatchmakingState.Initial:
                    Cancel();
                    break;

                case MatchmakingState.Matchmaking:
                    NetworkManager.SendCancelMatchmakingMessage();
                    break;

                default:
                    break;
            }
        }

        /// <summary>
        /// Re-enables the cameras, hides loading, marks the state Cancelled and switches to the
        /// main menu. The popup shows unless showError is false, and only the CancelMatchmaking Ack
        /// passes false.
        /// </summary>
        private void Cancel(bool showError = true)
        {
            cameraController.EnableCameras();
            ViewUtils.HideLoadingPanel();
            SwitchState(MatchmakingState.Cancelled);
            changeViewCommand.Execute(ViewType.MainMenu, null, false);

            if (showError)
            {
                popupFactory.CreatePopup(new ErrorPopupView.Data(
                    "fight_start_error_title".ToLocale(),
                    "fight_start_error_content".ToLocale(),
                    "ok".ToLocale()));
            }
        }

        #endregion
    }
}
