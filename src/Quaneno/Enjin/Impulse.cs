namespace Pellabex.Quaneno.Enjin
{
	/// <summary>
	/// A force added to a fighter's speed on each of its remaining frames.
	/// </summary>
	public class Impulse
	{
		public Point3D magnitude;
		public int life;

		public Impulse(Point3D magnitude, int life)
		{
			this.magnitude = magnitude;
			this.life = life;
		}
	}
}
