/*
 * Move event carrying nothing beyond the start frame and duration.
 */
namespace Pellabex.Quaneno.Enjin
{
	public class MoveEventHook : MoveEvent
	{
	}
}
