/*
 * Signal without a payload, raised through its nested Trigger type.
 */
using Zenject.Commands;

namespace Pellabex.Signals
{
    public class RefreshRoostersSignal : Signal
    {
        public class Trigger : TriggerBase
        {

        }
    }
}
