// Stand-in for UnityEngine.UI's layout family (layout groups place children along an axis as Unity's do; elements, LayoutUtility, LayoutRebuilder).
using System;
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	public interface ILayoutElement
	{
		void CalculateLayoutInputHorizontal();
		void CalculateLayoutInputVertical();
		float minWidth { get; }
		float preferredWidth { get; }
		float flexibleWidth { get; }
		float minHeight { get; }
		float preferredHeight { get; }
		float flexibleHeight { get; }
		int layoutPriority { get; }
	}
	public interface ILayoutController { void SetLayoutHorizontal(); void SetLayoutVertical(); }
	public interface ILayoutGroup : ILayoutController { }
	public interface ILayoutIgnorer { bool ignoreLayout { get; } }

	public class LayoutElement : UIBehaviour, ILayoutElement, ILayoutIgnorer
	{
		public virtual bool ignoreLayout { get; set; }
		public virtual float minWidth { get; set; } = -1f;
		public virtual float minHeight { get; set; } = -1f;
		public virtual float preferredWidth { get; set; } = -1f;
		[SerializeField] float m_PreferredHeight = -1f;
		public virtual float preferredHeight { get => m_PreferredHeight; set => m_PreferredHeight = value; }
		public virtual float flexibleWidth { get; set; } = -1f;
		public virtual float flexibleHeight { get; set; } = -1f;
		public virtual int layoutPriority { get; set; } = 1;
		public virtual void CalculateLayoutInputHorizontal() { }
		public virtual void CalculateLayoutInputVertical() { }
	}

	public static class LayoutUtility
	{
		public static float GetMinSize(RectTransform rect, int axis) => axis == 0 ? GetMinWidth(rect) : GetMinHeight(rect);
		public static float GetPreferredSize(RectTransform rect, int axis) => axis == 0 ? GetPreferredWidth(rect) : GetPreferredHeight(rect);
		public static float GetFlexibleSize(RectTransform rect, int axis) => axis == 0 ? GetFlexibleWidth(rect) : GetFlexibleHeight(rect);
		public static float GetMinWidth(RectTransform rect) => GetLayoutProperty(rect, e => e.minWidth, 0f);
		public static float GetPreferredWidth(RectTransform rect) => Mathf.Max(GetMinWidth(rect), GetLayoutProperty(rect, e => e.preferredWidth, 0f));
		public static float GetFlexibleWidth(RectTransform rect) => GetLayoutProperty(rect, e => e.flexibleWidth, 0f);
		public static float GetMinHeight(RectTransform rect) => GetLayoutProperty(rect, e => e.minHeight, 0f);
		public static float GetPreferredHeight(RectTransform rect) => Mathf.Max(GetMinHeight(rect), GetLayoutProperty(rect, e => e.preferredHeight, 0f));
		public static float GetFlexibleHeight(RectTransform rect) => GetLayoutProperty(rect, e => e.flexibleHeight, 0f);
		public static float GetLayoutProperty(RectTransform rect, Func<ILayoutElement, float> property, float defaultValue) => GetLayoutProperty(rect, property, defaultValue, out _);
		public static float GetLayoutProperty(RectTransform rect, Func<ILayoutElement, float> property, float defaultValue, out ILayoutElement source)
		{
			source = null;
			if (rect == null) return 0f;
			float min = defaultValue;
			int maxPriority = int.MinValue;
			foreach (var c in rect.GetComponents<ILayoutElement>())
			{
				if (c is Behaviour b && !b.isActiveAndEnabled) continue;
				float v = property(c);
				if (v < 0f) continue;
				if (c.layoutPriority > maxPriority) { min = v; maxPriority = c.layoutPriority; source = c; }
				else if (c.layoutPriority == maxPriority && v > min) { min = v; source = c; }
			}
			return min;
		}
	}

	public static class LayoutRebuilder
	{
		public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot)
		{
			// Handles groups in parent-first order, computing and setting each axis one group at a
			// time, unlike Unity, which computes sizes children-first and covers all layout
			// elements and controllers; a parent here therefore reads a nested group's totals from
			// the previous call.
			foreach (var g in layoutRoot.GetComponentsInChildren<LayoutGroup>())
			{
				g.CalculateLayoutInputHorizontal();
				g.SetLayoutHorizontal();
				g.CalculateLayoutInputVertical();
				g.SetLayoutVertical();
			}
		}
		/// <summary>
		/// Does nothing, unlike Unity, which queues the layout for rebuild before the next render.
		/// </summary>
		public static void MarkLayoutForRebuild(RectTransform rect) { }
	}

	[Serializable]
	public class RectOffset
	{
		public int left { get; set; }
		public int right { get; set; }
		public int top { get; set; }
		public int bottom { get; set; }
		public int horizontal => left + right;
		public int vertical => top + bottom;
		public RectOffset() { }
		public RectOffset(int left, int right, int top, int bottom) { this.left = left; this.right = right; this.top = top; this.bottom = bottom; }
	}

	public abstract class LayoutGroup : UIBehaviour, ILayoutElement, ILayoutGroup
	{
		[SerializeField] protected RectOffset m_Padding = new RectOffset();
		[SerializeField] protected TextAnchor m_ChildAlignment = TextAnchor.UpperLeft;
		Vector2 totalMin, totalPreferred, totalFlexible;
		[NonSerialized] List<RectTransform> m_RectChildren = new List<RectTransform>();

		public RectOffset padding { get => m_Padding; set => m_Padding = value; }
		public TextAnchor childAlignment { get => m_ChildAlignment; set => m_ChildAlignment = value; }
		protected RectTransform rectTransform => transform as RectTransform;
		protected List<RectTransform> rectChildren => m_RectChildren;

		public virtual void CalculateLayoutInputHorizontal()
		{
			m_RectChildren.Clear();
			foreach (Transform t in transform)
			{
				if (!t.gameObject.activeInHierarchy || !(t is RectTransform rt)) continue;
				// Only the first ILayoutIgnorer is checked, unlike Unity, which skips the child if
				// any of them ignores layout.
				var ig = t.GetComponent<ILayoutIgnorer>();
				if (ig != null && ig.ignoreLayout) continue;
				m_RectChildren.Add(rt);
			}
		}
		public abstract void CalculateLayoutInputVertical();
		public abstract void SetLayoutHorizontal();
		public abstract void SetLayoutVertical();

		public virtual float minWidth => totalMin.x;
		public virtual float preferredWidth => totalPreferred.x;
		public virtual float flexibleWidth => totalFlexible.x;
		public virtual float minHeight => totalMin.y;
		public virtual float preferredHeight => totalPreferred.y;
		public virtual float flexibleHeight => totalFlexible.y;
		public virtual int layoutPriority => 0;

		protected float GetTotalMinSize(int axis) => totalMin[axis];
		protected float GetTotalPreferredSize(int axis) => totalPreferred[axis];
		protected float GetTotalFlexibleSize(int axis) => totalFlexible[axis];

		protected float GetStartOffset(int axis, float requiredSpaceWithoutPadding)
		{
			float required = requiredSpaceWithoutPadding + (axis == 0 ? padding.horizontal : padding.vertical);
			float available = rectTransform.rect.size[axis];
			float surplus = available - required;
			float alignment = axis == 0 ? ((int)childAlignment % 3) * 0.5f : ((int)childAlignment / 3) * 0.5f;
			return (axis == 0 ? padding.left : padding.top) + surplus * alignment;
		}

		protected void SetLayoutInputForAxis(float totalMinV, float totalPreferredV, float totalFlexibleV, int axis)
		{
			totalMin[axis] = totalMinV;
			totalPreferred[axis] = totalPreferredV;
			totalFlexible[axis] = totalFlexibleV;
		}

		protected void SetChildAlongAxis(RectTransform rect, int axis, float pos)
		{
			if (rect == null) return;
			SetChildAlongAxis(rect, axis, pos, rect.sizeDelta[axis]);
		}

		protected void SetChildAlongAxis(RectTransform rect, int axis, float pos, float size)
		{
			if (rect == null) return;
			rect.SetInsetAndSizeFromParentEdge(axis == 0 ? RectTransform.Edge.Left : RectTransform.Edge.Top, pos, size);
		}

		/// <summary>
		/// Always assigns and never marks dirty, unlike Unity, which skips an equal value and
		/// otherwise marks the layout for rebuild.
		/// </summary>
		protected void SetProperty<T>(ref T currentValue, T newValue)
		{
			currentValue = newValue;
		}

		/// <summary>
		/// Both are empty, unlike Unity, which marks the layout for rebuild.
		/// </summary>
		protected void SetDirty() { }
		public virtual void SetLayoutDirty() { }
	}

	public abstract class HorizontalOrVerticalLayoutGroup : LayoutGroup
	{
		[SerializeField] protected float m_Spacing;
		[SerializeField] protected bool m_ChildForceExpandWidth = true;
		[SerializeField] protected bool m_ChildForceExpandHeight = true;
		[SerializeField] protected bool m_ChildControlWidth = true;
		[SerializeField] protected bool m_ChildControlHeight = true;

		public float spacing { get => m_Spacing; set => m_Spacing = value; }
		public bool childForceExpandWidth { get => m_ChildForceExpandWidth; set => m_ChildForceExpandWidth = value; }
		public bool childForceExpandHeight { get => m_ChildForceExpandHeight; set => m_ChildForceExpandHeight = value; }
		public bool childControlWidth { get => m_ChildControlWidth; set => m_ChildControlWidth = value; }
		public bool childControlHeight { get => m_ChildControlHeight; set => m_ChildControlHeight = value; }

		protected void CalcAlongAxis(int axis, bool isVertical)
		{
			float combinedPadding = axis == 0 ? padding.horizontal : padding.vertical;
			bool control = axis == 0 ? m_ChildControlWidth : m_ChildControlHeight;
			bool expand = axis == 0 ? m_ChildForceExpandWidth : m_ChildForceExpandHeight;
			float totalMinV = combinedPadding, totalPreferredV = combinedPadding, totalFlexibleV = 0f;
			bool alongOther = isVertical ^ (axis == 1);
			foreach (var child in rectChildren)
			{
				GetChildSizes(child, axis, control, expand, out float min, out float preferred, out float flexible);
				if (alongOther)
				{
					totalMinV = Mathf.Max(min + combinedPadding, totalMinV);
					totalPreferredV = Mathf.Max(preferred + combinedPadding, totalPreferredV);
					totalFlexibleV = Mathf.Max(flexible, totalFlexibleV);
				}
				else
				{
					totalMinV += min + spacing;
					totalPreferredV += preferred + spacing;
					totalFlexibleV += flexible;
				}
			}
			if (!alongOther && rectChildren.Count > 0)
			{
				totalMinV -= spacing;
				totalPreferredV -= spacing;
			}
			totalPreferredV = Mathf.Max(totalMinV, totalPreferredV);
			SetLayoutInputForAxis(totalMinV, totalPreferredV, totalFlexibleV, axis);
		}

		protected void SetChildrenAlongAxis(int axis, bool isVertical)
		{
			float size = rectTransform.rect.size[axis];
			bool control = axis == 0 ? m_ChildControlWidth : m_ChildControlHeight;
			bool expand = axis == 0 ? m_ChildForceExpandWidth : m_ChildForceExpandHeight;
			bool alongOther = isVertical ^ (axis == 1);
			if (alongOther)
			{
				float inner = size - (axis == 0 ? padding.horizontal : padding.vertical);
				foreach (var child in rectChildren)
				{
					GetChildSizes(child, axis, control, expand, out float min, out float preferred, out float flexible);
					float requiredSpace = Mathf.Clamp(inner, min, flexible > 0f ? size : preferred);
					float start = GetStartOffset(axis, requiredSpace);
					if (control) SetChildAlongAxis(child, axis, start, requiredSpace);
					else SetChildAlongAxis(child, axis, start);
				}
			}
			else
			{
				// Along the stacking axis each controlled child gets its preferred size, laid out
				// from the leading padding, unlike Unity, which shares surplus space by min,
				// preferred and flexible sizes and shifts by child alignment, so childForceExpand
				// and alignment have no effect on this axis here.
				float pos = axis == 0 ? padding.left : padding.top;
				foreach (var child in rectChildren)
				{
					GetChildSizes(child, axis, control, expand, out float min, out float preferred, out float flexible);
					float childSize = control ? preferred : child.sizeDelta[axis];
					SetChildAlongAxis(child, axis, pos, childSize);
					pos += childSize + spacing;
				}
			}
		}

		void GetChildSizes(RectTransform child, int axis, bool controlSize, bool childForceExpand, out float min, out float preferred, out float flexible)
		{
			if (!controlSize)
			{
				min = child.sizeDelta[axis];
				preferred = min;
				flexible = 0f;
			}
			else
			{
				min = LayoutUtility.GetMinSize(child, axis);
				preferred = LayoutUtility.GetPreferredSize(child, axis);
				flexible = LayoutUtility.GetFlexibleSize(child, axis);
			}
			if (childForceExpand) flexible = Mathf.Max(flexible, 1f);
		}
	}

	public class VerticalLayoutGroup : HorizontalOrVerticalLayoutGroup
	{
		public override void CalculateLayoutInputHorizontal() { base.CalculateLayoutInputHorizontal(); CalcAlongAxis(0, true); }
		public override void CalculateLayoutInputVertical() => CalcAlongAxis(1, true);
		public override void SetLayoutHorizontal() => SetChildrenAlongAxis(0, true);
		public override void SetLayoutVertical() => SetChildrenAlongAxis(1, true);
	}
}
