// Stand-in for UnityEngine's textures and sprites (plain: sizes and pixels kept as values, nothing drawn).
using System;

namespace UnityEngine
{
	public enum TextureFormat { Alpha8 = 1, RGB24 = 3, RGBA32 = 4, ARGB32 = 5, RGB565 = 7, DXT1 = 10, DXT5 = 12, BGRA32 = 14, ETC_RGB4 = 34, ETC2_RGBA8 = 47 }
	public enum FilterMode { Point, Bilinear, Trilinear }
	public enum TextureWrapMode { Repeat, Clamp, Mirror, MirrorOnce }
	public enum RenderTextureFormat { ARGB32 = 0, Depth = 1, ARGBHalf = 2, Default = 7, RGB565 = 4, ARGB4444 = 5, DefaultHDR = 9 }
	public enum RenderTextureReadWrite { Default, Linear, sRGB }
	public enum SpriteMeshType { FullRect, Tight }

	public partial class Texture : Object
	{
		public virtual int width { get; set; } = 1;
		public virtual int height { get; set; } = 1;
		public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
		public TextureWrapMode wrapMode { get; set; }
		public int anisoLevel { get; set; }
		public float mipMapBias { get; set; }
		public Vector2 texelSize => new Vector2(1f / width, 1f / height);
		public IntPtr GetNativeTexturePtr() => IntPtr.Zero;
	}

	public partial class Texture2D : Texture
	{
		Color32[] pixels;

		public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }
		public Texture2D(int width, int height, TextureFormat format, bool mipChain)
		{
			this.width = width;
			this.height = height;
			this.format = format;
			pixels = new Color32[Math.Max(0, width * height)];
		}
		public Texture2D(int width, int height, TextureFormat format, bool mipChain, bool linear) : this(width, height, format, mipChain) { }

		/// <summary>
		/// Each call builds a new 4 by 4 texture whose pixels stay at default Color32, so neither
		/// texture is white or black. In Unity these textures are white and black.
		/// </summary>
		public static Texture2D whiteTexture => new Texture2D(4, 4);
		public static Texture2D blackTexture => new Texture2D(4, 4);
		public TextureFormat format { get; private set; }
		public int mipmapCount => 1;

		public Color GetPixel(int x, int y) => Inside(x, y) ? (Color)pixels[y * width + x] : Color.clear;
		/// <summary>
		/// The sample is nearest-pixel, not blended: coordinates are truncated. For example, u =
		/// 0.5 on a width of 4 gives (int)1.5 = 1. Unity interpolates between the four nearest
		/// pixels.
		/// </summary>
		public Color GetPixelBilinear(float u, float v) => GetPixel((int)(u * (width - 1)), (int)(v * (height - 1)));
		public void SetPixel(int x, int y, Color c) { if (Inside(x, y)) pixels[y * width + x] = c; }
		public Color[] GetPixels() => Array.ConvertAll(pixels, p => (Color)p);
		public void SetPixels(Color[] colors) { for (int i = 0; i < colors.Length && i < pixels.Length; i++) pixels[i] = colors[i]; }
		public Color32[] GetPixels32() => (Color32[])pixels.Clone();
		public void SetPixels32(Color32[] colors) { for (int i = 0; i < colors.Length && i < pixels.Length; i++) pixels[i] = colors[i]; }
		public void Apply() { }
		public void Apply(bool updateMipmaps) { }
		public void Apply(bool updateMipmaps, bool makeNoLongerReadable) { }
		public bool Resize(int w, int h) { width = w; height = h; pixels = new Color32[w * h]; return true; }
		public void ReadPixels(Rect source, int destX, int destY) { }
		public void ReadPixels(Rect source, int destX, int destY, bool recalculateMipMaps) { }
		/// <summary>
		/// This returns true for any non-empty data but leaves size and pixels as they were. Unity
		/// decodes the PNG or JPG data and resizes the texture to fit it. EncodeToPNG and
		/// EncodeToJPG here always give empty arrays.
		/// </summary>
		public bool LoadImage(byte[] data) => data != null && data.Length > 0;
		public void Compress(bool highQuality) { }
		public byte[] EncodeToPNG() => Array.Empty<byte>();
		public byte[] EncodeToJPG() => Array.Empty<byte>();
		public byte[] GetRawTextureData() => Array.Empty<byte>();

		bool Inside(int x, int y) => x >= 0 && y >= 0 && x < width && y < height;
	}

	public partial class RenderTexture : Texture
	{
		public RenderTexture(int width, int height, int depth) { this.width = width; this.height = height; this.depth = depth; }
		public RenderTexture(int width, int height, int depth, RenderTextureFormat format) : this(width, height, depth) { this.format = format; }
		public RenderTexture(int width, int height, int depth, RenderTextureFormat format, RenderTextureReadWrite readWrite) : this(width, height, depth, format) { }

		public static RenderTexture active { get; set; }
		public int depth { get; set; }
		public RenderTextureFormat format { get; set; }
		public int antiAliasing { get; set; } = 1;
		public bool useMipMap { get; set; }
		public bool autoGenerateMips { get; set; }
		public bool enableRandomWrite { get; set; }
		public bool IsCreated() => created;
		bool created;

		public bool Create() { created = true; return true; }
		public void Release() { created = false; }
		public void DiscardContents() { }
		public void MarkRestoreExpected() { }

		/// <summary>
		/// Every GetTemporary call creates a new texture, and ReleaseTemporary does nothing. Unity
		/// pools these textures and reuses them.
		/// </summary>
		public static RenderTexture GetTemporary(int width, int height) => new RenderTexture(width, height, 0);
		public static RenderTexture GetTemporary(int width, int height, int depthBuffer) => new RenderTexture(width, height, depthBuffer);
		public static RenderTexture GetTemporary(int width, int height, int depthBuffer, RenderTextureFormat format) => new RenderTexture(width, height, depthBuffer, format);
		public static RenderTexture GetTemporary(int width, int height, int depthBuffer, RenderTextureFormat format, RenderTextureReadWrite readWrite) => new RenderTexture(width, height, depthBuffer, format);
		public static void ReleaseTemporary(RenderTexture temp) { }
	}

	public partial class Sprite : Object
	{
		// A blank sprite (art the project doesn't hold) is on a blank texture.
		public Texture2D texture { get; private set; } = new Texture2D(1, 1);
		public Rect rect { get; private set; }
		public Rect textureRect => rect;
		public Vector2 textureRectOffset => Vector2.zero;
		public Vector2 pivot { get; private set; }
		public float pixelsPerUnit { get; private set; } = 100f;
		public Vector4 border { get; private set; }
		public Bounds bounds => new Bounds(Vector3.zero, new Vector3(rect.width / pixelsPerUnit, rect.height / pixelsPerUnit, 0f));
		public Vector2[] uv => new Vector2[0];
		public Vector2[] vertices => new Vector2[0];
		public ushort[] triangles => new ushort[0];
		public bool packed => false;

		public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => Create(texture, rect, pivot, 100f);
		public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit)
			=> new Sprite { texture = texture, rect = rect, pivot = pivot, pixelsPerUnit = pixelsPerUnit };
		public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit, uint extrude, SpriteMeshType meshType, Vector4 border)
			=> new Sprite { texture = texture, rect = rect, pivot = pivot, pixelsPerUnit = pixelsPerUnit, border = border };
	}
}
