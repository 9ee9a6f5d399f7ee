/*
 * Signal carrying two ints and a Vector3, in that order, fired via Trigger.
 */
using Zenject.Commands;
using UnityEngine;
using Pellabex.UI;

namespace Pellabex.Signals
{
    public class UpdateHardCurrencyDisplaySignal : Signal<int, int, Vector3>
    {
        public class Trigger : TriggerBase
        {

        }
    }
}
