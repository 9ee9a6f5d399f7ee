/*
 * Signal with one CustomiseEquipmentItem payload, fired through its nested Trigger.
 */
using Zenject.Commands;
using Pellabex.Quaneno;

namespace Pellabex.Signals
{
    public class UpgradeEquipmentSignal : Signal<CustomiseEquipmentItem>
    {
        public class Trigger : TriggerBase
        {

        }
    }
}
