/*
 * Signal carrying a string and an int, fired through its nested Trigger.
 */
using Zenject.Commands;
using UnityEngine;
using Pellabex.UI;

namespace Pellabex.Signals
{
    public class SwitchDeckSignal : Signal<string, int>
    {
        public class Trigger : TriggerBase
        {

        }
    }
}
