namespace Pellabex.Quaneno.Enjin
{
	/// <summary>
	/// MT19937 generator, so a fight replays the same from the same seed.
	/// </summary>
	public class MersenneTwister
	{
		private const int N = 624;
		private const int M = 397;
		private const uint MATRIX_A = 0x9908b0dfU;
		private const uint UPPER_MASK = 0x80000000U;
		private const uint LOWER_MASK = 0x7fffffffU;

		private readonly uint[] mt = new uint[N];
		private int mti;

		public MersenneTwister(int seed)
		{
			mt[0] = (uint)seed;
			for (mti = 1; mti < N; mti++)
			{
				mt[mti] = 1812433253U * (mt[mti - 1] ^ (mt[mti - 1] >> 30)) + (uint)mti;
			}
		}

		public uint NextUInt()
		{
			uint y;
			if (mti >= N)
			{
				int kk;
				for (kk = 0; kk < N - M; kk++)
				{
					y = (mt[kk] & UPPER_MASK) | (mt[kk + 1] & LOWER_MASK);
					mt[kk] = mt[kk + M] ^ (y >> 1) ^ ((y & 1U) * MATRIX_A);
				}
				for (; kk < N - 1; kk++)
				{
					y = (mt[kk] & UPPER_MASK) | (mt[kk + 1] & LOWER_MASK);
					mt[kk] = mt[kk + (M - N)] ^ (y >> 1) ^ ((y & 1U) * MATRIX_A);
				}
				y = (mt[N - 1] & UPPER_MASK) | (mt[0] & LOWER_MASK);
				mt[N - 1] = mt[M - 1] ^ (y >> 1) ^ ((y & 1U) * MATRIX_A);
				mti = 0;
			}
			y = mt[mti++];
			y ^= y >> 11;
			y ^= (y << 7) & 0x9d2c5680U;
			y ^= (y << 15) & 0xefc60000U;
			y ^= y >> 18;
			return y;
		}

		/// <summary>
		/// A value from min up to but not including maxExclusive (min when the range is empty).
		/// </summary>
		public int Next(int min, int maxExclusive)
		{
			if (maxExclusive <= min)
			{
				return min;
			}
			return min + (int)(NextUInt() * (1.0 / 4294967296.0) * ((long)maxExclusive - min));
		}
	}
}
