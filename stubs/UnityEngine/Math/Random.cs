// Stand-in for UnityEngine's Random (real pseudo-random values; seedable).
using System;

namespace UnityEngine
{
	public static partial class Random
	{
		static System.Random rng = new System.Random();

		/// <summary>
		/// A given seed yields System.Random's sequence here, not the values Unity's own generator
		/// produces for that seed.
		/// </summary>
		public static void InitState(int seed) { rng = new System.Random(seed); }
		public static int seed { set => InitState(value); }

		public static float value => (float)rng.NextDouble();
		public static float Range(float min, float max) => min + (float)rng.NextDouble() * (max - min);
		public static int Range(int min, int max) => max <= min ? min : rng.Next(min, max);
		public static Vector2 insideUnitCircle
		{
			get
			{
				double a = rng.NextDouble() * Math.PI * 2, r = Math.Sqrt(rng.NextDouble());
				return new Vector2((float)(Math.Cos(a) * r), (float)(Math.Sin(a) * r));
			}
		}
		public static Vector3 onUnitSphere
		{
			get
			{
				double z = rng.NextDouble() * 2 - 1, a = rng.NextDouble() * Math.PI * 2, r = Math.Sqrt(1 - z * z);
				return new Vector3((float)(Math.Cos(a) * r), (float)(Math.Sin(a) * r), (float)z);
			}
		}
		public static Vector3 insideUnitSphere => onUnitSphere * (float)Math.Pow(rng.NextDouble(), 1.0 / 3.0);
		public static Quaternion rotation => Quaternion.Euler(Range(0f, 360f), Range(0f, 360f), Range(0f, 360f));
		public static Color ColorHSV() => Color.HSVToRGB(value, value, value);
	}
}
