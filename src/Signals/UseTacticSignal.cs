/*
 * Zenject signal carrying a TacticCard, fired by its nested Trigger.
 */
using Zenject.Commands;
using Pellabex.Quaneno;

namespace Pellabex.Signals
{
    public class UseTacticSignal : Signal<TacticCard>
    {
        public class Trigger : TriggerBase
        {

        }
    }
}
