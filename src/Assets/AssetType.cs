/*
 * Kinds of asset content, with None as the zero default value.
 */
namespace Pellabex.Assets
{
	public enum AssetType
	{
		None,
		Text,
		Image,
		Audio,
		AssetBundle
	}
}
