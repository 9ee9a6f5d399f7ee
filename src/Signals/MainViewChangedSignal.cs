/*
 * Signal carrying two ViewType values in order, fired through its nested Trigger.
 */
using Zenject.Commands;
using UnityEngine;
using Pellabex.UI;

namespace Pellabex.Signals
{
    public class MainViewChangedSignal : Signal<ViewType, ViewType>
    {
        public class Trigger : TriggerBase
        {

        }
    }
}
