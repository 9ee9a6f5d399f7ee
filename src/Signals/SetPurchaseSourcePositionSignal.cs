/*
 * Signal carrying a single Vector3 position, fired through its nested Trigger.
 */
using Zenject.Commands;
using UnityEngine;

namespace Pellabex.Signals
{
    public class SetPurchaseSourcePositionSignal : Signal<Vector3>
    {
        public class Trigger : TriggerBase
        {

        }
    }
}
