/*
 * Zenject signal with no payload, raised through its nested Trigger class.
 */
using Zenject.Commands;
using UnityEngine;

namespace Pellabex.Signals
{
    public class TournamentSelectedSignal : Signal
    {
        public class Trigger : TriggerBase
        {

        }
    }
}
