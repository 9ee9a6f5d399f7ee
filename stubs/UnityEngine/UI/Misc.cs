// Stand-in for UnityEngine.UI's ScrollRect (a set normalized position moves the content), Mask, GraphicRaycaster and CanvasScaler (plain: values and events kept).
using System;
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	public class ScrollRect : UIBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler, IScrollHandler, IInitializePotentialDragHandler
	{
		public enum MovementType { Unrestricted, Elastic, Clamped }
		public enum ScrollbarVisibility { Permanent, AutoHide, AutoHideAndExpandViewport }
		[Serializable] public class ScrollRectEvent : UnityEvent<Vector2> { }

		[SerializeField] RectTransform m_Content;
		[SerializeField] RectTransform m_Viewport;
		[SerializeField] ScrollRectEvent m_OnValueChanged = new ScrollRectEvent();
		/// <summary>
		/// The normalized position is only what was last set, so a drag leaves it unchanged;
		/// Unity's ScrollRect works it out from where the content lies in the viewport.
		/// </summary>
		Vector2 m_Normalized;

		public RectTransform content { get => m_Content; set => m_Content = value; }
		public RectTransform viewport { get => m_Viewport; set => m_Viewport = value; }
		public bool horizontal { get; set; } = true;
		public bool vertical { get; set; } = true;
		public MovementType movementType { get; set; } = MovementType.Elastic;
		public float elasticity { get; set; } = 0.1f;
		public bool inertia { get; set; } = true;
		public float decelerationRate { get; set; } = 0.135f;
		public float scrollSensitivity { get; set; } = 1f;
		public Scrollbar horizontalScrollbar { get; set; }
		public Scrollbar verticalScrollbar { get; set; }
		public ScrollbarVisibility horizontalScrollbarVisibility { get; set; }
		public ScrollbarVisibility verticalScrollbarVisibility { get; set; }
		public Vector2 velocity { get; set; }
		public ScrollRectEvent onValueChanged { get => m_OnValueChanged; set => m_OnValueChanged = value; }
		public Vector2 normalizedPosition { get => m_Normalized; set => SetNormalizedPosition(value, 0, 1); }
		public float horizontalNormalizedPosition { get => m_Normalized.x; set => SetNormalizedPosition(new Vector2(value, m_Normalized.y), 0, 0); }
		public float verticalNormalizedPosition { get => m_Normalized.y; set => SetNormalizedPosition(new Vector2(m_Normalized.x, value), 1, 1); }

		void SetNormalizedPosition(Vector2 value, int fromAxis, int toAxis)
		{
			bool changed = m_Normalized != value;
			m_Normalized = value;
			for (int axis = fromAxis; axis <= toAxis; axis++) PlaceContent(axis);
			if (changed) m_OnValueChanged.Invoke(value);
		}

		// As the engine does: the content's start edge goes to the view's start minus the position times the hidden length.
		void PlaceContent(int axis)
		{
			if (m_Content == null) return;
			var view = m_Viewport != null ? m_Viewport : (RectTransform)transform;
			var corners = new Vector3[4];
			m_Content.GetWorldCorners(corners);
			float min = view.worldToLocalMatrix.MultiplyPoint3x4(corners[0])[axis], max = view.worldToLocalMatrix.MultiplyPoint3x4(corners[2])[axis];
			float hidden = max - min - view.rect.size[axis];
			var p = m_Content.localPosition;
			p[axis] += view.rect.min[axis] - m_Normalized[axis] * hidden - min;
			m_Content.localPosition = p;
		}

		public virtual void StopMovement() => velocity = Vector2.zero;
		public virtual void OnInitializePotentialDrag(PointerEventData eventData) => velocity = Vector2.zero;
		public virtual void OnBeginDrag(PointerEventData eventData) { }
		public virtual void OnDrag(PointerEventData eventData)
		{
			if (m_Content == null) return;
			var d = eventData.delta;
			var p = m_Content.anchoredPosition;
			if (horizontal) p.x += d.x;
			if (vertical) p.y += d.y;
			m_Content.anchoredPosition = p;
			m_OnValueChanged.Invoke(m_Normalized);
		}
		public virtual void OnEndDrag(PointerEventData eventData) { }
		/// <summary>
		/// Empty here, where Unity moves the content by the scroll delta times scrollSensitivity.
		/// </summary>
		public virtual void OnScroll(PointerEventData data) { }
		public virtual void Rebuild(CanvasUpdate executing) { }
		public virtual void CalculateLayoutInputHorizontal() { }
		public virtual void CalculateLayoutInputVertical() { }
		public virtual void SetLayoutHorizontal() { }
		public virtual void SetLayoutVertical() { }
	}

	public class Mask : UIBehaviour, IMaterialModifier
	{
		public bool showMaskGraphic { get; set; } = true;
		public RectTransform rectTransform => transform as RectTransform;
		public Graphic graphic => GetComponent<Graphic>();
		public virtual bool MaskEnabled() => IsActive();
		/// <summary>
		/// Returns the material unchanged; Unity's Mask gives back a stencil material.
		/// </summary>
		public virtual Material GetModifiedMaterial(Material baseMaterial) => baseMaterial;
	}

	public class GraphicRaycaster : BaseRaycaster
	{
		public enum BlockingObjects { None, TwoD, ThreeD, All }
		public bool ignoreReversedGraphics { get; set; } = true;
		public BlockingObjects blockingObjects { get; set; }
		public override Camera eventCamera { get { var c = GetComponent<Canvas>(); return c != null && c.renderMode != RenderMode.ScreenSpaceOverlay ? c.worldCamera : null; } }
		/// <summary>
		/// Adds nothing here, so no graphic is ever hit; Unity's raycaster appends each graphic
		/// under the pointer.
		/// </summary>
		public override void Raycast(PointerEventData eventData, List<RaycastResult> resultAppendList) { }
	}

	/// <summary>
	/// Only stores its settings; Unity's CanvasScaler applies them to the canvas scale factor on
	/// each update.
	/// </summary>
	public class CanvasScaler : UIBehaviour
	{
		public enum ScaleMode { ConstantPixelSize, ScaleWithScreenSize, ConstantPhysicalSize }
		public enum ScreenMatchMode { MatchWidthOrHeight, Expand, Shrink }
		public ScaleMode uiScaleMode { get; set; }
		public Vector2 referenceResolution { get; set; } = new Vector2(800, 600);
		public ScreenMatchMode screenMatchMode { get; set; }
		public float matchWidthOrHeight { get; set; }
		public float scaleFactor { get; set; } = 1f;
		public float referencePixelsPerUnit { get; set; } = 100f;
		public float dynamicPixelsPerUnit { get; set; } = 1f;
	}
}
