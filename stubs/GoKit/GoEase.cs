// Stand-in for GoKit's ease types and ease functions (t = elapsed, b = start, c = change, d = duration).
using System;
using UnityEngine;

/// <summary>
/// GoKit's GoEaseType has more members, such as BackIn, ElasticIn and BounceOut.
/// </summary>
public enum GoEaseType
{
	Linear,
	SineIn,
	SineOut,
	SineInOut,
	QuadIn,
	QuadOut,
	QuadInOut,
	CubicIn,
	CubicOut,
	QuartOut,
	QuintIn,
	QuintOut,
	ExpoIn,
	ExpoOut,
	CircIn,
	CircOut,
	BackOut,
	ElasticOut,
	BounceInOut
}

public static class GoEaseQuintic
{
	public static float EaseIn(float t, float b, float c, float d)
	{
		return c * Mathf.Pow(t / d, 5) + b;
	}
}

internal static class GoEase
{
	internal static Func<float, float, float, float, float> Get(GoEaseType type)
	{
		Func<float, float> f = Curve(type);
		// A duration of zero or less gives b + c, and t is clamped to 0..d, whereas GoKit's Penner
		// functions use t and d unchecked.
		return (t, b, c, d) => d <= 0f ? b + c : b + c * f(Mathf.Clamp01(t / d));
	}

	// Each curve maps progress 0..1 to 0..1 (overshooting for Back and Elastic).
	static Func<float, float> Curve(GoEaseType type)
	{
		const float pi = Mathf.PI;
		switch (type)
		{
			case GoEaseType.SineIn: return p => 1f - Mathf.Cos(p * pi / 2f);
			case GoEaseType.SineOut: return p => Mathf.Sin(p * pi / 2f);
			case GoEaseType.SineInOut: return p => -(Mathf.Cos(pi * p) - 1f) / 2f;
			case GoEaseType.QuadIn: return p => p * p;
			case GoEaseType.QuadOut: return p => 1f - (1f - p) * (1f - p);
			case GoEaseType.QuadInOut: return p => p < 0.5f ? 2f * p * p : 1f - Mathf.Pow(-2f * p + 2f, 2) / 2f;
			case GoEaseType.CubicIn: return p => p * p * p;
			case GoEaseType.CubicOut: return p => 1f - Mathf.Pow(1f - p, 3);
			case GoEaseType.QuartOut: return p => 1f - Mathf.Pow(1f - p, 4);
			case GoEaseType.QuintIn: return p => Mathf.Pow(p, 5);
			case GoEaseType.QuintOut: return p => 1f - Mathf.Pow(1f - p, 5);
			case GoEaseType.ExpoIn: return p => p <= 0f ? 0f : Mathf.Pow(2f, 10f * p - 10f);
			case GoEaseType.ExpoOut: return p => p >= 1f ? 1f : 1f - Mathf.Pow(2f, -10f * p);
			case GoEaseType.CircIn: return p => 1f - Mathf.Sqrt(1f - p * p);
			case GoEaseType.CircOut: return p => Mathf.Sqrt(1f - (p - 1f) * (p - 1f));
			case GoEaseType.BackOut: return p => 1f + 2.70158f * Mathf.Pow(p - 1f, 3) + 1.70158f * Mathf.Pow(p - 1f, 2);
			case GoEaseType.ElasticOut: return p => p <= 0f ? 0f : p >= 1f ? 1f : Mathf.Pow(2f, -10f * p) * Mathf.Sin((p * 10f - 0.75f) * (2f * pi / 3f)) + 1f;
			case GoEaseType.BounceInOut: return p => p < 0.5f ? (1f - Bounce(1f - 2f * p)) / 2f : (1f + Bounce(2f * p - 1f)) / 2f;
			default: return p => p;
		}
	}

	static float Bounce(float p)
	{
		const float n = 7.5625f, d = 2.75f;
		if (p < 1f / d) return n * p * p;
		if (p < 2f / d) return n * (p -= 1.5f / d) * p + 0.75f;
		if (p < 2.5f / d) return n * (p -= 2.25f / d) * p + 0.9375f;
		return n * (p -= 2.625f / d) * p + 0.984375f;
	}
}
