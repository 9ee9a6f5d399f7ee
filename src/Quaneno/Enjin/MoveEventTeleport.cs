/*
 * Move event holding a threshold plus far and close distances.
 */
namespace Pellabex.Quaneno.Enjin
{
	public class MoveEventTeleport : MoveEvent
	{
		public float threshold;
		public float farDistance;
		public float closeDistance;
	}
}
