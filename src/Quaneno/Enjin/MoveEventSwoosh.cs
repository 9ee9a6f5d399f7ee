namespace Pellabex.Quaneno.Enjin
{
	public class MoveEventSwoosh : MoveEvent
	{
		public string prefabId;
		/// <summary>
		/// The four control points of the swoosh curve.
		/// </summary>
		public Point3D[] points;
	}
}
