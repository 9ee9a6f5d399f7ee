/*
 * Signal carrying an IShopItemView and an int, fired via Trigger.
 */
using Zenject.Commands;
using Pellabex.Quaneno;

namespace Pellabex.Signals
{
    public class BuyShopItemSignal : Signal<IShopItemView, int>
    {
        public class Trigger : TriggerBase
        {

        }
    }
}
