/*
 * Signal carrying a single ViewType value, fired through its nested Trigger.
 */
using Zenject.Commands;
using UnityEngine;
using Pellabex.UI;

namespace Pellabex.Signals
{
    public class ViewChangedSignal : Signal<ViewType>
    {
        public class Trigger : TriggerBase
        {

        }
    }
}
