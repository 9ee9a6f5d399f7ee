/*
 * Move event holding a side-view impulse, x forward and y up.
 */
namespace Pellabex.Quaneno.Enjin
{
	public class MoveEventImpulse : MoveEvent
	{
		public Point2D impulse;
	}
}
