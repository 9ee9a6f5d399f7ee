/*
 * Zenject signal without parameters, raised through its nested Trigger class.
 */
using Zenject.Commands;

namespace Pellabex.Signals
{
    public class CutsceneEnd : Signal
    {
        public class Trigger : TriggerBase
        {

        }
    }
}
