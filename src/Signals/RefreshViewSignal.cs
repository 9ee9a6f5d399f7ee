/*
 * Zenject signal taking no arguments, fired via its nested Trigger.
 */
using Zenject.Commands;

namespace Pellabex.Signals
{
    public class RefreshViewSignal : Signal
    {
        public class Trigger : TriggerBase
        {

        }
    }
}
