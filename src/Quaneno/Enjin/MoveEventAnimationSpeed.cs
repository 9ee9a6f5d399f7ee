/*
 * Move event carrying an animation speed value alongside its timing.
 */
namespace Pellabex.Quaneno.Enjin
{
	public class MoveEventAnimationSpeed : MoveEvent
	{
		public float speed;
	}
}
