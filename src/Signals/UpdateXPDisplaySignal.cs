/*
 * Zenject signal carrying two ints and a Vector3, fired via Trigger.
 */
using Zenject.Commands;
using UnityEngine;

namespace Pellabex.Signals
{
    public class UpdateXPDisplaySignal : Signal<int, int, Vector3>
    {
        public class Trigger : TriggerBase
        {

        }
    }
}
