using UnityEngine;
using UnityEngine.UI;

namespace Pellabex.UI
{
	/// <summary>
	/// Vertical pooled layout group: the twin of HorizontalPooledLayoutGroup along y, with
	/// jumping to an entry.
	/// </summary>
	public class VerticalPooledLayoutGroup : HorizontalOrVerticalPooledLayoutGroup
	{
		protected override void CalculatePoolCount ()
		{
			poolCount = Mathf.CeilToInt(scrollRect.viewport.rect.height / entryMax) + 1;
		}

		protected override void CalculateDims ()
		{
			entryDim = LayoutUtility.GetPreferredHeight ((pool.Peek ().transform as RectTransform));
			entryMax = entryDim + spacing;
		}

		protected override void CalculateIndices ()
		{
			var bounds = RectTransformUtility.CalculateRelativeRectTransformBounds (scrollRect.viewport, scrollRect.content);
			// The content's top edge rises above the viewport's top as it is scrolled down.
			var lower = bounds.max.y - scrollRect.viewport.rect.yMax;
			var upper = lower + scrollRect.viewport.rect.height;

			newLowerVisibleIndex = Mathf.Clamp(Mathf.FloorToInt(lower / entryMax), 0, DataList.Count - 1);
			newUpperVisibleIndex = Mathf.Clamp(Mathf.CeilToInt(upper / entryMax), 0, DataList.Count - 1);
		}

		/// <summary>
		/// Normalised vertical scroll position (1 at the top) that brings the entry to the top of
		/// the view.
		/// </summary>
		public float GetYPositionOfEntry (int index)
		{
			float scrollable = DataList.Count * entryMax - spacing - scrollRect.viewport.rect.height;
			if (scrollable <= 0f)
			{
				return 1f;
			}
			return Mathf.Clamp01(1f - index * entryMax / scrollable);
		}

		public void JumpToIndex (int index)
		{
			scrollRect.verticalNormalizedPosition = GetYPositionOfEntry(index);
			UpdateVisibleEntries();
		}

		public override void CalculateLayoutInputHorizontal ()
		{
			base.CalculateLayoutInputHorizontal ();
			CalcAlongAxis (0, true);
		}

		public override void CalculateLayoutInputVertical ()
		{
			CalcAlongAxis (1, true);
		}

		public override void SetLayoutHorizontal ()
		{
			SetChildrenAlongAxis (0, true);
		}

		public override void SetLayoutVertical ()
		{
			SetChildrenAlongAxis (1, true);
		}

		protected override void UpdateChildrenPositions ()
		{
			UpdateChildrenPositions (1);
		}
	}
}
