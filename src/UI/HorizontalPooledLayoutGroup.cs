/*
 * Supplies the horizontal measurements for a pooled layout group: entries are sized by the
 * preferred width of a pooled entry, and the viewport's scroll offset within the content becomes
 * the range of data indices to show. Layout passes go to the base helpers, with axis 0 for widths
 * and axis 1 for heights.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Pellabex.UI
{
	/// <summary>
	/// Horizontal pooled layout group.
	/// </summary>
	public class HorizontalPooledLayoutGroup : HorizontalOrVerticalPooledLayoutGroup
	{
		protected override void CalculatePoolCount ()
		{
			// The extra entry covers partly visible entries at both edges. For example, a 300-wide
			// viewport with entryMax of 100 gives 3 + 1 = 4 pooled entries. This divides by
			// entryMax, so CalculateDims must set it first.
			poolCount = Mathf.CeilToInt(scrollRect.viewport.rect.width / entryMax) + 1;
		}

		protected override void CalculateDims ()
		{
			entryDim = LayoutUtility.GetPreferredWidth ((pool.Peek ().transform as RectTransform));
			entryMax = entryDim + spacing;
		}

		protected override void CalculateIndices ()
		{
			var bounds = RectTransformUtility.CalculateRelativeRectTransformBounds (scrollRect.viewport, scrollRect.content);
			var lower = -bounds.min.x;
			var upper = lower + scrollRect.viewport.rect.width;

			// For example, with bounds.min.x at -250 and entryMax at 100, lower is 250, which
			// gives index 2. Upper is 550, which gives ceil 5.5 = 6. Both indices are clamped into
			// the data range.
			newLowerVisibleIndex = Mathf.Clamp(Mathf.FloorToInt(lower / entryMax), 0, DataList.Count - 1);
			newUpperVisibleIndex = Mathf.Clamp(Mathf.CeilToInt(upper / entryMax), 0, DataList.Count - 1);
		}

		public override void CalculateLayoutInputHorizontal ()
		{
			base.CalculateLayoutInputHorizontal ();
			CalcAlongAxis (0, false);
		}

		public override void CalculateLayoutInputVertical ()
		{
			CalcAlongAxis (1, false);
		}

		public override void SetLayoutHorizontal ()
		{
			SetChildrenAlongAxis (0, false);
		}

		public override void SetLayoutVertical ()
		{
			SetChildrenAlongAxis (1, false);
		}

		protected override void UpdateChildrenPositions ()
		{
			UpdateChildrenPositions (0);
		}
	}
}
