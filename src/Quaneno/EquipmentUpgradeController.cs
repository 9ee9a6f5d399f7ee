/*
 * Runs the equipment upgrade screen and its exchange with the server. Activate subscribes to the
 * view's close event and to the static NetworkManager message and error events. It also records
 * where the upgraded item's view sits and initialises the view. A successful UpgradeEquipment
 * reply becomes before/after data, updates soft currency and is sent to the view. An error for
 * that command shows a generic popup and closes the screen. Closing switches to the customise
 * equipment view, fires the XP display signal only after a successful upgrade, and always
 * refreshes roosters. Deactivate removes exactly the subscriptions Activate added, so the two must
 * stay paired to avoid duplicate handlers.
 */
using UnityEngine;
using Pellabex.UI;
using Pellabex.Quaneno.Net;
using Zenject;
using Pellabex.Signals;
using Pellabex.Analytics;

namespace Pellabex.Quaneno
{
    public class EquipmentUpgradeController : ControllerBase<EquipmentUpgradeView>
    {
        #region Inject

        [Inject] private ViewLauncher viewLauncher;
        [Inject] private CameraController cameraController;
        [Inject] private PopupFactory popupFactory;

        [Inject] private UpdateXPDisplaySignal.Trigger updateXPDisplayTrigger;
        [Inject] private RefreshRoostersSignal.Trigger refreshRoostersTrigger;
        #endregion

        #region Private members

        /// <summary>
        /// Stays null until a successful upgrade reply arrives; OnClose uses that null to skip the
        /// XP animation.
        /// </summary>
        private EquipmentUpgradeData data;
        /// <summary>
        /// Used by OnClose as the starting point of the XP display signal.
        /// </summary>
        private Vector3 equipSourcePosition = new Vector3();

        #endregion

        #region ViewControllerBase

        public override void Initialise()
        {
        }

        public override void Activate(object passthroughData, bool force)
        {
            view.OnClose += OnClose;
            // Cleared on every activation so that a success from an earlier visit cannot trigger
            // the XP signal again.
            data = null;

            NetworkManager.OnGameClientMessage += NetworkManagerOnGameClientMessage;
            NetworkManager.OnGameClientErrorMessage += NetworkManagerOnGameClientErrorMessage;

            // passthroughData must be an EquipmentUpgradeView.Data, since the next line
            // dereferences the cast result.
            EquipmentUpgradeView.Data viewData = passthroughData as EquipmentUpgradeView.Data;

            equipSourcePosition = viewData.EquipmentItemView.transform.position;
            view.Initialize(viewData.FighterEquipmentItem);
        }

        private void NetworkManagerOnGameClientMessage(ServerCommand command, object data = null)
        {
            switch (command)
            {
                case ServerCommand.UpgradeEquipment:
                    ProcessUpgradeEquipmentMessage(data as UpgradeEquipmentMessage);
                    break;
            }
        }

        private void NetworkManagerOnGameClientErrorMessage(ServerError error, ClientCommand command)
        {
            switch (command)
            {
                case ClientCommand.UpgradeEquipment:
                {
                    popupFactory.CreatePopup(new ErrorPopupView.Data
                    (
                        "error_generic_title",
                        "error_equipment_upgrade",
                        "ok"
                    ));

                    // data is still null here unless an earlier reply in this activation
                    // succeeded, so normally no XP signal fires.
                    OnClose(view);
                    break;
                }
            }
        }

        private void ProcessUpgradeEquipmentMessage(UpgradeEquipmentMessage message)
        {
            data = new EquipmentUpgradeData();

            data.newFighterXp = message.fighterXp;
            // The previous values are read from the global user before anything is updated, so
            // they reflect the state before the upgrade. The previous equipment level is inferred
            // from the reply; for example, a reply with level 4 gives previous 3.
            data.previousFighterXp = Global.User.Fighter.Xp;
            data.previousEquipmentLevel = message.equipmentLevel - 1;
            data.previousFighterLevel = Global.User.Fighter.Level;

            Global.User.SetSoftCurrency(message.softCurrency);

            data.newEquipmentLevel = message.equipmentLevel;
            data.newFighterLevel = message.fighterLevel;

            view.OnUpgradeSuccess(data);
        }

        private void OnClose(EquipmentUpgradeView source)
        {
            viewLauncher.ChangeView(ViewType.CustomiseEquipment);

            if (data != null)
            {
                updateXPDisplayTrigger.Fire(data.newFighterXp, data.previousFighterXp, equipSourcePosition);
            }

            // Runs on every close, whether the upgrade succeeded, failed or was cancelled.
            refreshRoostersTrigger.Fire();
        }

        public override void Deactivate(bool force)
        {
            view.OnClose -= OnClose;

            NetworkManager.OnGameClientMessage -= NetworkManagerOnGameClientMessage;
            NetworkManager.OnGameClientErrorMessage -= NetworkManagerOnGameClientErrorMessage;
        }

        #endregion
    }
}
