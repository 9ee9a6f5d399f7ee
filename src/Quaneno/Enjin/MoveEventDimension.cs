namespace Pellabex.Quaneno.Enjin
{
	public class MoveEventDimension : MoveEvent
	{
		/// <summary>
		/// Offset of the volume and its size in percent (100 leaves it as it is).
		/// </summary>
		public Point2D offset;
		public Point2D percent;
	}
}
