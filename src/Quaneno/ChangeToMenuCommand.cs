/*
 * Async command keyed by a menu view type; the three-argument overload sends null passthrough
 * data.
 */
namespace Pellabex.Quaneno
{
	using Pellabex.Commands;
	using Pellabex.UI;

    public class ChangeToMenuCommand : AsyncCommand<ViewType, object>
    {
        public void Execute(System.Action<object> onSuccess, System.Action onFail, ViewType menuToLoad)
        {
            Execute(onSuccess, onFail, menuToLoad, null);
        }
    }
}
