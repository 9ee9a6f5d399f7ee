/*
 * Decides whether an asset bundle can be loaded from the local cache or must be downloaded, and
 * reports the outcome through static events. PrepareAssetBundle returns false with a warning when
 * the bundle cannot be processed. It returns true once a cache load or download has started. The
 * final result then arrives through OnAssetBundlePrepared, raised either from the cache loader's
 * callback or from the downloader's completion handler. Download progress is forwarded through
 * OnAssetBundleLoadProgress.
 */
using Pellabex.Assets;
using Pellabex.Utils;
using UnityEngine;

namespace Pellabex.Quaneno
{
    public class AssetBundleManager
    {
        public delegate void OnAssetBundleLoadProgressHandler(string id, int progressPercentage, long bytesReceived, long totalBytesToReceive);
        public static event OnAssetBundleLoadProgressHandler OnAssetBundleLoadProgress;

        public delegate void OnAssetBundlePreparedHandler(string id, bool success);
        public static event OnAssetBundlePreparedHandler OnAssetBundlePrepared;

        public static bool PrepareAssetBundle(SMAssetBundle bundle)
        {
            string id = bundle.Id;

            if (!bundle.Active)
            {
                Debug.LogWarning(string.Format("AssetBundleManager.PrepareAssetBundle trying to process an inactive asset bundle with id {0}", id));
                return false;
            }

            if (AssetManager.IsAssetLoaded(id))
            {
                Debug.LogWarning(string.Format("AssetBundleManager.PrepareAssetBundle trying to process an already loaded asset bundle with id {0}", id));
                return false;
            }

            int clientVersion = ConfigManager.adminModel.version;
            // Both bounds are inclusive: with MinClientVersion 3 and MaxClientVersion 5, client
            // versions 3 through 5 pass.
            if (clientVersion < bundle.MinClientVersion || clientVersion > bundle.MaxClientVersion)
            {
                Debug.LogWarning(string.Format("AssetBundleManager.PrepareAssetBundle trying to process an asset bundle with id {0} but client version does not match requirements", id));
                return false;
            }

            if (AssetManager.IsAssetCached(id))
            {
                CachedAsset cachedAsset = AssetManager.GetCachedAsset(id);
                // The iOS version number is used on iPhone players and the Android one on every
                // other platform; DownloadAssetBundle makes the same choice.
                int platformFilenameVersion = Application.platform == RuntimePlatform.IPhonePlayer ? bundle.VersionIOS : bundle.VersionAndroid;

                // A cached copy at least as new as the bundle is loaded directly. With bundle
                // version 4, a cached version 4 or 5 is loaded, while a cached 3 is deleted and
                // downloaded again.
                if (platformFilenameVersion <= cachedAsset.version)
                {
                    AssetManager.LoadAsset(id, OnAssetBundleLoaded);
                }
                else
                {
                    Debug.LogWarning(string.Format("AssetBundleManager.PrepareAssetBundle deleting deprecated asset with id {0} : {1}, bundle version {2}, cached version {3}", id, bundle.Id, platformFilenameVersion, cachedAsset.version));
                    AssetManager.DeleteCachedAsset(id);
                    DownloadAssetBundle(bundle);
                }
            }
            else
            {
                DownloadAssetBundle(bundle);
            }

            return true;
        }

        private static void OnAssetBundleLoaded(string id, bool success)
        {
            if (OnAssetBundlePrepared != null)
                OnAssetBundlePrepared(id, success);
        }

        private static void DownloadAssetBundle(SMAssetBundle bundle)
        {
            string platformCode = PlatformUtils.GetCurrentRuntimePlatformCode();
            string downloadUrl;

            int platformFilenameVersion = Application.platform == RuntimePlatform.IPhonePlayer ? bundle.VersionIOS : bundle.VersionAndroid;

            string staticBaseUri = ConfigManager.GetConfig<string>("static_base_uri");
            string assetBundlePath = ConfigManager.GetConfig<string>("asset_bundle_path");
            // The joined base URI and path form a format string that receives the platform code,
            // bundle id and version as {0}, {1} and {2}.
            downloadUrl = string.Format(string.Format("{0}{1}", staticBaseUri, assetBundlePath), platformCode, bundle.Id, platformFilenameVersion);

            AssetDownloader downloader = AssetManager.DownloadAsset(bundle.Id, downloadUrl, true, true, platformFilenameVersion);
            downloader.OnProgress += AssetDownloaderOnProgress;
            downloader.OnComplete += AssetDownloaderOnComplete;
        }

        private static void AssetDownloaderOnProgress(AssetDownloader source, int progressPercentage, long bytesReceived, long totalBytesToReceive)
        {
            if (OnAssetBundleLoadProgress != null)
                OnAssetBundleLoadProgress.Invoke(source.Id, progressPercentage, bytesReceived, totalBytesToReceive);
        }

        private static void AssetDownloaderOnComplete(AssetDownloader source, bool failed)
        {
            // Both handlers are removed on completion so the finished downloader no longer calls
            // into this class.
            source.OnProgress -= AssetDownloaderOnProgress;
            source.OnComplete -= AssetDownloaderOnComplete;

            // The downloader reports failure, so the flag is inverted to match the success
            // argument of the prepared event.
            if (OnAssetBundlePrepared != null)
                OnAssetBundlePrepared(source.Id, !failed);
        }
    }
}
