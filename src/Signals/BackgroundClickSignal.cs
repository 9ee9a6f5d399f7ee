/*
 * Zenject signal with no payload; its nested Trigger type fires it.
 */
using Zenject.Commands;

namespace Pellabex.Signals
{
    public class BackgroundClickSignal : Signal
    {
        public class Trigger : TriggerBase
        {

        }
    }
}
