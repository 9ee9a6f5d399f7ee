namespace Pellabex.Quaneno.Enjin
{
	public class MoveEventMove : MoveEvent
	{
		/// <summary>
		/// Hundredths of a unit per frame, x forward and y up.
		/// </summary>
		public Point2D delta;
	}
}
