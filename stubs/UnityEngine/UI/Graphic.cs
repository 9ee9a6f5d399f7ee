// Stand-in for UnityEngine.UI's Graphic family (Graphic, MaskableGraphic, Image, RawImage, Text) and mesh helpers (plain: values kept, nothing drawn).
using System;
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	public interface IMaterialModifier { Material GetModifiedMaterial(Material baseMaterial); }
	public interface IClippable { void RecalculateClipping(); }
	public interface IMaskable { void RecalculateMasking(); }
	public interface ICanvasElement { void Rebuild(CanvasUpdate executing); Transform transform { get; } }
	public enum CanvasUpdate { Prelayout, Layout, PostLayout, PreRender, LatePreRender, MaxUpdateValue }

	public struct UIVertex
	{
		public Vector3 position;
		public Vector3 normal;
		public Color32 color;
		public Vector2 uv0;
		public Vector2 uv1;
		public Vector4 tangent;
		public static UIVertex simpleVert => new UIVertex { color = new Color32(255, 255, 255, 255), normal = Vector3.back, tangent = new Vector4(1, 0, 0, -1) };
	}

	public class VertexHelper : IDisposable
	{
		readonly List<UIVertex> verts = new List<UIVertex>();
		readonly List<int> indices = new List<int>();
		public VertexHelper() { }
		/// <summary>
		/// The mesh is ignored, unlike Unity, which starts the helper with that mesh's vertices and
		/// triangles.
		/// </summary>
		public VertexHelper(Mesh m) { }
		public int currentVertCount => verts.Count;
		public int currentIndexCount => indices.Count;
		public void Clear() { verts.Clear(); indices.Clear(); }
		public void PopulateUIVertex(ref UIVertex vertex, int i) => vertex = verts[i];
		public void SetUIVertex(UIVertex vertex, int i) => verts[i] = vertex;
		public void AddVert(UIVertex v) => verts.Add(v);
		public void AddVert(Vector3 position, Color32 color, Vector2 uv0) => verts.Add(new UIVertex { position = position, color = color, uv0 = uv0 });
		public void AddTriangle(int idx0, int idx1, int idx2) { indices.Add(idx0); indices.Add(idx1); indices.Add(idx2); }
		public void AddUIVertexQuad(UIVertex[] verts4) { int s = verts.Count; foreach (var v in verts4) verts.Add(v); AddTriangle(s, s + 1, s + 2); AddTriangle(s + 2, s + 3, s); }
		/// <summary>
		/// Adds vertices only and no triangle indices, unlike Unity, which also indexes each group
		/// of three.
		/// </summary>
		public void AddUIVertexTriangleStream(List<UIVertex> stream) => verts.AddRange(stream);
		/// <summary>
		/// Copies the vertex list as stored, unlike Unity, which returns one vertex per triangle
		/// index.
		/// </summary>
		public void GetUIVertexStream(List<UIVertex> stream) { stream.Clear(); stream.AddRange(verts); }
		/// <summary>
		/// Writes nothing to the mesh, unlike Unity, which fills it with the gathered vertices and
		/// triangles.
		/// </summary>
		public void FillMesh(Mesh mesh) { }
		public void Dispose() { }
	}

	public abstract class Graphic : UIBehaviour, ICanvasElement
	{
		static Material s_DefaultUI;
		[SerializeField] protected Material m_Material;
		[SerializeField] Color m_Color = Color.white;
		[SerializeField] bool m_RaycastTarget = true;

		public static Material defaultGraphicMaterial => s_DefaultUI ?? (s_DefaultUI = new Material(Shader.Find("UI/Default")));
		public virtual Material defaultMaterial => defaultGraphicMaterial;
		public virtual Material material { get => m_Material != null ? m_Material : defaultMaterial; set => m_Material = value; }
		public virtual Material materialForRendering
		{
			get
			{
				var m = material;
				foreach (var mod in GetComponents<IMaterialModifier>()) m = mod.GetModifiedMaterial(m);
				return m;
			}
		}
		public virtual Texture mainTexture => null;
		public virtual Color color { get => m_Color; set => m_Color = value; }
		public virtual bool raycastTarget { get => m_RaycastTarget; set => m_RaycastTarget = value; }
		public int depth => 0;
		public RectTransform rectTransform => transform as RectTransform;
		public Canvas canvas => GetComponentInParent<Canvas>();
		public CanvasRenderer canvasRenderer => GetComponent<CanvasRenderer>() ?? gameObject.AddComponent<CanvasRenderer>();

		public virtual void SetAllDirty() { SetLayoutDirty(); SetVerticesDirty(); SetMaterialDirty(); }
		public virtual void SetLayoutDirty() { }
		public virtual void SetVerticesDirty() { }
		public virtual void SetMaterialDirty() { }
		public virtual void Rebuild(CanvasUpdate update) { }
		public virtual void SetNativeSize() { }
		/// <summary>
		/// Checks only the active state and raycastTarget, unlike Unity, which also asks raycast
		/// filters and canvas groups on the object and its parents.
		/// </summary>
		public virtual bool Raycast(Vector2 sp, Camera eventCamera) => isActiveAndEnabled && raycastTarget;
		public Rect GetPixelAdjustedRect() => rectTransform.rect;
		public Vector2 PixelAdjustPoint(Vector2 point) => point;
		protected virtual void OnPopulateMesh(VertexHelper vh) { vh.Clear(); }
		protected virtual void UpdateGeometry() { }
		protected virtual void UpdateMaterial() { }

		/// <summary>
		/// Sets the colour at once, ignoring duration and flags, unlike Unity, which tweens over
		/// the duration.
		/// </summary>
		public virtual void CrossFadeColor(Color targetColor, float duration, bool ignoreTimeScale, bool useAlpha) => canvasRenderer.SetColor(targetColor);
		public virtual void CrossFadeColor(Color targetColor, float duration, bool ignoreTimeScale, bool useAlpha, bool useRGB) => canvasRenderer.SetColor(targetColor);
		public virtual void CrossFadeAlpha(float alpha, float duration, bool ignoreTimeScale) => canvasRenderer.SetAlpha(alpha);

		public void RegisterDirtyLayoutCallback(Events.UnityAction action) { }
		public void UnregisterDirtyLayoutCallback(Events.UnityAction action) { }
		public void RegisterDirtyVerticesCallback(Events.UnityAction action) { }
		public void UnregisterDirtyVerticesCallback(Events.UnityAction action) { }
		public void RegisterDirtyMaterialCallback(Events.UnityAction action) { }
		public void UnregisterDirtyMaterialCallback(Events.UnityAction action) { }
	}

	public abstract class MaskableGraphic : Graphic, IMaskable, IClippable, IMaterialModifier
	{
		[Serializable] public class CullStateChangedEvent : Events.UnityEvent<bool> { }
		public CullStateChangedEvent onCullStateChanged = new CullStateChangedEvent();
		public bool maskable { get; set; } = true;
		public virtual Material GetModifiedMaterial(Material baseMaterial) => baseMaterial;
		public virtual void RecalculateClipping() { }
		public virtual void RecalculateMasking() { }
		public virtual void Cull(Rect clipRect, bool validRect) { }
		public virtual void SetClipRect(Rect clipRect, bool validRect) { }
	}

	public class Image : MaskableGraphic, ILayoutElement
	{
		public enum Type { Simple, Sliced, Tiled, Filled }
		public enum FillMethod { Horizontal, Vertical, Radial90, Radial180, Radial360 }

		[SerializeField] Sprite m_Sprite;
		[SerializeField] float m_FillAmount = 1f;

		public Sprite sprite { get => m_Sprite; set => m_Sprite = value; }
		/// <summary>
		/// Writes the main sprite, unlike Unity, which keeps a separate override that leaves sprite
		/// unchanged.
		/// </summary>
		public Sprite overrideSprite { get => m_Sprite; set => m_Sprite = value; }
		public Type type { get; set; }
		public bool preserveAspect { get; set; }
		public bool fillCenter { get; set; } = true;
		public FillMethod fillMethod { get; set; } = FillMethod.Radial360;
		public float fillAmount { get => m_FillAmount; set => m_FillAmount = Mathf.Clamp01(value); }
		public bool fillClockwise { get; set; } = true;
		public int fillOrigin { get; set; }
		public float alphaHitTestMinimumThreshold { get; set; }
		public float eventAlphaThreshold { get; set; }
		public bool hasBorder => sprite != null && sprite.border.sqrMagnitude > 0f;
		/// <summary>
		/// Divides by a fixed 100 rather than by the canvas's referencePixelsPerUnit, as Unity
		/// does.
		/// </summary>
		public float pixelsPerUnit => sprite != null ? sprite.pixelsPerUnit / 100f : 1f;
		public override Texture mainTexture => sprite != null ? sprite.texture : null;
		public override void SetNativeSize()
		{
			if (sprite != null) rectTransform.sizeDelta = new Vector2(sprite.rect.width, sprite.rect.height) / pixelsPerUnit;
		}

		public virtual void CalculateLayoutInputHorizontal() { }
		public virtual void CalculateLayoutInputVertical() { }
		public virtual float minWidth => 0f;
		public virtual float preferredWidth => sprite != null ? sprite.rect.width / pixelsPerUnit : 0f;
		public virtual float flexibleWidth => -1f;
		public virtual float minHeight => 0f;
		public virtual float preferredHeight => sprite != null ? sprite.rect.height / pixelsPerUnit : 0f;
		public virtual float flexibleHeight => -1f;
		public virtual int layoutPriority => 0;
	}

	public class RawImage : MaskableGraphic
	{
		[SerializeField] Texture m_Texture;
		public Texture texture { get => m_Texture; set => m_Texture = value; }
		public Rect uvRect { get; set; } = new Rect(0, 0, 1, 1);
		public override Texture mainTexture => m_Texture;
		public override void SetNativeSize() { if (m_Texture != null) rectTransform.sizeDelta = new Vector2(m_Texture.width, m_Texture.height); }
	}

	public enum HorizontalWrapMode { Wrap, Overflow }
	public enum VerticalWrapMode { Truncate, Overflow }

	public class Text : MaskableGraphic, ILayoutElement
	{
		[SerializeField] [TextArea(3, 10)] protected string m_Text = "";

		public virtual string text
		{
			get => m_Text;
			set => m_Text = value ?? "";
		}
		public Font font { get; set; }
		public int fontSize { get; set; } = 14;
		public FontStyle fontStyle { get; set; }
		public TextAnchor alignment { get; set; }
		public bool alignByGeometry { get; set; }
		public bool supportRichText { get; set; } = true;
		public bool resizeTextForBestFit { get; set; }
		public int resizeTextMinSize { get; set; } = 10;
		public int resizeTextMaxSize { get; set; } = 40;
		public float lineSpacing { get; set; } = 1f;
		public HorizontalWrapMode horizontalOverflow { get; set; }
		public VerticalWrapMode verticalOverflow { get; set; }
		public float pixelsPerUnit => 1f;
		public TextGenerator cachedTextGenerator { get; } = new TextGenerator();
		public TextGenerator cachedTextGeneratorForLayout { get; } = new TextGenerator();
		public override Texture mainTexture => null;
		public void FontTextureChanged() { }

		public virtual void CalculateLayoutInputHorizontal() { }
		public virtual void CalculateLayoutInputVertical() { }
		public virtual float minWidth => 0f;
		/// <summary>
		/// A rough guess of half the font size per character, unlike Unity, which measures the
		/// laid-out text.
		/// </summary>
		public virtual float preferredWidth => (m_Text ?? "").Length * fontSize * 0.5f;
		public virtual float flexibleWidth => -1f;
		public virtual float minHeight => 0f;
		public virtual float preferredHeight => fontSize * lineSpacing;
		public virtual float flexibleHeight => -1f;
		public virtual int layoutPriority => 0;
	}
}

namespace UnityEngine
{
	public enum FontStyle { Normal, Bold, Italic, BoldAndItalic }
	public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }

	public sealed partial class Font : Object
	{
		public Font() { }
		public Font(string name) { this.name = name; }
		public int fontSize => 16;
		public Material material { get; set; }
		public bool dynamic => true;
		/// <summary>
		/// Claims every character, unlike Unity, which checks the font's glyphs.
		/// </summary>
		public bool HasCharacter(char c) => true;
		public void RequestCharactersInTexture(string characters) { }
		public void RequestCharactersInTexture(string characters, int size) { }
		public void RequestCharactersInTexture(string characters, int size, FontStyle style) { }
		public static Font CreateDynamicFontFromOSFont(string fontname, int size) => new Font(fontname);
	}

	public sealed partial class TextGenerator
	{
		public int characterCount => 0;
		public int characterCountVisible => 0;
		public int lineCount => 1;
		public Rect rectExtents => new Rect();
		public float GetPreferredWidth(string str, TextGenerationSettings settings) => (str ?? "").Length * settings.fontSize * 0.5f;
		public float GetPreferredHeight(string str, TextGenerationSettings settings) => settings.fontSize;
	}

	public partial struct TextGenerationSettings
	{
		public Font font;
		public int fontSize;
		public Color color;
		public float lineSpacing;
		public bool richText;
		public float scaleFactor;
		public FontStyle fontStyle;
		public TextAnchor textAnchor;
		public Vector2 generationExtents;
		public Vector2 pivot;
	}
}
