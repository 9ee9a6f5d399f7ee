/*
 * Zenject signal carrying a bool and a UserInfoHideFlags value, fired via Trigger.
 */
using Zenject.Commands;
using Pellabex.Quaneno.Controller;

namespace Pellabex.Signals
{
    public class ChangeUserBarInfoSignal : Signal<bool, UserInfoHideFlags>
    {
        public class Trigger : TriggerBase
        {

        }
    }
}
