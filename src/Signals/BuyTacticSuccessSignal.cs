/*
 * Zenject signal with a single bool payload, fired through Trigger.
 */
using Zenject.Commands;
using Pellabex.Quaneno;

namespace Pellabex.Signals
{
    public class BuyTacticSuccessSignal : Signal<bool>
    {
        public class Trigger : TriggerBase
        {

        }
    }
}
