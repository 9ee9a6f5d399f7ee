// Stand-in for UnityEngine's Shader, Material and MaterialPropertyBlock (plain: properties and keywords kept as values).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public sealed partial class Shader : Object
	{
		static readonly Dictionary<string, int> ids = new Dictionary<string, int>();
		static readonly HashSet<string> globalKeywords = new HashSet<string>();
		internal static readonly Dictionary<int, object> globals = new Dictionary<int, object>();

		public bool isSupported => true;
		public int renderQueue { get; set; } = 2000;
		public int maximumLOD { get; set; }

		/// <summary>
		/// Any name gives a new Shader with that name, so Find never returns null here. Unity
		/// returns null for a shader it cannot find.
		/// </summary>
		public static Shader Find(string name) => new Shader { name = name };
		public static int PropertyToID(string name)
		{
			if (!ids.TryGetValue(name, out var id)) ids[name] = id = ids.Count + 1;
			return id;
		}
		public static void EnableKeyword(string keyword) => globalKeywords.Add(keyword);
		public static void DisableKeyword(string keyword) => globalKeywords.Remove(keyword);
		public static bool IsKeywordEnabled(string keyword) => globalKeywords.Contains(keyword);
		public static void SetGlobalFloat(string name, float value) => globals[PropertyToID(name)] = value;
		public static void SetGlobalFloat(int id, float value) => globals[id] = value;
		public static void SetGlobalColor(string name, Color value) => globals[PropertyToID(name)] = value;
		public static void SetGlobalColor(int id, Color value) => globals[id] = value;
		public static void SetGlobalVector(string name, Vector4 value) => globals[PropertyToID(name)] = value;
		public static void SetGlobalVector(int id, Vector4 value) => globals[id] = value;
		public static void SetGlobalTexture(string name, Texture value) => globals[PropertyToID(name)] = value;
		public static void SetGlobalTexture(int id, Texture value) => globals[id] = value;
		public static void SetGlobalMatrix(string name, Matrix4x4 value) => globals[PropertyToID(name)] = value;
		public static float GetGlobalFloat(string name) => globals.TryGetValue(PropertyToID(name), out var v) && v is float f ? f : 0f;
		public static int globalMaximumLOD { get; set; }
	}

	public partial class Material : Object
	{
		Dictionary<int, object> props = new Dictionary<int, object>();
		HashSet<string> keywords = new HashSet<string>();

		public Material(Shader shader) { this.shader = shader; }
		public Material(Material source)
		{
			shader = source.shader;
			props = new Dictionary<int, object>(source.props);
			keywords = new HashSet<string>(source.keywords);
			renderQueue = source.renderQueue;
			name = source.name;
		}
		public Material(string contents) { shader = Shader.Find(contents); }
		Material() { }

		public Shader shader { get; set; }
		public int renderQueue { get; set; } = 2000;
		public Color color { get => GetColor("_Color"); set => SetColor("_Color", value); }
		public Texture mainTexture { get => GetTexture("_MainTex"); set => SetTexture("_MainTex", value); }
		public Vector2 mainTextureOffset { get => GetTextureOffset("_MainTex"); set => SetTextureOffset("_MainTex", value); }
		public Vector2 mainTextureScale { get => GetTextureScale("_MainTex"); set => SetTextureScale("_MainTex", value); }
		public string[] shaderKeywords { get => new List<string>(keywords).ToArray(); set => keywords = new HashSet<string>(value ?? new string[0]); }
		/// <summary>
		/// The pass count is fixed at 1 whatever the shader, and SetPass does nothing. Unity
		/// reports the shader's real number of passes.
		/// </summary>
		public int passCount => 1;
		public bool enableInstancing { get; set; }

		T Get<T>(int id, T fallback) => props.TryGetValue(id, out var v) && v is T t ? t : fallback;

		public string GetTag(string tag, bool searchFallbacks) => "";
		/// <summary>
		/// Both overloads answer true for every name or id. Unity answers false when the material's
		/// shader has no such property.
		/// </summary>
		public bool HasProperty(string name) => true;
		public bool HasProperty(int id) => true;
		public void EnableKeyword(string keyword) => keywords.Add(keyword);
		public void DisableKeyword(string keyword) => keywords.Remove(keyword);
		public bool IsKeywordEnabled(string keyword) => keywords.Contains(keyword);
		public void SetFloat(string name, float value) => props[Shader.PropertyToID(name)] = value;
		public void SetFloat(int id, float value) => props[id] = value;
		public float GetFloat(string name) => Get(Shader.PropertyToID(name), 0f);
		public float GetFloat(int id) => Get(id, 0f);
		public void SetInt(string name, int value) => SetFloat(name, value);
		public void SetInt(int id, int value) => SetFloat(id, value);
		public int GetInt(string name) => (int)GetFloat(name);
		public int GetInt(int id) => (int)GetFloat(id);
		public void SetColor(string name, Color value) => props[Shader.PropertyToID(name)] = value;
		public void SetColor(int id, Color value) => props[id] = value;
		public Color GetColor(string name) => Get(Shader.PropertyToID(name), Color.white);
		public Color GetColor(int id) => Get(id, Color.white);
		public void SetVector(string name, Vector4 value) => props[Shader.PropertyToID(name)] = value;
		public void SetVector(int id, Vector4 value) => props[id] = value;
		public Vector4 GetVector(string name) => Get(Shader.PropertyToID(name), Vector4.zero);
		public Vector4 GetVector(int id) => Get(id, Vector4.zero);
		public void SetTexture(string name, Texture value) => props[Shader.PropertyToID(name)] = value;
		public void SetTexture(int id, Texture value) => props[id] = value;
		public Texture GetTexture(string name) => Get<Texture>(Shader.PropertyToID(name), null);
		public Texture GetTexture(int id) => Get<Texture>(id, null);
		public void SetTextureOffset(string name, Vector2 value) => props[Shader.PropertyToID(name + "_ST_offset")] = value;
		public void SetTextureOffset(int id, Vector2 value) => props[-id] = value;
		public Vector2 GetTextureOffset(string name) => Get(Shader.PropertyToID(name + "_ST_offset"), Vector2.zero);
		public void SetTextureScale(string name, Vector2 value) => props[Shader.PropertyToID(name + "_ST_scale")] = value;
		public void SetTextureScale(int id, Vector2 value) => props[-id - 1000000] = value;
		public Vector2 GetTextureScale(string name) => Get(Shader.PropertyToID(name + "_ST_scale"), Vector2.one);
		public void SetMatrix(string name, Matrix4x4 value) => props[Shader.PropertyToID(name)] = value;
		public void SetMatrix(int id, Matrix4x4 value) => props[id] = value;
		public void SetFloatArray(string name, float[] values) => props[Shader.PropertyToID(name)] = values;
		public void SetVectorArray(string name, Vector4[] values) => props[Shader.PropertyToID(name)] = values;
		public void SetPass(int pass) { }
		public void CopyPropertiesFromMaterial(Material mat)
		{
			props = new Dictionary<int, object>(mat.props);
			keywords = new HashSet<string>(mat.keywords);
		}
		/// <summary>
		/// Lerp does nothing, so the material keeps its values whatever t is. Unity blends the
		/// colours and floats of start and end by t into this material.
		/// </summary>
		public void Lerp(Material start, Material end, float t) { }
	}

	public sealed partial class MaterialPropertyBlock
	{
		internal readonly Dictionary<int, object> props = new Dictionary<int, object>();

		public bool isEmpty => props.Count == 0;
		public void Clear() => props.Clear();
		public void SetFloat(string name, float value) => props[Shader.PropertyToID(name)] = value;
		public void SetFloat(int id, float value) => props[id] = value;
		public float GetFloat(string name) => props.TryGetValue(Shader.PropertyToID(name), out var v) && v is float f ? f : 0f;
		public float GetFloat(int id) => props.TryGetValue(id, out var v) && v is float f ? f : 0f;
		public void SetColor(string name, Color value) => props[Shader.PropertyToID(name)] = value;
		public void SetColor(int id, Color value) => props[id] = value;
		public void SetVector(string name, Vector4 value) => props[Shader.PropertyToID(name)] = value;
		public void SetVector(int id, Vector4 value) => props[id] = value;
		public void SetTexture(string name, Texture value) => props[Shader.PropertyToID(name)] = value;
		public void SetTexture(int id, Texture value) => props[id] = value;
		public void SetMatrix(string name, Matrix4x4 value) => props[Shader.PropertyToID(name)] = value;
	}
}
