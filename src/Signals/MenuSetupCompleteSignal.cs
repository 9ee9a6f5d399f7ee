/*
 * Zenject signal with no arguments; subscribers are notified through Trigger.
 */
using Zenject.Commands;

namespace Pellabex.Signals
{
    public class MenuSetupCompleteSignal : Signal
    {
        public class Trigger : TriggerBase
        {

        }
    }
}
