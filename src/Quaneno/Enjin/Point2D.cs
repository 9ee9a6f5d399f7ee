namespace Pellabex.Quaneno.Enjin
{
	/// <summary>
	/// A 2D value in a fighter's side view: x forward, y up.
	/// </summary>
	public struct Point2D
	{
		public float x;
		public float y;

		public Point2D(float x, float y)
		{
			this.x = x;
			this.y = y;
		}
	}
}
