/*
 * Move event holding a single gravity value alongside its timing.
 */
namespace Pellabex.Quaneno.Enjin
{
	public class MoveEventGravity : MoveEvent
	{
		public float gravity;
	}
}
