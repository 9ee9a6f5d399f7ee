// Stand-in for UnityEngine's Camera and Light (plain: a pinhole projection onto the Screen size, nothing rendered).
using System;

namespace UnityEngine
{
	public enum CameraClearFlags { Skybox = 1, Color = 2, SolidColor = 2, Depth = 3, Nothing = 4 }
	public enum DepthTextureMode { None = 0, Depth = 1, DepthNormals = 2 }
	public enum LightType { Spot, Directional, Point, Area }
	public enum LightShadows { None, Hard, Soft }
	public enum RenderingPath { UsePlayerSettings = -1, VertexLit = 0, Forward = 1, DeferredLighting = 2, DeferredShading = 3 }

	public partial class Camera : Behaviour
	{
		public static Camera main
		{
			get
			{
				foreach (var c in Object.FindObjectsOfType<Camera>())
					if (c.enabled && c.CompareTag("MainCamera")) return c;
				return null;
			}
		}
		/// <summary>
		/// Unlike Unity, where current is the camera being rendered and null outside rendering,
		/// this stub always returns main.
		/// </summary>
		public static Camera current => main;
		public static Camera[] allCameras => Array.FindAll(Object.FindObjectsOfType<Camera>(), c => c.enabled);
		public static int allCamerasCount => allCameras.Length;

		public float fieldOfView { get; set; } = 60f;
		public float nearClipPlane { get; set; } = 0.3f;
		public float farClipPlane { get; set; } = 1000f;
		public bool orthographic { get; set; }
		public float orthographicSize { get; set; } = 5f;
		public float depth { get; set; }
		public int cullingMask { get; set; } = -1;
		public int eventMask { get; set; } = -1;
		public CameraClearFlags clearFlags { get; set; } = CameraClearFlags.Skybox;
		public Color backgroundColor { get; set; } = new Color(0.19f, 0.3f, 0.47f, 0f);
		public RenderTexture targetTexture { get; set; }
		public Rect rect { get; set; } = new Rect(0, 0, 1, 1);
		public Rect pixelRect { get => new Rect(rect.x * Screen.width, rect.y * Screen.height, rect.width * Screen.width, rect.height * Screen.height); set { } }
		public int pixelWidth => (int)pixelRect.width;
		public int pixelHeight => (int)pixelRect.height;
		/// <summary>
		/// The setter ignores its value, so aspect always comes from the pixel size. Unity keeps a
		/// set aspect until ResetAspect is called, and ResetAspect does nothing here.
		/// </summary>
		public float aspect { get => pixelHeight > 0 ? (float)pixelWidth / pixelHeight : 1f; set { } }
		public DepthTextureMode depthTextureMode { get; set; }
		public RenderingPath renderingPath { get; set; } = RenderingPath.UsePlayerSettings;
		public bool allowHDR { get; set; }
		public bool hdr { get; set; }
		public bool useOcclusionCulling { get; set; } = true;
		public Matrix4x4 projectionMatrix
		{
			get => orthographic
				? Matrix4x4.Ortho(-orthographicSize * aspect, orthographicSize * aspect, -orthographicSize, orthographicSize, nearClipPlane, farClipPlane)
				: Matrix4x4.Perspective(fieldOfView, aspect, nearClipPlane, farClipPlane);
			// A projection matrix assigned here is dropped, so the getter always rebuilds the
			// matrix from the field of view or the orthographic size. Unity uses the assigned
			// matrix until ResetProjectionMatrix.
			set { }
		}
		public Matrix4x4 worldToCameraMatrix => Matrix4x4.Scale(new Vector3(1, 1, -1)) * transform.worldToLocalMatrix;
		public Matrix4x4 cameraToWorldMatrix => worldToCameraMatrix.inverse;

		/// <summary>
		/// Render does nothing here; in Unity it renders the camera into its target.
		/// </summary>
		public void Render() { }
		public void ResetAspect() { }
		public void ResetProjectionMatrix() { }
		/// <summary>
		/// Only the listed settings and the position and rotation are copied, so eventMask,
		/// depthTextureMode and the other fields keep their own values. Unity copies all camera
		/// settings and also the layer.
		/// </summary>
		public void CopyFrom(Camera other)
		{
			fieldOfView = other.fieldOfView; nearClipPlane = other.nearClipPlane; farClipPlane = other.farClipPlane;
			orthographic = other.orthographic; orthographicSize = other.orthographicSize; depth = other.depth;
			cullingMask = other.cullingMask; clearFlags = other.clearFlags; backgroundColor = other.backgroundColor;
			targetTexture = other.targetTexture; rect = other.rect;
			transform.position = other.transform.position; transform.rotation = other.transform.rotation;
		}

		public Vector3 WorldToViewportPoint(Vector3 position)
		{
			var view = worldToCameraMatrix.MultiplyPoint(position);
			var clip = projectionMatrix * new Vector4(view.x, view.y, view.z, 1f);
			float w = clip.w == 0f ? 1f : clip.w;
			return new Vector3((clip.x / w + 1f) * 0.5f, (clip.y / w + 1f) * 0.5f, -view.z);
		}
		public Vector3 WorldToScreenPoint(Vector3 position)
		{
			var v = WorldToViewportPoint(position);
			var r = pixelRect;
			return new Vector3(r.x + v.x * r.width, r.y + v.y * r.height, v.z);
		}
		public Vector3 ViewportToWorldPoint(Vector3 v)
		{
			var clip = new Vector4(v.x * 2f - 1f, v.y * 2f - 1f, 0f, 1f);
			var inv = projectionMatrix.inverse * clip;
			var dir = new Vector3(inv.x / inv.w, inv.y / inv.w, -1f);
			if (orthographic) return cameraToWorldMatrix.MultiplyPoint(new Vector3(dir.x, dir.y, -v.z));
			return cameraToWorldMatrix.MultiplyPoint(dir * v.z);
		}
		public Vector3 ScreenToWorldPoint(Vector3 p)
		{
			var r = pixelRect;
			return ViewportToWorldPoint(new Vector3((p.x - r.x) / r.width, (p.y - r.y) / r.height, p.z));
		}
		public Vector3 ScreenToViewportPoint(Vector3 p) => new Vector3((p.x - pixelRect.x) / pixelRect.width, (p.y - pixelRect.y) / pixelRect.height, p.z);
		public Vector3 ViewportToScreenPoint(Vector3 v) => new Vector3(pixelRect.x + v.x * pixelRect.width, pixelRect.y + v.y * pixelRect.height, v.z);
		public Ray ScreenPointToRay(Vector3 p)
		{
			var near = ScreenToWorldPoint(new Vector3(p.x, p.y, nearClipPlane));
			var far = ScreenToWorldPoint(new Vector3(p.x, p.y, farClipPlane));
			return new Ray(near, far - near);
		}
		public Ray ViewportPointToRay(Vector3 v) => ScreenPointToRay(ViewportToScreenPoint(v));
	}

	public partial class Light : Behaviour
	{
		public LightType type { get; set; } = LightType.Point;
		public Color color { get; set; } = Color.white;
		public float intensity { get; set; } = 1f;
		public float range { get; set; } = 10f;
		public float spotAngle { get; set; } = 30f;
		public LightShadows shadows { get; set; }
		public float shadowStrength { get; set; } = 1f;
		public int cullingMask { get; set; } = -1;
	}
}
