// Stand-in for UnityEngine's Canvas, CanvasGroup, CanvasRenderer and RectTransformUtility (plain values; RectTransformUtility maps points through the transforms).
using System;

namespace UnityEngine
{
	public enum RenderMode { ScreenSpaceOverlay, ScreenSpaceCamera, WorldSpace }
	[Flags] public enum AdditionalCanvasShaderChannels { None = 0, TexCoord1 = 1, TexCoord2 = 2, TexCoord3 = 4, Normal = 8, Tangent = 16 }

	public interface ICanvasRaycastFilter
	{
		bool IsRaycastLocationValid(Vector2 sp, Camera eventCamera);
	}

	public sealed partial class Canvas : Behaviour
	{
		public static event Action willRenderCanvases;
		public RenderMode renderMode { get; set; }
		public Camera worldCamera { get; set; }
		public float planeDistance { get; set; } = 100f;
		public float scaleFactor { get; set; } = 1f;
		public float referencePixelsPerUnit { get; set; } = 100f;
		public bool overrideSorting { get; set; }
		public int sortingOrder { get; set; }
		public int sortingLayerID { get; set; }
		public string sortingLayerName { get; set; } = "Default";
		public bool pixelPerfect { get; set; }
		public bool isRootCanvas => transform.parent == null || transform.parent.GetComponentInParent<Canvas>() == null;
		public Canvas rootCanvas { get { var c = this; for (var t = transform.parent; t != null; t = t.parent) { var p = t.GetComponent<Canvas>(); if (p != null) c = p; } return c; } }
		/// <summary>
		/// Always the full screen, unlike Unity, which gives the canvas's own pixel area, such as
		/// its camera's viewport.
		/// </summary>
		public Rect pixelRect => new Rect(0, 0, Screen.width, Screen.height);
		public AdditionalCanvasShaderChannels additionalShaderChannels { get; set; }
		public static void ForceUpdateCanvases() => willRenderCanvases?.Invoke();
	}

	public sealed partial class CanvasGroup : Behaviour, ICanvasRaycastFilter
	{
		public float alpha { get; set; } = 1f;
		public bool interactable { get; set; } = true;
		public bool blocksRaycasts { get; set; } = true;
		public bool ignoreParentGroups { get; set; }
		public bool IsRaycastLocationValid(Vector2 sp, Camera eventCamera) => blocksRaycasts;
	}

	public sealed partial class CanvasRenderer : Component
	{
		float alpha = 1f;
		Color color = Color.white;
		public bool cull { get; set; }
		public int materialCount { get; set; }
		public int absoluteDepth => 0;
		public bool hasMoved => false;
		public float GetAlpha() => alpha;
		public void SetAlpha(float a) => alpha = a;
		public Color GetColor() => color;
		public void SetColor(Color c) => color = c;
		public void SetMaterial(Material material, int index) { }
		public void SetMaterial(Material material, Texture texture) { }
		public void SetTexture(Texture texture) { }
		public void SetMesh(Mesh mesh) { }
		public void Clear() { }
	}

	public static partial class RectTransformUtility
	{
		public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
		{
			// Uses the camera's near-plane point and always returns true, unlike Unity, which
			// casts a ray onto the rectangle's plane and returns false when it misses.
			Vector3 world = cam == null ? (Vector3)screenPoint : cam.ScreenToWorldPoint(new Vector3(screenPoint.x, screenPoint.y, cam.nearClipPlane));
			localPoint = rect.InverseTransformPoint(world);
			return true;
		}
		public static bool ScreenPointToWorldPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector3 worldPoint)
		{
			worldPoint = cam == null ? (Vector3)screenPoint : cam.ScreenToWorldPoint(new Vector3(screenPoint.x, screenPoint.y, cam.nearClipPlane));
			return true;
		}
		public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint) => RectangleContainsScreenPoint(rect, screenPoint, null);
		public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint, Camera cam)
		{
			ScreenPointToLocalPointInRectangle(rect, screenPoint, cam, out var local);
			return rect.rect.Contains(local);
		}
		public static Vector2 WorldToScreenPoint(Camera cam, Vector3 worldPoint) => cam == null ? (Vector2)worldPoint : (Vector2)cam.WorldToScreenPoint(worldPoint);
		/// <summary>
		/// Both pixel-adjust helpers return their input unchanged, unlike Unity, which snaps to
		/// whole pixels on a pixel-perfect canvas.
		/// </summary>
		public static Vector2 PixelAdjustPoint(Vector2 point, Transform elementTransform, Canvas canvas) => point;
		public static Rect PixelAdjustRect(RectTransform rectTransform, Canvas canvas) => rectTransform.rect;
		public static Bounds CalculateRelativeRectTransformBounds(Transform trans) => CalculateRelativeRectTransformBounds(trans, trans);
		public static Bounds CalculateRelativeRectTransformBounds(Transform root, Transform child)
		{
			var corners = new Vector3[4];
			var toLocal = root.worldToLocalMatrix;
			bool any = false;
			var b = new Bounds();
			foreach (var rt in child.GetComponentsInChildren<RectTransform>())
			{
				rt.GetWorldCorners(corners);
				foreach (var c in corners)
				{
					var p = toLocal.MultiplyPoint3x4(c);
					if (!any) { b = new Bounds(p, Vector3.zero); any = true; }
					else b.Encapsulate(p);
				}
			}
			return b;
		}
		/// <summary>
		/// Empty, unlike Unity, which mirrors the rectangle's pivot and anchors and, if asked,
		/// those of its children.
		/// </summary>
		public static void FlipLayoutOnAxis(RectTransform rect, int axis, bool keepPositioning, bool recursive) { }
		public static void FlipLayoutAxes(RectTransform rect, bool keepPositioning, bool recursive) { }
	}
}
