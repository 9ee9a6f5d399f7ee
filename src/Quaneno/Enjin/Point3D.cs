using System;

namespace Pellabex.Quaneno.Enjin
{
	/// <summary>
	/// A position or vector in the arena: x across, y up, z in depth.
	/// </summary>
	public struct Point3D
	{
		public float x;
		public float y;
		public float z;

		public Point3D(float x, float y, float z)
		{
			this.x = x;
			this.y = y;
			this.z = z;
		}

		/// <summary>
		/// A side-view point lifted into the arena with z = 0.
		/// </summary>
		public Point3D(Point2D point)
		{
			x = point.x;
			y = point.y;
			z = 0f;
		}

		public static Point3D operator +(Point3D a, Point3D b)
		{
			return new Point3D(a.x + b.x, a.y + b.y, a.z + b.z);
		}

		public static Point3D operator +(Point3D a, Point2D b)
		{
			return new Point3D(a.x + b.x, a.y + b.y, a.z);
		}

		public static Point3D operator -(Point3D a, Point3D b)
		{
			return new Point3D(a.x - b.x, a.y - b.y, a.z - b.z);
		}

		public static Point3D operator *(Point3D a, float f)
		{
			return new Point3D(a.x * f, a.y * f, a.z * f);
		}

		public static Point3D operator *(float f, Point3D a)
		{
			return new Point3D(a.x * f, a.y * f, a.z * f);
		}

		public static Point3D operator /(Point3D a, float f)
		{
			return new Point3D(a.x / f, a.y / f, a.z / f);
		}

		public float Magnitude()
		{
			return (float)Math.Sqrt(x * x + y * y + z * z);
		}

		public float MagnitudeXZ()
		{
			return (float)Math.Sqrt(x * x + z * z);
		}

		/// <summary>
		/// Turns about the y axis so that local +x (forward) points along the facing angle used by
		/// Fighter.GetAngleToPoint: -π/2 faces world +x, +π/2 faces world -x, 0 faces world -z.
		/// </summary>
		public Point3D RotateByAngle(float angle)
		{
			float sin = (float)Math.Sin(angle);
			float cos = (float)Math.Cos(angle);
			return new Point3D(-x * sin + z * cos, y, -x * cos - z * sin);
		}

		/// <summary>
		/// Reads consecutive x, y, z triples.
		/// </summary>
		public static Point3D[] FromArraySequence(float[] values)
		{
			Point3D[] points = new Point3D[values.Length / 3];
			for (int i = 0; i < points.Length; i++)
			{
				points[i] = new Point3D(values[i * 3], values[i * 3 + 1], values[i * 3 + 2]);
			}
			return points;
		}
	}
}
