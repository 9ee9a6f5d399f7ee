/*
 * Move event holding a bone name plus a position and rotation.
 */
namespace Pellabex.Quaneno.Enjin
{
	public class MoveEventGraspEquipment : MoveEvent
	{
		public string bone;
		public Point3D position;
		public Point3D rotation;
	}
}
