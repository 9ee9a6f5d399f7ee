/*
 * Zenject signal whose only payload is a string, fired via Trigger.
 */
using Zenject.Commands;
using Pellabex.Quaneno;

namespace Pellabex.Signals
{
    public class ShopSnapSignal : Signal<string>
    {
        public class Trigger : TriggerBase
        {

        }
    }
}
