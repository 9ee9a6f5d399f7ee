/*
 * Shows a tactic-card upgrade and sends the upgrade request as soon as the view activates.
 * Activate reads the card, source position and scroll offset from the passthrough data, starts the
 * network command and initialises the view. On success the returned upgrade data is handed to the
 * view and kept for later. On close the controller returns to the dojo panel at the saved scroll
 * offset, fires the XP display update only if an upgrade result arrived, and always fires the
 * roster refresh.
 */
using Pellabex.UI;
using Pellabex.Quaneno.Net;
using Zenject;
using Pellabex.DLS;
using Pellabex.Signals;
using Pellabex.Quaneno;

namespace Pellabex.Quaneno
{
    public class MoveUpgradeController : ControllerBase<MoveUpgradeView>
    {
        #region Injection

        [Inject]
        private ViewLauncher viewLauncher;

        [Inject]
        private CameraController cameraController;

        [Inject]
        private PopupFactory popupFactory;

        [Inject]
        private UpgradeTacticNetworkCommand upgradeTacticNetworkCommand;

        [Inject]
        private UpdateXPDisplaySignal.Trigger updateXPDisplayTrigger;

        [Inject]
        private RefreshRoostersSignal.Trigger refreshRoostersTrigger;

        private TacticCard upgradedTactic;

        /// <summary>
        /// Null until OnUpgradeSuccess sets it. OnClose relies on that to skip the XP update when
        /// no result has arrived.
        /// </summary>
        private TacticUpgradeData tacticUpgradeData;

        /// <summary>
        /// Screen position passed along with the XP update on close.
        /// </summary>
        private UnityEngine.Vector3 sourcePosition;

        private float scrollXPosition;

        #endregion

        #region Unity

        public override void Initialise()
        {
            
        }

        #endregion

        #region Events

        /// <summary>
        /// While the tutorial is incomplete, opening and closing this view are dispatched as
        /// events.
        /// </summary>
        public override void Activate(object passthroughData, bool force)
        {
            if (Global.TutorialComplete == false)
            {
                DLSManager.DispatchEvent("ON_TACTIC_UPGRADE", null);
            }

            view.OnClose += OnClose;

            // passthroughData must be a MoveUpgradeView.Data. The request goes out before
            // view.Initialize, and its callbacks can arrive at any time afterwards.
            MoveUpgradeView.Data data = passthroughData as MoveUpgradeView.Data;
            upgradedTactic = data.UpgradedTacticCard;
            sourcePosition = data.SourcePosition;
            scrollXPosition = data.ScrollXPosition;
            upgradeTacticNetworkCommand.Execute(OnUpgradeSuccess, OnUpgradeError, upgradedTactic.Id);

            view.Initialize(upgradedTactic);
        }

        private void OnUpgradeSuccess(object data)
        {
            tacticUpgradeData = data as TacticUpgradeData;
            view.OnUpgradeSuccess(tacticUpgradeData);
        }

        /// <summary>
        /// The error value is not inspected, so every failure shows the same popup.
        /// </summary>
        private void OnUpgradeError(ServerError error)
        {
            popupFactory.CreatePopup(new ErrorPopupView.Data("error_generic_title", "error_unable_to_upgrade_tactic", "ok"));
        }

        private void OnClose(MoveUpgradeView source)
        {
            if (Global.TutorialComplete == false)
            {
                DLSManager.DispatchEvent("ON_TACTIC_UPGRADE_CLOSE", null);
            }

            // Returns to the dojo panel at the scroll offset saved on activation.
            viewLauncher.ChangeView(ViewType.DojoPanel, scrollXPosition);

            if (tacticUpgradeData != null)
            {
                updateXPDisplayTrigger.Fire(tacticUpgradeData.newFighterXp, tacticUpgradeData.previousFighterXp, sourcePosition);
            }

            refreshRoostersTrigger.Fire();
        }

        public override void Deactivate(bool force)
        {
            view.OnClose -= OnClose;
        }

        #endregion
    }
}
