/*
 * Provides shortcuts for animating a RectTransform's anchoredPosition and sizeDelta with Go
 * tweens, for shifting anchoredPosition in place, and for destroying children. The tween helpers
 * add a vector2 property by name to a GoTweenConfig, so the strings must match the RectTransform
 * property names.
 */
using UnityEngine;

namespace Pellabex.Extensions
{
	public static class RectTransformExtensions
	{
		/// <summary>
		/// The caller's config is changed in place: the anchoredPosition property is added to it
		/// and the same object goes to the tween, so its other settings carry over.
		/// </summary>
		public static GoTween anchoredPositionTo(this RectTransform transform, float duration, Vector2 endValue, GoTweenConfig config, bool isRelative = false)
		{
			config.vector2Prop("anchoredPosition", endValue, isRelative);
			return Go.to(transform, duration, config);
		}

		public static GoTween anchoredPositionFrom(this RectTransform transform, float duration, Vector2 endValue, GoTweenConfig config, bool isRelative = false)
		{
			config.vector2Prop("anchoredPosition", endValue, isRelative);
			return Go.from(transform, duration, config);
		}

		/// <summary>
		/// Builds a fresh config each call and passes on the value that vector2Prop returns.
		/// </summary>
		public static GoTween anchoredPositionTo(this RectTransform transform, float duration, Vector2 endValue, bool isRelative = false)
		{
			return Go.to(transform, duration, new GoTweenConfig().vector2Prop("anchoredPosition", endValue, isRelative));
		}

		public static GoTween anchoredPositionFrom(this RectTransform transform, float duration, Vector2 endValue, bool isRelative = false)
		{
			return Go.from(transform, duration, new GoTweenConfig().vector2Prop("anchoredPosition", endValue, isRelative));
		}

		public static GoTween sizeDeltaTo(this RectTransform transform, float duration, Vector2 endValue, bool isRelative = false)
		{
			return Go.to(transform, duration, new GoTweenConfig().vector2Prop("sizeDelta", endValue, isRelative));
		}

		public static GoTween sizeDeltaFrom(this RectTransform transform, float duration, Vector2 endValue, bool isRelative = false)
		{
			return Go.from(transform, duration, new GoTweenConfig().vector2Prop("sizeDelta", endValue, isRelative));
		}

		/// <summary>
		/// A null axis is left unchanged: anchoredPosition (10, 5) with x 3 becomes (13, 5).
		/// </summary>
		public static void IncrementAnchoredPosition(this RectTransform transform, float? x = null, float? y = null)
		{
			Vector2 pos = transform.anchoredPosition;

			if (x.HasValue)
				pos.x += x.Value;

			if (y.HasValue)
				pos.y += y.Value;

			transform.anchoredPosition = pos;
		}

		public static void IncrementAnchoredPosition(this RectTransform transform, Vector2 offset)
		{
			Vector2 pos = transform.anchoredPosition;
			pos += offset;

			transform.anchoredPosition = pos;
		}

		/// <summary>
		/// Mirror of the increment: anchoredPosition (10, 5) with y 2 becomes (10, 3).
		/// </summary>
		public static void DecrementAnchoredPosition(this RectTransform transform, float? x = null, float? y = null)
		{
			Vector2 pos = transform.anchoredPosition;

			if (x.HasValue)
				pos.x -= x.Value;

			if (y.HasValue)
				pos.y -= y.Value;

			transform.anchoredPosition = pos;
		}

		public static void DecrementAnchoredPosition(this RectTransform transform, Vector2 offset)
		{
			Vector2 pos = transform.anchoredPosition;
			pos -= offset;

			transform.anchoredPosition = pos;
		}

		/// <summary>
		/// For a RectTransform receiver, C# prefers this overload to the Component one. Unlike that
		/// one, it has no null-transform check.
		/// </summary>
		public static void RemoveAllChildren(this RectTransform source)
		{
			foreach (Transform child in source)
			{
				UnityEngine.GameObject.Destroy(child.gameObject);
			}
		}
	}
}
