/*
 * Capitalises the first character of each space-separated word and lowercases the rest, returning
 * null for null input. Two wrappers supply the current or invariant culture.
 */
using System.Globalization;

namespace Pellabex.Extensions
{
	public static class StringExtensions
	{
		public static string ToTitleCase(this string s, CultureInfo cultureInfo)
		{
			if (s == null)
			{
				return s;
			}

			string[] splitStr = s.Split(' ');
			for (int i = 0; i < splitStr.Length; i++)
			{
				// Empty pieces from repeated spaces are kept, so "hELLO  wORLD" becomes "Hello
				// World" with both spaces.
				if (splitStr[i].Length == 0)
				{
					continue;
				}

				char firstChar = char.ToUpper(splitStr[i][0]);
				string rest = string.Empty;
				if (splitStr[i].Length > 1)
				{
					rest = splitStr[i].Substring(1).ToLower(cultureInfo);
				}
				splitStr[i] = firstChar + rest;
			}

			return string.Join(" ", splitStr);
		}

		public static string ToTitleCase(this string s)
		{
			return s.ToTitleCase(CultureInfo.CurrentCulture);
		}

		public static string ToTitleCaseInvariant(this string s)
		{
			return s.ToTitleCase(CultureInfo.InvariantCulture);
		}
	}
}
