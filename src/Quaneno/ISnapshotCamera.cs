namespace Pellabex.Quaneno
{
	/// <summary>
	/// Snapshot camera contract: create a snapshot, or clear it.
	/// </summary>
	public interface ISnapshotCamera
	{
		void CreateSnapshot ();
		void ClearSnapshot ();
	}
}
