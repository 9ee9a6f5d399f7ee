/*
 * Signal carrying a RewardData payload, fired through its nested Trigger.
 */
using Zenject.Commands;
using Pellabex.Quaneno;

namespace Pellabex.Signals
{
    public class CapsuleOpenSuccessSignal : Signal<RewardData>
    {
        public class Trigger : TriggerBase
        {

        }
    }
}
