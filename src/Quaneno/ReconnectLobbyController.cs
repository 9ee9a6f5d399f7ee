/*
 * Re-joins a fight described by the FightControllerConfig passed as activation data. Activate
 * subscribes to game- and fight-server events and connects to the config's host and port. On
 * connect it sends either a tournament fight-init with config.id or a regular fight-init with
 * config.token, depending on config.tournament. A FightInitSync reply is stored in
 * config.customData, and the fight is launched with that same config. Game-server errors or
 * disconnects, fight-server error messages and the cancel button all leave through Cancel, while a
 * fight-connection network error just starts another connect.
 */
using UnityEngine;
using Pellabex.Quaneno.Controller;
using Pellabex.UI;
using Pellabex.Quaneno.Net;
using Zenject;

namespace Pellabex.Quaneno
{
    public class ReconnectLobbyController : ControllerBase<ReconnectLobbyView>
    {
        #region Fields

        [Inject]
        private LaunchNetworkFightCommand launchNetworkFightCommand;

        [Inject]
        private ChangeToMenuCommand changeToMenuCommand;

        /// <summary>
        /// Set in Activate and read by every handler. Cancel uses its tournament flag to pick the
        /// return view.
        /// </summary>
        private FightControllerConfig config;

        #endregion

        #region Handlers

        public override void Activate(object stateData, bool force)
        {
            Debug.Log(config);
            // stateData must be a FightControllerConfig carrying host, port, the tournament flag
            // and either id or token.
            config = stateData as FightControllerConfig;

            NetworkManager.OnFightClientConnect += NetworkManagerOnFightClientConnect;
            NetworkManager.OnFightClientError += NetworkManagerOnFightClientError;

            NetworkManager.OnGameClientDisconnect += NetworkManagerOnGameClientDisconnect;

            NetworkManager.OnFightClientErrorMessage += NetworkManagerOnFightClientErrorMessage;
            NetworkManager.OnFightClientDisconnect += NetworkManagerOnFightClientDisconnect;
            NetworkManager.OnGameClientMessage += NetworkManagerOnGameClientMessage;
            NetworkManager.OnGameClientErrorMessage += NetworkManagerOnGameClientErrorMessage;
            NetworkManager.OnFightClientMessage += NetworkManagerOnFightClientMessage;
            view.OnCancelButtonPressed += OnCancelButtonPressed;

            // The connection opens last, after all handlers are subscribed.
            NetworkManager.ConnectFightClient(config.host, config.port);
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
            view.OnCancelButtonPressed -= OnCancelButtonPressed;
        }

        #endregion

        #region Game Server Handlers

        private void NetworkManagerOnGameClientMessage(ServerCommand command, object data = null)
        {
            switch (command)
            {
                default:
                    break;
            }
        }

        /// <summary>
        /// Any game-server error, whatever the command, abandons the reconnection.
        /// </summary>
        private void NetworkManagerOnGameClientErrorMessage(ServerError error, ClientCommand command)
        {
            Cancel();
        }

        private void NetworkManagerOnGameClientDisconnect()
        {
            Cancel();
        }

        #endregion

        #region Fight Server Handlers

        private void NetworkManagerOnFightClientConnect(bool isReconnection)
        {
            if (config.tournament)
            {
                NetworkManager.SendFighterTournamentFightInitMessage(Global.User.Id, Global.User.Uid, config.id);
            }
            else
            {
                NetworkManager.SendFighterFightInitMessage(Global.User.Id, Global.User.Uid, config.token);
            }
        }

        /// <summary>
        /// There is no retry limit or delay here, so each failure raised through this event starts
        /// another attempt at the same host and port.
        /// </summary>
        private void NetworkManagerOnFightClientError(NetworkError error, string errorCode)
        {
            // Even if the connection is refused, try to connect again
            NetworkManager.ConnectFightClient(config.host, config.port);
        }

        private void NetworkManagerOnFightClientMessage(ServerCommand command, object data = null)
        {
            switch (command)
            {
                // Only FightInitSync is acted on. The launch is given no callbacks, so nothing in
                // this controller runs when it completes.
                case ServerCommand.FightInitSync:
                    var fightInitSyncMesage = data as FightInitSyncMessage;
                    config.customData = fightInitSyncMesage;

                    // Launch the fight after receiving the init sync. 
                    launchNetworkFightCommand.Execute(null, null, config);
                    break;

                default:
                    break;
            }
        }

        private void NetworkManagerOnFightClientErrorMessage(ServerError error, ClientCommand command)
        {
            Cancel();
        }

        private void NetworkManagerOnFightClientDisconnect()
        {
        }

        #endregion

        #region View Handlers

        private void OnCancelButtonPressed()
        {
            Cancel();
        }

        #endregion

        #region Methods

        /// <summary>
        /// Closes the fight connection before changing view, with no error popup. Tournament fights
        /// return to the tournament view; all others return to the main menu.
        /// </summary>
        private void Cancel()
        {
            Debug.Log("Exiting reconnection lobby...");

            NetworkManager.CloseFightClient();

            ViewType view = config.tournament ? ViewType.TournamentView : ViewType.MainMenu;
            changeToMenuCommand.Execute(null, null, view, null);
        }

        #endregion
    }
}
