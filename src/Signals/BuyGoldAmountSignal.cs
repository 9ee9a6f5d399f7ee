/*
 * Zenject signal carrying one int, fired through its nested Trigger.
 */
using Zenject.Commands;
using Pellabex.Quaneno;

namespace Pellabex.Signals
{
    public class BuyGoldAmountSignal : Signal<int>
    {
        public class Trigger : TriggerBase
        {

        }
    }
}
