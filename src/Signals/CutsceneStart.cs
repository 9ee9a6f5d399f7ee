/*
 * Signal carrying two Transforms, in order, fired through its nested Trigger.
 */
using Zenject.Commands;
using UnityEngine;

namespace Pellabex.Signals
{
    public class CutsceneStart : Signal<Transform, Transform>
    {
        public class Trigger : TriggerBase
        {

        }
    }
}
