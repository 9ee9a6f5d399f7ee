using System.Collections;
using System.IO;
using Pellabex.Utils;
using UnityEngine;

namespace Pellabex.Assets
{
	/// <summary>
	/// Downloads one URL, trying again up to the given number of retries, each attempt cut off after
	/// AssetManager.DownloadTimeout seconds (0: no limit). By mode the result is kept as text in
	/// Data (LoadOnly), as bytes in Data (ByteArray), written to the asset cache (CacheOnly) or both
	/// (CacheAndLoad). OnComplete is raised once, never before Download returns.
	/// </summary>
	public class AssetDownloader
	{
		public delegate void OnCompleteEventHandler(AssetDownloader source, bool failed);
		public event OnCompleteEventHandler OnComplete;

		public delegate void OnProgressEventHandler(AssetDownloader source, int progressPercentage, long bytesReceived, long totalBytesToReceive);
		public event OnProgressEventHandler OnProgress;

		public string Id { get; private set; }
		public string Url { get; private set; }
		public AssetDownloaderMode Mode { get; private set; }
		public object Data { get; private set; }
		public string Error { get; private set; }

		private int retries;

		public AssetDownloader(string id, string url, AssetDownloaderMode mode, int retries)
		{
			Id = id;
			Url = url;
			Mode = mode;
			this.retries = retries;
		}

		public void Download()
		{
			PersistentSingleton<CoroutineManager>.Instance.ExternalStartCoroutine(InternalDownload());
		}

		private IEnumerator InternalDownload()
		{
			for (int attempt = 0; attempt <= retries; attempt++)
			{
				WWW www = new WWW(Url);
				float startTime = Time.realtimeSinceStartup;
				bool timedOut = false;
				do
				{
					yield return null;
					if (OnProgress != null)
					{
						long received = www.bytesDownloaded;
						long total = www.progress > 0f ? (long)(received / www.progress) : 0;
						OnProgress(this, (int)(www.progress * 100f), received, total);
					}
					timedOut = !www.isDone && AssetManager.DownloadTimeout > 0f && Time.realtimeSinceStartup - startTime > AssetManager.DownloadTimeout;
				}
				while (!www.isDone && !timedOut);

				if (!timedOut && string.IsNullOrEmpty(www.error))
				{
					Complete(www);
					www.Dispose();
					yield break;
				}

				Error = timedOut ? "timeout" : www.error;
				Debug.LogWarning(string.Format("AssetDownloader {0} attempt {1} failed for {2}: {3}", Id, attempt + 1, Url, Error));
				www.Dispose();
			}

			if (OnComplete != null)
			{
				OnComplete(this, true);
			}
		}

		private void Complete(WWW www)
		{
			switch (Mode)
			{
				case AssetDownloaderMode.LoadOnly:
					Data = www.text;
					break;
				case AssetDownloaderMode.ByteArray:
					Data = www.bytes;
					break;
				case AssetDownloaderMode.CacheOnly:
				case AssetDownloaderMode.CacheAndLoad:
					string path = AssetManager.GetCachePath(Id);
					Directory.CreateDirectory(Path.GetDirectoryName(path));
					File.WriteAllBytes(path, www.bytes);
					if (Mode == AssetDownloaderMode.CacheAndLoad)
					{
						Data = www.bytes;
					}
					break;
			}

			if (OnComplete != null)
			{
				OnComplete(this, false);
			}
		}
	}
}
