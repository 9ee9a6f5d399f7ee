/*
 * Zenject signal whose payload is one FighterEquipmentItem, fired via Trigger.
 */
using Zenject.Commands;
using Pellabex.Quaneno;

namespace Pellabex.Signals
{
    public class EquipItemSignal : Signal<FighterEquipmentItem>
    {
        public class Trigger : TriggerBase
        {

        }
    }
}
