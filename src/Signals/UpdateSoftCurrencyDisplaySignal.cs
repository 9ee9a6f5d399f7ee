/*
 * Signal carrying three ints followed by a Vector3, fired through its nested Trigger.
 */
using Zenject.Commands;
using UnityEngine;
using Pellabex.UI;

namespace Pellabex.Signals
{
    public class UpdateSoftCurrencyDisplaySignal : Signal<int, int, int, Vector3>
    {
        public class Trigger : TriggerBase
        {

        }
    }
}
