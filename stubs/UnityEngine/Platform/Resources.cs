// Stand-in for UnityEngine's Resources: loads from the game's src/Resources (or QUANENO_RESOURCES); an asset not there is a blank one of the asked type.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
	public static partial class Resources
	{
		static string root;
		static readonly Dictionary<(string, Type), Object> loaded = new Dictionary<(string, Type), Object>();
		static readonly string[] textExtensions = { ".json", ".txt", ".bytes", ".csv", ".xml", ".html", ".htm", ".yaml", ".md" };

		internal static string Root
		{
			get
			{
				if (root != null) return root;
				root = Environment.GetEnvironmentVariable("QUANENO_RESOURCES");
				if (string.IsNullOrEmpty(root)) root = Search(Directory.GetCurrentDirectory()) ?? Search(AppContext.BaseDirectory) ?? "";
				return root;
			}
			set => root = value;
		}

		static string Search(string start)
		{
			for (var d = new DirectoryInfo(start); d != null; d = d.Parent)
			{
				var candidate = Path.Combine(d.FullName, "src", "Resources");
				if (Directory.Exists(candidate)) return candidate;
			}
			return null;
		}

		internal static string FindFile(string path)
		{
			if (string.IsNullOrEmpty(Root)) return null;
			var full = Path.Combine(Root, path.Replace('\\', '/'));
			var dir = Path.GetDirectoryName(full);
			if (!Directory.Exists(dir)) return null;
			var baseName = Path.GetFileName(full);
			foreach (var ext in textExtensions)
				if (File.Exists(full + ext)) return full + ext;
			return Directory.GetFiles(dir).FirstOrDefault(f => Path.GetFileNameWithoutExtension(f) == baseName);
		}

		public static Object Load(string path) => Load(path, typeof(Object));
		public static T Load<T>(string path) where T : Object => (T)Load(path, typeof(T));
		public static Object Load(string path, Type systemTypeInstance)
		{
			var key = (path, systemTypeInstance);
			if (loaded.TryGetValue(key, out var cached) && cached != null) return cached;
			// Unlike Unity, which returns null for a path with no asset, this falls back to a
			// blank asset of the asked type and caches it like a loaded one; null comes back only
			// for an abstract type or a component the blank prefab lacks.
			var asset = FromFile(FindFile(path), path, systemTypeInstance) ?? BlankAsset(path, systemTypeInstance);
			loaded[key] = asset;
			return asset;
		}

		static Object FromFile(string file, string path, Type type)
		{
			if (file == null) return null;
			var name = Path.GetFileName(path);
			var bytes = File.ReadAllBytes(file);
			// Untyped, a prefab's file ({"components": ...}) loads as the prefab, as Unity's Resources.Load(path) does.
			if (type == typeof(Object) && file.EndsWith(".json")
				&& Newtonsoft.Json.Linq.JToken.Parse(System.Text.Encoding.UTF8.GetString(bytes)) is Newtonsoft.Json.Linq.JObject o && o["components"] != null)
				type = typeof(GameObject);
			if (type == typeof(TextAsset) || type == typeof(Object))
				return new TextAsset(name, bytes);
			if ((type == typeof(GameObject) || typeof(Component).IsAssignableFrom(type)) && file.EndsWith(".json"))
			{
				var prefab = JsonPrefab.Prefab(name, System.Text.Encoding.UTF8.GetString(bytes));
				return type == typeof(GameObject) ? prefab : prefab.GetComponent(type);
			}
			if (typeof(ScriptableObject).IsAssignableFrom(type))
			{
				var so = ScriptableObject.CreateInstance(type);
				JsonUtility.FromJsonOverwrite(System.Text.Encoding.UTF8.GetString(bytes), so);
				so.name = name;
				return so;
			}
			return null;
		}

		static Object BlankAsset(string path, Type type)
		{
			var name = Path.GetFileName(path);
			if (type == typeof(Object) || type == typeof(GameObject)) return Blank.Prefab(name);
			if (typeof(Component).IsAssignableFrom(type))
			{
				var go = Blank.Prefab(name);
				if (type == typeof(Transform) || type == typeof(RectTransform)) return go.transform;
				return go.GetComponent(type);
			}
			if (type.IsAbstract) return null;
			if (typeof(ScriptableObject).IsAssignableFrom(type))
			{
				var so = ScriptableObject.CreateInstance(type);
				so.name = name;
				return so;
			}
			// Blank art: a sprite is cut from a blank texture.
			var o = type == typeof(Sprite) ? Sprite.Create(new Texture2D(1, 1), new Rect(0, 0, 1, 1), Vector2.zero) : (Object)SerialFields.New(type);
			o.name = name;
			return o;
		}

		public static Object[] LoadAll(string path) => LoadAll(path, typeof(Object));
		public static T[] LoadAll<T>(string path) where T : Object => LoadAll(path, typeof(T)).Cast<T>().ToArray();
		public static Object[] LoadAll(string path, Type systemTypeInstance)
		{
			if (string.IsNullOrEmpty(Root)) return new Object[0];
			var dir = Path.Combine(Root, path);
			if (!Directory.Exists(dir))
			{
				var single = FindFile(path);
				return single != null ? new[] { Load(path, systemTypeInstance) } : new Object[0];
			}
			return Directory.GetFiles(dir).OrderBy(f => f, StringComparer.Ordinal)
				.Select(f => Load(Path.Combine(path, Path.GetFileNameWithoutExtension(f)).Replace('\\', '/'), systemTypeInstance))
				.Where(o => o != null && systemTypeInstance.IsInstanceOfType(o)).ToArray();
		}

		public static ResourceRequest LoadAsync(string path) => LoadAsync(path, typeof(Object));
		public static ResourceRequest LoadAsync<T>(string path) where T : Object => LoadAsync(path, typeof(T));
		/// <summary>
		/// Loads at once and completes the request before returning, whereas Unity's request
		/// finishes in a later frame.
		/// </summary>
		public static ResourceRequest LoadAsync(string path, Type type)
		{
			var r = new ResourceRequest { asset = Load(path, type) };
			r.Complete();
			return r;
		}

		public static T GetBuiltinResource<T>(string path) where T : Object => Load<T>(path);
		public static void UnloadAsset(Object assetToUnload)
		{
			foreach (var k in loaded.Where(kv => kv.Value == assetToUnload).Select(kv => kv.Key).ToList()) loaded.Remove(k);
		}
		/// <summary>
		/// Only completes an operation; unlike Unity, nothing is unloaded and the load cache is
		/// kept.
		/// </summary>
		public static AsyncOperation UnloadUnusedAssets()
		{
			var op = new AsyncOperation();
			op.Complete();
			return op;
		}
		public static T[] FindObjectsOfTypeAll<T>() where T : Object => Object.FindObjectsOfType<T>();

		internal static void Reset() => loaded.Clear();
	}

	public partial class ResourceRequest : AsyncOperation
	{
		public Object asset { get; internal set; }
	}
}
