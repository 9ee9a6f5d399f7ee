/*
 * Payload-free Zenject signal; the nested Trigger class is what fires it.
 */
using Zenject.Commands;

namespace Pellabex.Signals
{
    public class CapsuleOpenFailSignal : Signal
    {
        public class Trigger : TriggerBase
        {

        }
    }
}
