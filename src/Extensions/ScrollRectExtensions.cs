/*
 * Moves or animates a ScrollRect's content toward a given child item, and tweens the normalised
 * scroll positions with QuartOut easing. Each method first forces a canvas update, so positions
 * set by layout are current before they are read.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Pellabex.Extensions
{
	public static class ScrollRectExtensions
	{
		public static void ScrollToItem(this ScrollRect self, GameObject targetItem)
		{
			Canvas.ForceUpdateCanvases();

			// The target must carry a LayoutElement and a RectTransform, otherwise GetComponent
			// returns null and the access throws. With a preferred height of 80, 40 is subtracted
			// from y below.
			float height = targetItem.GetComponent<LayoutElement>().preferredHeight;
			// Both pivots are converted into the ScrollRect's local space. Their difference, less
			// half the item height on y, becomes the content's anchoredPosition.
			self.content.anchoredPosition = (Vector2)self.transform.InverseTransformPoint(self.content.position)
												- (Vector2)self.transform.InverseTransformPoint(targetItem.GetComponent<RectTransform>().position)
												- new Vector2(0, height / 2);
			// Re-clamps the vertical position to the range 0 to 1 so the content does not rest
			// past either end.
			self.verticalNormalizedPosition = Mathf.Clamp01(self.verticalNormalizedPosition);
		}

		public static void ScrollToItem(this ScrollRect self, Component targetItem)
		{
			Canvas.ForceUpdateCanvases();

			float height = targetItem.GetComponent<LayoutElement>().preferredHeight;
			self.content.anchoredPosition = (Vector2)self.transform.InverseTransformPoint(self.content.position)
											  - (Vector2)self.transform.InverseTransformPoint(targetItem.GetComponent<RectTransform>().position)
											  - new Vector2(0, height / 2);
			self.verticalNormalizedPosition = Mathf.Clamp01(self.verticalNormalizedPosition);
		}

		public static void AnimateToItem(this ScrollRect self, Component targetItem, float duration)
		{
			Canvas.ForceUpdateCanvases();

			float startingPosition = self.verticalNormalizedPosition;

			float height = targetItem.GetComponent<LayoutElement>().preferredHeight;
			self.content.anchoredPosition = (Vector2)self.transform.InverseTransformPoint(self.content.position)
											- (Vector2)self.transform.InverseTransformPoint(targetItem.GetComponent<RectTransform>().position)
											- new Vector2(0, height / 2);
			self.verticalNormalizedPosition = Mathf.Clamp01(self.verticalNormalizedPosition);

			// The snap above only serves to read the target position. The vertical position is
			// then restored so the tween starts from where the view was; the horizontal part of
			// the snap stays.
			float endPosition = self.verticalNormalizedPosition;
			self.verticalNormalizedPosition = startingPosition;

			GoTweenConfig gtConfig = new GoTweenConfig();
			gtConfig.floatProp("verticalNormalizedPosition", endPosition);
			gtConfig.setEaseType(GoEaseType.QuartOut);

			Go.to(self, duration, gtConfig);
		}

		public static void AnimateHorizontalNormalisedPosition(this ScrollRect self, float targetNormalisedPosition, float duration)
		{
			Canvas.ForceUpdateCanvases();

			GoTweenConfig gtConfig = new GoTweenConfig();
			// The target value is passed through without clamping.
			gtConfig.floatProp("horizontalNormalizedPosition", targetNormalisedPosition);
			gtConfig.setEaseType(GoEaseType.QuartOut);

			Go.to(self, duration, gtConfig);
		}

		public static void AnimateVerticalNormalisedPosition(this ScrollRect self, float targetNormalisedPosition, float duration)
		{
			Canvas.ForceUpdateCanvases();

			GoTweenConfig gtConfig = new GoTweenConfig();
			gtConfig.floatProp("verticalNormalizedPosition", targetNormalisedPosition);
			gtConfig.setEaseType(GoEaseType.QuartOut);

			Go.to(self, duration, gtConfig);
		}
	}
}
