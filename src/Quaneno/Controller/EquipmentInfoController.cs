/*
 * Connects an equipment info view to the signals that equip or upgrade an item. Activate fills the
 * view from the passed item and subscribes to the view's two events. Choosing an item fires the
 * equip signal and hides the view, and upgrading hides the view and fires the upgrade signal.
 * Deactivate removes the same handlers, so Activate and Deactivate should be called in pairs, or
 * the handlers are added twice.
 */
using UnityEngine;
using Pellabex.Quaneno.Net;
using Pellabex.Quaneno.Model;
using Zenject;
using Pellabex.Signals;
using Pellabex.UI;
using Pellabex.Assets;
using Pellabex.Quaneno.Controller;

namespace Pellabex.Quaneno.Controller
{
	public class EquipmentInfoController : ControllerBase<EquipmentInfoView>
	{
        [Inject] EquipItemSignal.Trigger equipItemTrigger;
        [Inject] UpgradeEquipmentSignal.Trigger upgradeEquipmentTrigger;

        public EquipmentInfoController()
        {
        }

        public override void Initialise()
        {
        }

        public override void Activate(object passthroughData, bool force)
        {
            // The exact runtime type is compared, so a subclass of either item type fills nothing,
            // and a null passthroughData throws here.
            if (passthroughData.GetType() == typeof(CustomiseEquipmentItem))
            {
                view.Populate(passthroughData as CustomiseEquipmentItem);
            }
            
            if(passthroughData.GetType() == typeof(FighterEquipmentItem))
            {
                view.Populate(passthroughData as FighterEquipmentItem);
            }

            view.EquipmentSelected += OnEquipmentSelected;
            view.EquipmentUpgraded += OnEquipmentUpgraded;
        }

        public void OnEquipmentSelected(FighterEquipmentItem fighterEquipmentItem)
        {
            equipItemTrigger.Fire(fighterEquipmentItem);
            view.Hide();
        }

        public void OnEquipmentUpgraded(CustomiseEquipmentItem equipmentItemView)
        {
            // Closed before the upgrade opens over it, so the current view goes back to the one it was opened over.
            view.gameObject.SetActive(false);
            upgradeEquipmentTrigger.Fire(equipmentItemView);
            view.Hide();
        }

        public override void Deactivate(bool force)
        {
            view.EquipmentSelected -= OnEquipmentSelected;
            view.EquipmentUpgraded -= OnEquipmentUpgraded;
        }
    }
}
