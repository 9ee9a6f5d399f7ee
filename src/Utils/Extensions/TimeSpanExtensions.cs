/*
 * Gives floor-rounded whole totals of a TimeSpan and formats a span as space-separated localised
 * units. ToShortFormat finds the most significant non-zero unit. From there it calls entries of
 * the map array in order, and each entry appends a number and a localised suffix.
 */
using System;
using System.Text;
using Pellabex.Quaneno;

namespace Pellabex.Utils.Extensions
{
	public static class TimeSpanExtensions
	{
		/// <summary>
		/// Flooring rounds negative spans away from zero: -1.5 days gives -2.
		/// </summary>
		public static int TotalWholeDays(this TimeSpan source)
		{
			return (int) Math.Floor(source.TotalDays);
		}

		public static int TotalWholeHours(this TimeSpan source)
		{
			return (int) Math.Floor(source.TotalHours);
		}

		public static int TotalWholeMinutes(this TimeSpan source)
		{
			return (int) Math.Floor(source.TotalMinutes);
		}

		public static int TotalWholeSeconds(this TimeSpan source)
		{
			return (int) Math.Floor(source.TotalSeconds);
		}

		/// <summary>
		/// Converts a timespan into a short format string
		/// </summary>
		/// <param name="timeSpan">Your TimeSpan</param>
		/// <param name="significantMeasures">
		/// The number of significant measures to return starting from
		/// the most significant measure that is present in the time span.
		/// 0 = all measures
		/// </param>
		/// <param name="useSuperShortFormat">If more compact format should be used.</param>
		public static string ToShortFormat(this TimeSpan timeSpan, int significantMeasures = 0, bool useSuperShortFormat = true)
		{
			StringBuilder sb = new StringBuilder();

			int firstIndex = 0;

			if (timeSpan.TotalWholeDays() > 0)
			{
				firstIndex = 0;
			}
			else if (timeSpan.TotalWholeHours() > 0)
			{
				firstIndex = 1;
			}
			else if (timeSpan.TotalWholeMinutes() > 0)
			{
				firstIndex = 2;
			}
			else if (timeSpan.TotalWholeSeconds() >= 0)
			{
				firstIndex = 3;
			}

			if (significantMeasures <= 0)
			{
				significantMeasures = map.Length;
			}

			// Example: 1 h 5 min 30 s with significantMeasures 2 gives firstIndex 1 and lastIndex
			// 3, so hours and minutes are written. With 0, output runs on through seconds.
			int lastIndex = Math.Min(map.Length, firstIndex + significantMeasures);

			for (int i = firstIndex; i < lastIndex; i++)
			{
				// Units use the component properties, such as Hours from 0 to 23. The leading unit
				// still shows its full total, because every larger unit is zero by then.
				map[i](sb, timeSpan, useSuperShortFormat);

				if (i != lastIndex - 1)
				{
					AppendSpace(sb);
				}
			}

			return sb.ToString();
		}

		private static void AppendDays(StringBuilder sb, TimeSpan timeSpan, bool useSuperShortFormat)
		{
			sb.Append(timeSpan.Days);
			sb.Append(LocalisationManager.GetLocale("short_days"));
		}

		private static void AppendHours(StringBuilder sb, TimeSpan timeSpan, bool useSuperShortFormat)
		{
			sb.Append(timeSpan.Hours);
			sb.Append(LocalisationManager.GetLocale("short_hours"));
		}

		private static void AppendMinutes(StringBuilder sb, TimeSpan timeSpan, bool useSuperShortFormat)
		{
			sb.Append(timeSpan.Minutes);
			var suffix = useSuperShortFormat ? "super_short_minutes" : "short_minutes";
			sb.Append(LocalisationManager.GetLocale(suffix));
		}

		private static void AppendSeconds(StringBuilder sb, TimeSpan timeSpan, bool useSuperShortFormat)
		{
			sb.Append(timeSpan.Seconds);
			var suffix = useSuperShortFormat ? "super_short_seconds" : "short_seconds";
			sb.Append(LocalisationManager.GetLocale(suffix));
		}

		private static void AppendSpace(StringBuilder sb)
		{
			sb.Append(' ');
		}

		/// <summary>
		/// The order must match the firstIndex values 0 to 3 chosen above. Days and hours ignore
		/// the format flag.
		/// </summary>
		private static Action<StringBuilder, TimeSpan, bool>[] map = new Action<StringBuilder, TimeSpan, bool>[]
				{
						AppendDays,
						AppendHours,
						AppendMinutes,
						AppendSeconds
				};
	}
}
