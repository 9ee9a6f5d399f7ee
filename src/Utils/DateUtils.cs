using System;

namespace Pellabex.Utils
{
	/// <summary>
	/// Server clock: ServerDateOffset is how far the device's UTC clock runs ahead of the server's,
	/// so the server's time now is the device's time minus the offset.
	/// </summary>
	public static class DateUtils
	{
		private static readonly DateTime UNIX_EPOCH = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

		public static TimeSpan ServerDateOffset { get; private set; }

		public static DateTime GetUTCNow()
		{
			return DateTime.UtcNow;
		}

		public static DateTime GetUTCNowWithServerOffset()
		{
			return DateTime.UtcNow - ServerDateOffset;
		}

		/// <summary>
		/// The offset is measured against the already adjusted clock, so it adds to the one held.
		/// </summary>
		public static void SetServerDateOffset(TimeSpan offset)
		{
			ServerDateOffset += offset;
		}

		/// <summary>
		/// A Unix time in milliseconds, shifted like the other server dates.
		/// </summary>
		public static DateTime ConvertFromUnixTimeWithServerOffset(long unixTimeMilliseconds)
		{
			return UNIX_EPOCH.AddMilliseconds(unixTimeMilliseconds) - ServerDateOffset;
		}
	}
}
