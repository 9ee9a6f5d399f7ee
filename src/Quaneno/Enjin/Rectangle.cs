namespace Pellabex.Quaneno.Enjin
{
	/// <summary>
	/// Side-view area (x forward, y up) by its left, bottom, right and top edges.
	/// </summary>
	public class Rectangle
	{
		public float l;
		public float b;
		public float r;
		public float t;

		public Rectangle()
		{
		}

		public Rectangle(Point2D corner, float width, float height)
		{
			l = corner.x;
			b = corner.y;
			r = corner.x + width;
			t = corner.y + height;
		}

		public float Width()
		{
			return r - l;
		}

		public float Height()
		{
			return t - b;
		}

		public Point2D Center()
		{
			return new Point2D((l + r) / 2f, (b + t) / 2f);
		}
	}
}
