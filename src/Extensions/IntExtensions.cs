using System;

namespace Pellabex.Extensions
{
	public static class IntExtensions
	{
		/// <summary>
		/// Converts a value to its K representation (eg. 123,000 = 123K)
		/// </summary>
		/// <param name="num">value</param>
		/// <returns>Converted value</returns>
		public static String ToKiloFormat(this int num)
		{
			// Values are truncated, not rounded. For example, 123,456,789 gives "123M", 12,345,678
			// gives "12.3M", and 123,456 gives "123K".
			if (num >= 100000000)
			{
				return (num / 1000000).ToString("#,0M");
			}

			if (num >= 10000000)
			{
				return (num / 1000000D).ToString("0.#") + "M";
			}

			if (num >= 100000)
			{
				return (num / 1000).ToString("#,0K");
			}

			return num.ToString("#,0");
		}

		public static int FindPositionOfFirstNonZeroBit(this int num)
		{
			int move = num;
			int position = 0;
			// Counts trailing zero bits, so 12 gives 2. Both 0 and odd numbers give 0.
			while (move != 0 && (move & 1) == 0)
			{
				move >>= 1;
				position++;
			}
			return position;
		}
	}
}
