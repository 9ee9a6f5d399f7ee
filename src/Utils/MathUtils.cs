using System;

namespace Pellabex.Utils
{
	public static class MathUtils
	{
		private const float EPSILON = 1e-6f;

		public static bool Approximately(float a, float b)
		{
			return Math.Abs(a - b) < EPSILON;
		}

		/// <summary>
		/// Sum of the integers from 'from' up to, not including, 'to'; e.g. 3 for 3 to 4.
		/// </summary>
		public static int ArithmeticProgressionSummatory(int from, int to)
		{
			return (to - from) * (from + to - 1) / 2;
		}
	}
}
