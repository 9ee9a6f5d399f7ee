// Stand-in for UnityEngine's Mesh, MeshFilter and renderers (plain: materials and state kept, nothing drawn).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public partial class Mesh : Object
	{
		public Vector3[] vertices { get; set; } = new Vector3[0];
		public Vector3[] normals { get; set; } = new Vector3[0];
		public Vector4[] tangents { get; set; } = new Vector4[0];
		public Vector2[] uv { get; set; } = new Vector2[0];
		public Vector2[] uv2 { get; set; } = new Vector2[0];
		public Color[] colors { get; set; } = new Color[0];
		public Color32[] colors32 { get; set; } = new Color32[0];
		public int[] triangles { get; set; } = new int[0];
		public Bounds bounds { get; set; }
		public int vertexCount => vertices.Length;
		public int subMeshCount { get; set; } = 1;
		public bool isReadable => true;

		/// <summary>
		/// Only vertices, triangles, uv and both colour arrays are emptied; normals, tangents and
		/// uv2 keep their old arrays. Unity clears all vertex data.
		/// </summary>
		public void Clear() { vertices = new Vector3[0]; triangles = new int[0]; uv = new Vector2[0]; colors = new Color[0]; colors32 = new Color32[0]; }
		public void Clear(bool keepVertexLayout) => Clear();
		/// <summary>
		/// RecalculateBounds, RecalculateNormals and RecalculateTangents leave bounds, normals and
		/// tangents unchanged; Unity computes them from the vertices.
		/// </summary>
		public void RecalculateBounds() { }
		public void RecalculateNormals() { }
		public void RecalculateTangents() { }
		public void MarkDynamic() { }
		public void UploadMeshData(bool markNoLongerReadable) { }
		public void SetVertices(List<Vector3> inVertices) => vertices = inVertices.ToArray();
		public void SetColors(List<Color32> inColors) => colors32 = inColors.ToArray();
		public void SetColors(List<Color> inColors) => colors = inColors.ToArray();
		public void SetUVs(int channel, List<Vector2> uvs) { if (channel == 0) uv = uvs.ToArray(); else uv2 = uvs.ToArray(); }
		/// <summary>
		/// The submesh index is ignored, so one triangle list serves every submesh. Unity keeps a
		/// separate list for each submesh.
		/// </summary>
		public void SetTriangles(int[] tris, int submesh) => triangles = tris;
		public void SetTriangles(List<int> tris, int submesh) => triangles = tris.ToArray();
		public int[] GetTriangles(int submesh) => triangles;
		public void GetVertices(List<Vector3> list) { list.Clear(); list.AddRange(vertices); }
	}

	public partial class MeshFilter : Component
	{
		public Mesh mesh { get; set; }
		public Mesh sharedMesh { get => mesh; set => mesh = value; }
	}

	public partial class Renderer : Component
	{
		Material[] m_Materials = new Material[0];
		MaterialPropertyBlock m_Block;

		public bool enabled { get; set; } = true;
		public bool isVisible => enabled && gameObject.activeInHierarchy;
		/// <summary>
		/// The bounds are always a zero-size box at the transform's position. Unity gives the world
		/// bounds of what the renderer draws.
		/// </summary>
		public Bounds bounds => new Bounds(transform.position, Vector3.zero);
		public int sortingOrder { get; set; }
		public int sortingLayerID { get; set; }
		public string sortingLayerName { get; set; } = "Default";
		public int lightmapIndex { get; set; } = -1;
		public Vector4 lightmapScaleOffset { get; set; } = new Vector4(1, 1, 0, 0);
		public bool receiveShadows { get; set; }
		public Rendering.ShadowCastingMode shadowCastingMode { get; set; }
		public bool shadowCasting { get; set; }

		public Material sharedMaterial
		{
			get => m_Materials.Length > 0 ? m_Materials[0] : null;
			set { if (m_Materials.Length == 0) m_Materials = new Material[1]; m_Materials[0] = value; }
		}
		public Material[] sharedMaterials { get => (Material[])m_Materials.Clone(); set => m_Materials = (Material[])(value ?? new Material[0]).Clone(); }
		/// <summary>
		/// The getter returns the shared material itself, so edits reach every renderer that shares
		/// it. A new material is created only when the list is empty. Unity gives each renderer its
		/// own copy on first access.
		/// </summary>
		public Material material
		{
			get
			{
				if (m_Materials.Length == 0) m_Materials = new Material[] { new Material(Shader.Find("Standard")) };
				return m_Materials[0];
			}
			set => sharedMaterial = value;
		}
		public Material[] materials { get => sharedMaterials; set => sharedMaterials = value; }

		public void SetPropertyBlock(MaterialPropertyBlock properties) => m_Block = properties;
		public void GetPropertyBlock(MaterialPropertyBlock dest)
		{
			dest.Clear();
			if (m_Block != null) foreach (var kv in m_Block.props) dest.props[kv.Key] = kv.Value;
		}
	}

	public partial class MeshRenderer : Renderer { }

	public partial class SkinnedMeshRenderer : Renderer
	{
		public Mesh sharedMesh { get; set; }
		public Transform[] bones { get; set; } = new Transform[0];
		public Transform rootBone { get; set; }
		public bool updateWhenOffscreen { get; set; }
		public Bounds localBounds { get; set; }
		public float GetBlendShapeWeight(int index) => 0f;
		public void SetBlendShapeWeight(int index, float value) { }
		public void BakeMesh(Mesh mesh) { }
	}

	public partial class SpriteRenderer : Renderer
	{
		public Sprite sprite { get; set; }
		public Color color { get; set; } = Color.white;
		public bool flipX { get; set; }
		public bool flipY { get; set; }
		public Vector2 size { get; set; }
	}

	public partial class LineRenderer : Renderer
	{
		Vector3[] points = new Vector3[0];
		public int positionCount { get => points.Length; set => Array.Resize(ref points, value); }
		public float startWidth { get; set; } = 1f;
		public float endWidth { get; set; } = 1f;
		public Color startColor { get; set; } = Color.white;
		public Color endColor { get; set; } = Color.white;
		public bool useWorldSpace { get; set; } = true;
		public float widthMultiplier { get; set; } = 1f;
		public void SetPosition(int index, Vector3 position) => points[index] = position;
		public Vector3 GetPosition(int index) => points[index];
		public void SetPositions(Vector3[] positions) => points = (Vector3[])positions.Clone();
		public void SetVertexCount(int count) => positionCount = count;
		public void SetWidth(float start, float end) { startWidth = start; endWidth = end; }
		public void SetColors(Color start, Color end) { startColor = start; endColor = end; }
	}
}

namespace UnityEngine.Rendering
{
	public enum ShadowCastingMode { Off, On, TwoSided, ShadowsOnly }
	public enum GraphicsDeviceType { Direct3D11 = 2, Null = 4, OpenGLES2 = 8, OpenGLES3 = 11, Metal = 16, OpenGLCore = 17, Vulkan = 21 }
	public enum CopyTextureSupport { None = 0, Basic = 1, Copy3D = 2, DifferentTypes = 4, TextureToRT = 8, RTToTexture = 16 }
}
