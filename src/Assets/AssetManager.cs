using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace Pellabex.Assets
{
	/// <summary>
	/// Keeps the game's downloaded assets: the device cache (a file per asset under
	/// persistentDataPath, its version in PlayerPrefs), the assets loaded this run, and the
	/// Unity assets the bundles hold (here read through Resources under "AssetBundles/").
	/// </summary>
	public static class AssetManager
	{
		private const string CACHE_FOLDER = "assets";
		private const string CACHE_VERSION_PREF = "asset_cache_version:";
		private const string UNITY_ASSET_PATH = "AssetBundles/";

		private static Dictionary<string, object> loadedAssets = new Dictionary<string, object>();

		public static int DownloadRetries { get; set; }
		public static float DownloadTimeout { get; set; }

		public static void Init()
		{
			Directory.CreateDirectory(Path.Combine(Application.persistentDataPath, CACHE_FOLDER));
		}

		public static string GetCachePath(string id)
		{
			return Path.Combine(Application.persistentDataPath, CACHE_FOLDER, id);
		}

		public static bool IsAssetLoaded(string id)
		{
			return loadedAssets.ContainsKey(id);
		}

		public static bool IsAssetCached(string id)
		{
			return PlayerPrefs.HasKey(CACHE_VERSION_PREF + id) && File.Exists(GetCachePath(id));
		}

		public static CachedAsset GetCachedAsset(string id)
		{
			if (!IsAssetCached(id))
			{
				return null;
			}
			return new CachedAsset(id, PlayerPrefs.GetInt(CACHE_VERSION_PREF + id), GetCachePath(id));
		}

		public static void DeleteCachedAsset(string id)
		{
			File.Delete(GetCachePath(id));
			PlayerPrefs.DeleteKey(CACHE_VERSION_PREF + id);
			PlayerPrefs.Save();
		}

		/// <summary>
		/// Loads a cached asset into memory; onLoaded gets the id and whether it worked.
		/// </summary>
		public static void LoadAsset(string id, Action<string, bool> onLoaded)
		{
			bool success = IsAssetCached(id);
			if (success)
			{
				loadedAssets[id] = File.ReadAllBytes(GetCachePath(id));
			}
			onLoaded(id, success);
		}

		/// <summary>
		/// Starts a download of the asset; when it succeeds the asset is recorded in the cache at
		/// this version (cache) and kept in memory (load) before the caller's handlers run.
		/// </summary>
		public static AssetDownloader DownloadAsset(string id, string url, bool cache, bool load, int version)
		{
			AssetDownloaderMode mode = cache ? (load ? AssetDownloaderMode.CacheAndLoad : AssetDownloaderMode.CacheOnly) : AssetDownloaderMode.LoadOnly;
			AssetDownloader downloader = new AssetDownloader(id, url, mode, DownloadRetries);
			downloader.OnComplete += (source, failed) =>
			{
				if (failed)
				{
					return;
				}
				if (cache)
				{
					PlayerPrefs.SetInt(CACHE_VERSION_PREF + id, version);
					PlayerPrefs.Save();
				}
				if (load)
				{
					loadedAssets[id] = source.Data;
				}
			};
			downloader.Download();
			return downloader;
		}

		public static T GetAsset<T>(string id)
		{
			object asset;
			return loadedAssets.TryGetValue(id, out asset) && asset is T ? (T)asset : default(T);
		}

		public static T GetUnityAsset<T>(string id) where T : UnityEngine.Object
		{
			return Resources.Load<T>(UNITY_ASSET_PATH + id);
		}

		public static ResourceRequest GetUnityAssetAsync<T>(string id) where T : UnityEngine.Object
		{
			return Resources.LoadAsync<T>(UNITY_ASSET_PATH + id);
		}
	}
}
