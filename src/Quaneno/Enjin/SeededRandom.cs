/*
 * Holds two independent seeded generators: R, set by Init, and R2, set by InitFightGenerator; each
 * must be set up before its range method is used.
 */
namespace Pellabex.Quaneno.Enjin
{
	public static class SeededRandom
	{
		public static MersenneTwister R
		{
			get;
			private set;
		}

		public static MersenneTwister R2
		{
			get;
			private set;
		}

		public static void Init(int seed)
		{
			R = new MersenneTwister(seed);
		}

		public static int GetRandomValueFromRange(Point2D range)
		{
			// Passing y + 1 as the upper bound lets range.y itself be drawn when Next excludes its
			// maximum, so (40, 50) yields 40 to 50.
			int value = R.Next((int)range.x, (int)range.y + 1);
			return value;
		}

		public static void InitFightGenerator(int seed)
		{
			R2 = new MersenneTwister(seed);
		}

		public static int ValueFromRangeFightGenerator(Point2D range)
		{
			int value = R2.Next((int)range.x, (int)range.y + 1);
			return value;
		}
	}
}
