/*
 * Names four downloader modes: cache only, load only, both, or a byte array.
 */
namespace Pellabex.Assets
{
	public enum AssetDownloaderMode
	{
		CacheOnly,
		LoadOnly,
		CacheAndLoad,
		ByteArray
	}
}
