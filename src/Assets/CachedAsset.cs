namespace Pellabex.Assets
{
	/// <summary>
	/// An asset kept on the device: its id, the version it was downloaded at and its file.
	/// </summary>
	public class CachedAsset
	{
		public string id;
		public int version;
		public string path;

		public CachedAsset(string id, int version, string path)
		{
			this.id = id;
			this.version = version;
			this.path = path;
		}
	}
}
