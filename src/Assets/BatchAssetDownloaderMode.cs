/*
 * Chooses whether a batch of asset downloads runs in parallel or serially.
 */
namespace Pellabex.Assets
{
	public enum BatchAssetDownloaderMode
	{
		Parallel,
		Serial
	}
}
