using UnityEngine;

namespace Pellabex.Utils
{
	public static class ColorUtils
	{
		/// <summary>
		/// Builds a colour from [r, g, b] or [r, g, b, a] in 0..1. A given alpha wins over the
		/// array's fourth value; without either the colour is opaque.
		/// </summary>
		public static Color FromArray(float[] rgba, float alpha = -1f)
		{
			if (rgba == null || rgba.Length < 3)
			{
				return Color.white;
			}
			float a = alpha >= 0f ? alpha : (rgba.Length > 3 ? rgba[3] : 1f);
			return new Color(rgba[0], rgba[1], rgba[2], a);
		}
	}
}
