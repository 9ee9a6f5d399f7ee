/*
 * Static helpers that build opaque blended or faded Color32 values from float Unity colors,
 * turning each 0–1 channel into a byte.
 */
using System;
using System.Resources;
using UnityEngine;
using UnityEngine.UI;

public class GumUtil {


	public static Color32 GetProportionalColor(Color baseColor, Color targetColor, float proportion)
	{
		// Linear blend per channel: base r 0.2, target 1.0 and proportion 0.5 give 0.6, and 0.6 ×
		// 255 is 153. Convert.ToByte rounds and throws OverflowException outside 0–255.
		byte red = Convert.ToByte((baseColor.r + ((targetColor.r - baseColor.r) * proportion)) * 255);
		byte green = Convert.ToByte((baseColor.g + ((targetColor.g - baseColor.g) * proportion)) * 255);
		byte blue = Convert.ToByte((baseColor.b + ((targetColor.b - baseColor.b) * proportion)) * 255);
		byte alpha = Convert.ToByte(255);

		return new Color32(red, green, blue, alpha);
	}

	public static Color32 GetProportionalAlpha (Color baseColor, float proportion)
	{
		byte red = Convert.ToByte(baseColor.r * 255);
		byte green = Convert.ToByte(baseColor.g * 255);
		byte blue = Convert.ToByte(baseColor.b * 255);
		// Only alpha is scaled, so RGB keep the base values.
		byte alpha = Convert.ToByte(baseColor.a * proportion * 255);

		return new Color32(red, green, blue, alpha);
	}
		
}
