using System;

namespace Pellabex.Quaneno.Enjin
{
	/// <summary>
	/// Upright volume: origin is the centre of its base, it rises height units from there.
	/// </summary>
	public class Cylinder
	{
		public Point3D origin;
		public float radius;
		public float height;

		public Cylinder(Point3D origin, float radius, float height)
		{
			this.origin = origin;
			this.radius = radius;
			this.height = height;
		}

		public Cylinder Translate(Point3D delta)
		{
			return new Cylinder(origin + delta, radius, height);
		}

		public bool Intersects(Cylinder other)
		{
			float dx = other.origin.x - origin.x;
			float dz = other.origin.z - origin.z;
			float reach = radius + other.radius;
			return dx * dx + dz * dz < reach * reach
				&& origin.y < other.origin.y + other.height
				&& other.origin.y < origin.y + height;
		}

		public bool Intersects(Point3D point)
		{
			float dx = point.x - origin.x;
			float dz = point.z - origin.z;
			return dx * dx + dz * dz < radius * radius && point.y >= origin.y && point.y <= origin.y + height;
		}

		/// <summary>
		/// The contact point: across, the point between the two axes split by the radii; up, the
		/// middle of the shared height.
		/// </summary>
		public Point3D CenterBetween(Cylinder other)
		{
			float total = radius + other.radius;
			float t = total > 0f ? radius / total : 0.5f;
			float bottom = Math.Max(origin.y, other.origin.y);
			float top = Math.Min(origin.y + height, other.origin.y + other.height);
			return new Point3D(origin.x + (other.origin.x - origin.x) * t, (bottom + top) / 2f, origin.z + (other.origin.z - origin.z) * t);
		}
	}
}
