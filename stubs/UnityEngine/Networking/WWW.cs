// Stand-in for UnityEngine's WWW, WWWForm, AssetBundle and Caching: WWW answers from the local web folder (see WebRoot); an asset bundle's assets are blank placeholders.
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine.Networking;

namespace UnityEngine
{
	public partial class WWWForm
	{
		readonly List<string> fields = new List<string>();
		public Dictionary<string, string> headers { get; } = new Dictionary<string, string> { { "Content-Type", "application/x-www-form-urlencoded" } };
		public void AddField(string fieldName, string value) => fields.Add(Uri.EscapeDataString(fieldName) + "=" + Uri.EscapeDataString(value ?? ""));
		public void AddField(string fieldName, int i) => AddField(fieldName, i.ToString());
		public void AddBinaryData(string fieldName, byte[] contents) => AddField(fieldName, Convert.ToBase64String(contents));
		public void AddBinaryData(string fieldName, byte[] contents, string fileName) => AddBinaryData(fieldName, contents);
		public void AddBinaryData(string fieldName, byte[] contents, string fileName, string mimeType) => AddBinaryData(fieldName, contents);
		public byte[] data => Encoding.UTF8.GetBytes(string.Join("&", fields));
	}

	public partial class WWW : CustomYieldInstruction, IDisposable
	{
		byte[] bytesData;
		bool done;
		AssetBundle bundle;

		public WWW(string url) { this.url = url; Engine.Later(Finish); }
		/// <summary>
		/// Here and in the next two constructors the form, post data and headers are ignored, so a
		/// plain fetch by URL follows, where Unity sends a POST.
		/// </summary>
		public WWW(string url, WWWForm form) : this(url) { }
		public WWW(string url, byte[] postData) : this(url) { }
		public WWW(string url, byte[] postData, Dictionary<string, string> headers) : this(url) { }

		/// <summary>
		/// version, hash and crc are ignored and nothing is cached; each call fetches afresh.
		/// </summary>
		public static WWW LoadFromCacheOrDownload(string url, int version) => new WWW(url);
		public static WWW LoadFromCacheOrDownload(string url, int version, uint crc) => new WWW(url);
		public static WWW LoadFromCacheOrDownload(string url, Hash128 hash) => new WWW(url);
		public static WWW LoadFromCacheOrDownload(string url, Hash128 hash, uint crc) => new WWW(url);
		public static string EscapeURL(string s) => EscapeURL(s, Encoding.UTF8);
		/// <summary>
		/// The Encoding argument is ignored.
		/// </summary>
		public static string EscapeURL(string s, Encoding e) => System.Net.WebUtility.UrlEncode(s);
		public static string UnEscapeURL(string s) => System.Net.WebUtility.UrlDecode(s);

		public string url { get; }
		public bool isDone => done;
		public string error { get; private set; }
		public float progress => done ? 1f : 0f;
		public float uploadProgress => done ? 1f : 0f;
		public int bytesDownloaded => bytesData?.Length ?? 0;
		public byte[] bytes => bytesData ?? new byte[0];
		public string text => bytesData == null ? "" : Encoding.UTF8.GetString(bytesData);
		public Dictionary<string, string> responseHeaders { get; } = new Dictionary<string, string>();
		public Texture2D texture { get { var t = new Texture2D(2, 2); t.LoadImage(bytesData); return t; } }
		public AssetBundle assetBundle => bundle ?? (bytesData != null ? bundle = AssetBundle.LoadFromMemory(bytesData) : null);
		public ThreadPriority threadPriority { get; set; }
		public override bool keepWaiting => !done;

		void Finish()
		{
			bytesData = WebRoot.Fetch(url, out var err, out var code);
			error = err;
			if (bytesData != null) responseHeaders["STATUS"] = "HTTP/1.1 200 OK";
			done = true;
		}

		public void Dispose() { }
	}

	public partial class AssetBundle : Object
	{
		static readonly List<AssetBundle> loaded = new List<AssetBundle>();
		readonly Dictionary<string, Object> assets = new Dictionary<string, Object>();

		public bool isStreamedSceneAssetBundle => false;
		public Object mainAsset => null;

		public static AssetBundle LoadFromMemory(byte[] binary) => Make(binary == null ? null : "memory");
		public static AssetBundle LoadFromMemory(byte[] binary, uint crc) => LoadFromMemory(binary);
		public static AssetBundleCreateRequest LoadFromMemoryAsync(byte[] binary) => Request(LoadFromMemory(binary));
		public static AssetBundle LoadFromFile(string path) => System.IO.File.Exists(path) ? Make(path) : null;
		public static AssetBundle LoadFromFile(string path, uint crc) => LoadFromFile(path);
		public static AssetBundleCreateRequest LoadFromFileAsync(string path) => Request(LoadFromFile(path));
		public static AssetBundle[] GetAllLoadedAssetBundles() => loaded.ToArray();
		public static void UnloadAllAssetBundles(bool unloadAllObjects) { foreach (var b in loaded.ToArray()) b.Unload(unloadAllObjects); }

		static AssetBundle Make(string source)
		{
			if (source == null) return null;
			var b = new AssetBundle { name = System.IO.Path.GetFileName(source) };
			loaded.Add(b);
			return b;
		}

		static AssetBundleCreateRequest Request(AssetBundle b)
		{
			var r = new AssetBundleCreateRequest { assetBundle = b };
			r.Complete();
			return r;
		}

		/// <summary>
		/// Always true, even for names the bundle does not hold; Unity checks its contents.
		/// </summary>
		public bool Contains(string name) => true;
		public string[] GetAllAssetNames() => new List<string>(assets.Keys).ToArray();
		public string[] GetAllScenePaths() => new string[0];
		public Object LoadAsset(string name) => LoadAsset(name, typeof(Object));
		public T LoadAsset<T>(string name) where T : Object => (T)LoadAsset(name, typeof(T));
		public Object LoadAsset(string name, Type type)
		{
			var key = name + "|" + type.FullName;
			// Assets come from Resources under AssetBundles/<bundle name>/<asset name> and are
			// cached by name and type; GetAllAssetNames lists only those loaded so far.
			if (!assets.TryGetValue(key, out var a) || a == null) assets[key] = a = Resources.Load("AssetBundles/" + this.name + "/" + name, type);
			return a;
		}
		public AssetBundleRequest LoadAssetAsync(string name) => LoadAssetAsync(name, typeof(Object));
		public AssetBundleRequest LoadAssetAsync<T>(string name) where T : Object => LoadAssetAsync(name, typeof(T));
		public AssetBundleRequest LoadAssetAsync(string name, Type type)
		{
			var r = new AssetBundleRequest { asset = LoadAsset(name, type) };
			r.Complete();
			return r;
		}
		public Object[] LoadAllAssets() => new Object[0];
		public T[] LoadAllAssets<T>() where T : Object => new T[0];
		/// <summary>
		/// The argument is ignored: assets already handed out are not destroyed, unlike Unity with
		/// true.
		/// </summary>
		public void Unload(bool unloadAllLoadedObjects)
		{
			loaded.Remove(this);
			assets.Clear();
		}
	}

	public partial class AssetBundleCreateRequest : AsyncOperation
	{
		public AssetBundle assetBundle { get; internal set; }
	}

	public partial class AssetBundleRequest : AsyncOperation
	{
		public Object asset { get; internal set; }
		public Object[] allAssets => asset != null ? new[] { asset } : new Object[0];
	}

	public static partial class Caching
	{
		public static bool ready => true;
		public static bool compressionEnabled { get; set; } = true;
		public static long maximumAvailableDiskSpace { get; set; } = long.MaxValue;
		public static long spaceOccupied => 0;
		public static bool ClearCache() => true;
		public static bool CleanCache() => true;
		public static bool IsVersionCached(string url, int version) => false;
		public static bool IsVersionCached(string url, Hash128 hash) => false;
	}
}
