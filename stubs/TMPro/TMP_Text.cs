// Stand-in for TextMeshPro's TMP_Text, TextMeshProUGUI and TextMeshPro: text kept, a simple one-line layout fills textInfo (characters, words, 4 vertices a character) for the game's effects.
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
	public enum TextAlignmentOptions { TopLeft = 257, Top = 258, TopRight = 260, Left = 513, Center = 514, Right = 516, BottomLeft = 1025, Bottom = 1026, BottomRight = 1028, Justified = 520, Midline = 4610, Capline = 8706, Baseline = 2562 }
	public enum TextOverflowModes { Overflow, Ellipsis, Masking, Truncate, ScrollRect, Page, Linked }
	[Flags] public enum FontStyles { Normal = 0, Bold = 1, Italic = 2, Underline = 4, LowerCase = 8, UpperCase = 16, SmallCaps = 32, Strikethrough = 64, Superscript = 128, Subscript = 256, Highlight = 512 }
	[Flags] public enum TMP_VertexDataUpdateFlags { None = 0, Vertices = 1, Uv0 = 2, Uv2 = 4, Uv4 = 8, Colors32 = 16, All = 255 }
	public enum TextRenderFlags { DontRender = 0, Render = 255 }

	public abstract partial class TMP_Text : MaskableGraphic
	{
		[SerializeField] [TextArea(3, 10)] protected string m_text = "";
		[NonSerialized] TMP_TextInfo m_TextInfo;
		[NonSerialized] bool m_Dirty = true;

		public virtual string text
		{
			get => m_text;
			set
			{
				value = value ?? "";
				if (m_text == value) return;
				m_text = value;
				m_Dirty = true;
				TMPro_EventManager.ON_TEXT_CHANGED(this);
			}
		}

		public TMP_FontAsset font { get; set; }
		public virtual Material fontSharedMaterial { get; set; }
		public virtual Material fontMaterial { get => fontSharedMaterial ?? (fontSharedMaterial = new Material(Shader.Find("TextMeshPro/Distance Field"))); set => fontSharedMaterial = value; }
		public float fontSize { get; set; } = 36f;
		public float fontSizeMin { get; set; } = 18f;
		public float fontSizeMax { get; set; } = 72f;
		public bool enableAutoSizing { get; set; }
		public FontStyles fontStyle { get; set; }
		public TextAlignmentOptions alignment { get; set; } = TextAlignmentOptions.TopLeft;
		public bool enableWordWrapping { get; set; } = true;
		public TextOverflowModes overflowMode { get; set; }
		public bool richText { get; set; } = true;
		public bool isRightToLeftText { get; set; }
		public float characterSpacing { get; set; }
		public float wordSpacing { get; set; }
		public float lineSpacing { get; set; }
		public float paragraphSpacing { get; set; }
		public Vector4 margin { get; set; }
		public int maxVisibleCharacters { get; set; } = 99999;
		public int maxVisibleWords { get; set; } = 99999;
		public int maxVisibleLines { get; set; } = 99999;
		public int firstVisibleCharacter { get; set; }
		public int pageToDisplay { get; set; } = 1;
		public bool isOverlay { get; set; }
		public bool extraPadding { get; set; }
		public bool parseCtrlCharacters { get; set; } = true;
		public bool havePropertiesChanged { get; set; }
		public bool autoSizeTextContainer { get; set; }
		public Color32 faceColor { get; set; } = new Color32(255, 255, 255, 255);
		public Color32 outlineColor { get; set; } = new Color32(0, 0, 0, 255);
		public float outlineWidth { get; set; }
		public bool enableVertexGradient { get; set; }
		public bool overrideColorTags { get; set; }
		public TMP_SpriteAsset spriteAsset { get; set; }
		/// <summary>
		/// Fixed false here. TextMeshPro reports whether the text runs past its rect.
		/// </summary>
		public bool isTextOverflowing => false;
		public int firstOverflowCharacterIndex => -1;
		public Bounds bounds => new Bounds(Vector3.zero, new Vector3(preferredWidth, preferredHeight, 0f));
		public Bounds textBounds => bounds;
		public float preferredWidth => textInfo.characterCount * fontSize * 0.5f;
		public float preferredHeight => fontSize;
		public float renderedWidth => preferredWidth;
		public float renderedHeight => preferredHeight;
		public TextRenderFlags renderMode { get; set; } = TextRenderFlags.Render;
		public virtual Mesh mesh { get; } = new Mesh();

		public TMP_TextInfo textInfo
		{
			get
			{
				if (m_TextInfo == null || m_Dirty) Generate();
				return m_TextInfo;
			}
		}

		public void SetText(string value) => text = value;
		public void SetText(string format, float arg0) => text = Format(format, arg0);
		public void SetText(string format, float arg0, float arg1) => text = Format(format, arg0, arg1);
		public void SetText(string format, float arg0, float arg1, float arg2) => text = Format(format, arg0, arg1, arg2);
		public void SetText(StringBuilder sb) => text = sb.ToString();
		public void SetCharArray(char[] sourceText) => text = new string(sourceText);

		// TMP's "{0:2}" means arg 0 with 2 decimals.
		static string Format(string format, params float[] args)
		{
			var sb = new StringBuilder();
			for (int i = 0; i < format.Length; i++)
			{
				if (format[i] == '{' && i + 2 < format.Length && char.IsDigit(format[i + 1]))
				{
					int end = format.IndexOf('}', i);
					if (end > i)
					{
						var parts = format.Substring(i + 1, end - i - 1).Split(':');
						int idx = int.Parse(parts[0]);
						int dec = parts.Length > 1 && int.TryParse(parts[1], out var d) ? d : 0;
						if (idx < args.Length) sb.Append(args[idx].ToString("F" + dec, System.Globalization.CultureInfo.InvariantCulture));
						i = end;
						continue;
					}
				}
				sb.Append(format[i]);
			}
			return sb.ToString();
		}

		public string GetParsedText() => StripTags(m_text);

		/// <summary>
		/// Removes anything between &lt; and &gt;. TextMeshPro strips only the tags it recognizes
		/// and keeps other angle-bracket text.
		/// </summary>
		static string StripTags(string s)
		{
			var sb = new StringBuilder();
			for (int i = 0; i < s.Length; i++)
			{
				if (s[i] == '<')
				{
					int end = s.IndexOf('>', i);
					if (end > i) { i = end; continue; }
				}
				sb.Append(s[i]);
			}
			return sb.ToString();
		}

		/// <summary>
		/// Puts every character on one line, each half the font size wide, ignoring wrapping,
		/// alignment, margins, spacing, the maxVisible limits and the font's real glyph sizes, all
		/// of which TextMeshPro applies. Positions in textInfo follow this grid: at 36 points the
		/// third character starts at x = 2 × 18 = 36.
		/// </summary>
		void Generate()
		{
			m_Dirty = false;
			var info = m_TextInfo ?? new TMP_TextInfo(this);
			m_TextInfo = info;
			string parsed = richText ? StripTags(m_text ?? "") : (m_text ?? "");
			int n = parsed.Length;
			info.Clear();
			info.characterCount = n;
			if (info.characterInfo.Length < n) info.characterInfo = new TMP_CharacterInfo[Math.Max(8, n)];
			var mi = info.meshInfo[0];
			int vcount = Math.Max(4, n * 4);
			if (mi.vertices == null || mi.vertices.Length < vcount)
			{
				mi.vertices = new Vector3[vcount];
				mi.uvs0 = new Vector2[vcount];
				mi.uvs2 = new Vector2[vcount];
				mi.colors32 = new Color32[vcount];
			}
			mi.vertexCount = n * 4;
			Color32 c = color;
			float adv = fontSize * 0.5f, asc = fontSize * 0.8f, desc = -fontSize * 0.2f;
			var words = new List<TMP_WordInfo>();
			int wordStart = -1;
			for (int i = 0; i < n; i++)
			{
				char ch = parsed[i];
				float x = i * adv;
				int v = i * 4;
				mi.vertices[v] = new Vector3(x, desc, 0);
				mi.vertices[v + 1] = new Vector3(x, asc, 0);
				mi.vertices[v + 2] = new Vector3(x + adv, asc, 0);
				mi.vertices[v + 3] = new Vector3(x + adv, desc, 0);
				mi.uvs0[v] = new Vector2(0, 0); mi.uvs0[v + 1] = new Vector2(0, 1); mi.uvs0[v + 2] = new Vector2(1, 1); mi.uvs0[v + 3] = new Vector2(1, 0);
				for (int k = 0; k < 4; k++) mi.colors32[v + k] = c;
				bool visible = !char.IsWhiteSpace(ch);
				info.characterInfo[i] = new TMP_CharacterInfo
				{
					character = ch, index = i, vertexIndex = v, materialReferenceIndex = 0, isVisible = visible, lineNumber = 0,
					baseLine = 0f, ascender = asc, descender = desc, topLeft = mi.vertices[v + 1], bottomLeft = mi.vertices[v],
					topRight = mi.vertices[v + 2], bottomRight = mi.vertices[v + 3], origin = x, xAdvance = x + adv,
					pointSize = fontSize, scale = 1f, color = c, textElement = null
				};
				if (visible && wordStart < 0) wordStart = i;
				if ((!visible || i == n - 1) && wordStart >= 0)
				{
					int last = visible ? i : i - 1;
					words.Add(new TMP_WordInfo { textComponent = this, firstCharacterIndex = wordStart, lastCharacterIndex = last, characterCount = last - wordStart + 1 });
					wordStart = -1;
				}
			}
			// Like characterInfo, the array has room past the last word (entries beyond wordCount are blank).
			info.wordInfo = new TMP_WordInfo[Math.Max(8, words.Count)];
			words.CopyTo(info.wordInfo);
			info.wordCount = words.Count;
			info.spaceCount = n - CountVisible(info);
			info.lineCount = n > 0 ? 1 : 0;
			info.lineInfo[0] = new TMP_LineInfo { characterCount = n, firstCharacterIndex = 0, lastCharacterIndex = n - 1, visibleCharacterCount = CountVisible(info), width = n * adv, ascender = asc, descender = desc, baseline = 0f };
		}

		static int CountVisible(TMP_TextInfo info)
		{
			int c = 0;
			for (int i = 0; i < info.characterCount; i++) if (info.characterInfo[i].isVisible) c++;
			return c;
		}

		public void ForceMeshUpdate() => Generate();
		public void ForceMeshUpdate(bool ignoreActiveState) => Generate();
		public void ForceMeshUpdate(bool ignoreActiveState, bool forceTextReparsing) => Generate();
		public TMP_TextInfo GetTextInfo(string value) { text = value; return textInfo; }
		/// <summary>
		/// Empty here, so edits to textInfo's mesh data never reach a mesh. TextMeshPro uploads
		/// them, which is what makes vertex effects show.
		/// </summary>
		public virtual void UpdateVertexData() { }
		public virtual void UpdateVertexData(TMP_VertexDataUpdateFlags flags) { }
		public virtual void UpdateGeometry(Mesh mesh, int index) { }
		public virtual void UpdateMeshPadding() { }
		public virtual void ClearMesh() { }
		public virtual void ClearMesh(bool uploadGeometry) { }
		public virtual void SetVertices(Vector3[] vertices) { }
		public Vector2 GetPreferredValues() => new Vector2(preferredWidth, preferredHeight);
		public Vector2 GetPreferredValues(string t) => new Vector2(StripTags(t ?? "").Length * fontSize * 0.5f, fontSize);
		public Vector2 GetPreferredValues(float width, float height) => GetPreferredValues();
		public Vector2 GetRenderedValues() => GetPreferredValues();
		public Vector2 GetRenderedValues(bool onlyVisibleCharacters) => GetPreferredValues();
		/// <summary>
		/// Sets the alpha at once and ignores duration. Unity's Graphic fades over the given time.
		/// </summary>
		public override void CrossFadeAlpha(float alpha, float duration, bool ignoreTimeScale) => canvasRenderer.SetAlpha(alpha);
		public override void CrossFadeColor(Color targetColor, float duration, bool ignoreTimeScale, bool useAlpha) => canvasRenderer.SetColor(targetColor);
	}

	public partial class TextMeshProUGUI : TMP_Text, ILayoutElement
	{
		public bool renderFXTags { get; set; } = true;
		public Vector4 maskOffset { get; set; }
		public virtual void CalculateLayoutInputHorizontal() { }
		public virtual void CalculateLayoutInputVertical() { }
		public virtual float minWidth => 0f;
		public virtual float flexibleWidth => -1f;
		public virtual float minHeight => 0f;
		public virtual float flexibleHeight => -1f;
		public virtual int layoutPriority => 0;
		float ILayoutElement.preferredWidth => preferredWidth;
		float ILayoutElement.preferredHeight => preferredHeight;
	}

	public partial class TextMeshPro : TMP_Text
	{
		public int sortingOrder { get; set; }
		public int sortingLayerID { get; set; }
		public bool renderFXTags { get; set; } = true;
		public Renderer renderer => GetComponent<Renderer>();
		public MeshFilter meshFilter => GetComponent<MeshFilter>();
	}
}
