// Stand-in for UnityEngine's RectTransform (anchors, pivot and size kept as values; every GameObject here has one).
using System;

namespace UnityEngine
{
	public partial class RectTransform : Transform
	{
		/// <summary>
		/// Anchors, pivot and sizeDelta are plain values here: changing them sends no
		/// OnRectTransformDimensionsChange, which Unity sends when a rect's size changes.
		/// </summary>
		public enum Edge { Left, Right, Top, Bottom }
		public enum Axis { Horizontal, Vertical }

		Vector2 m_AnchorMin = new Vector2(0.5f, 0.5f);
		Vector2 m_AnchorMax = new Vector2(0.5f, 0.5f);
		Vector2 m_SizeDelta = new Vector2(100f, 100f);
		Vector2 m_Pivot = new Vector2(0.5f, 0.5f);

		public Vector2 anchorMin { get => m_AnchorMin; set => m_AnchorMin = value; }
		public Vector2 anchorMax { get => m_AnchorMax; set => m_AnchorMax = value; }
		public Vector2 sizeDelta { get => m_SizeDelta; set => m_SizeDelta = value; }
		public Vector2 pivot { get => m_Pivot; set => m_Pivot = value; }

		Vector2 ParentSize => m_Parent is RectTransform p ? p.rect.size : Vector2.zero;

		Vector2 AnchorReference
		{
			get
			{
				if (!(m_Parent is RectTransform p)) return Vector2.zero;
				var pr = p.rect;
				var a = new Vector2(Mathf.Lerp(m_AnchorMin.x, m_AnchorMax.x, m_Pivot.x), Mathf.Lerp(m_AnchorMin.y, m_AnchorMax.y, m_Pivot.y));
				return pr.min + Vector2.Scale(pr.size, a);
			}
		}

		public Vector2 anchoredPosition
		{
			get => (Vector2)m_LocalPosition - AnchorReference;
			set { var r = AnchorReference; localPosition = new Vector3(value.x + r.x, value.y + r.y, m_LocalPosition.z); }
		}
		public Vector3 anchoredPosition3D
		{
			get { var a = anchoredPosition; return new Vector3(a.x, a.y, m_LocalPosition.z); }
			set { anchoredPosition = value; m_LocalPosition.z = value.z; }
		}

		public Rect rect
		{
			get
			{
				var size = m_SizeDelta + Vector2.Scale(m_AnchorMax - m_AnchorMin, ParentSize);
				return new Rect(-m_Pivot.x * size.x, -m_Pivot.y * size.y, size.x, size.y);
			}
		}

		public Vector2 offsetMin
		{
			get => anchoredPosition - Vector2.Scale(m_SizeDelta, m_Pivot);
			set
			{
				var offset = value - offsetMin;
				m_SizeDelta -= offset;
				anchoredPosition += Vector2.Scale(offset, Vector2.one - m_Pivot);
			}
		}
		public Vector2 offsetMax
		{
			get => anchoredPosition + Vector2.Scale(m_SizeDelta, Vector2.one - m_Pivot);
			set
			{
				var offset = value - offsetMax;
				m_SizeDelta += offset;
				anchoredPosition += Vector2.Scale(offset, m_Pivot);
			}
		}

		public void SetSizeWithCurrentAnchors(Axis axis, float size)
		{
			int i = (int)axis;
			var sd = m_SizeDelta;
			sd[i] = size - ParentSize[i] * (m_AnchorMax[i] - m_AnchorMin[i]);
			m_SizeDelta = sd;
		}

		public void SetInsetAndSizeFromParentEdge(Edge edge, float inset, float size)
		{
			int axis = edge == Edge.Top || edge == Edge.Bottom ? 1 : 0;
			bool end = edge == Edge.Top || edge == Edge.Right;
			float anchor = end ? 1f : 0f;
			var amin = m_AnchorMin; amin[axis] = anchor; m_AnchorMin = amin;
			var amax = m_AnchorMax; amax[axis] = anchor; m_AnchorMax = amax;
			var sd = m_SizeDelta; sd[axis] = size; m_SizeDelta = sd;
			var ap = anchoredPosition;
			ap[axis] = end ? -inset - size * (1f - m_Pivot[axis]) : inset + size * m_Pivot[axis];
			anchoredPosition = ap;
		}

		public void GetLocalCorners(Vector3[] corners)
		{
			var r = rect;
			corners[0] = new Vector3(r.xMin, r.yMin, 0f);
			corners[1] = new Vector3(r.xMin, r.yMax, 0f);
			corners[2] = new Vector3(r.xMax, r.yMax, 0f);
			corners[3] = new Vector3(r.xMax, r.yMin, 0f);
		}

		public void GetWorldCorners(Vector3[] corners)
		{
			GetLocalCorners(corners);
			var m = localToWorldMatrix;
			for (int i = 0; i < 4; i++) corners[i] = m.MultiplyPoint(corners[i]);
		}

		/// <summary>
		/// Does nothing, because rect is worked out from the anchors on every read; Unity
		/// recomputes its stored rect data here.
		/// </summary>
		public void ForceUpdateRectTransforms() { }
	}
}
