/*
 * Zenject signal carrying one string, fired through its nested Trigger.
 */
using Zenject.Commands;
using UnityEngine;
using Pellabex.UI;

namespace Pellabex.Signals
{
    public class RefreshCurrencySignal : Signal<string>
    {
        public class Trigger : TriggerBase
        {

        }
    }
}
