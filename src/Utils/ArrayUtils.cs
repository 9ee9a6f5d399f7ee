namespace Pellabex.Utils
{
	/// <summary>
	/// Per-rank tables: an index past the end reads the last element.
	/// </summary>
	public static class ArrayUtils
	{
		/// <summary>
		/// A missing or empty table reads as 0.
		/// </summary>
		public static int GetIntArrayElementAtIndexOrLast(int[] array, int index)
		{
			if (array == null || array.Length == 0)
			{
				return 0;
			}
			return array.GetArrayElementAtIndexOrLast(index);
		}

		public static T GetArrayElementAtIndexOrLast<T>(this T[] array, int index)
		{
			return index < array.Length ? array[index] : array[array.Length - 1];
		}
	}
}
