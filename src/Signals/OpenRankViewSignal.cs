/*
 * Parameterless Zenject signal, fired by way of its nested Trigger.
 */
using Zenject.Commands;
using Pellabex.Quaneno;

namespace Pellabex.Signals
{
    public class OpenRankViewSignal : Signal
    {
        public class Trigger : TriggerBase
        {

        }
    }
}
