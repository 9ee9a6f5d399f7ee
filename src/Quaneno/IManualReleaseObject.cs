namespace Pellabex.Quaneno
{
	/// <summary>
	/// This must be implemented by VFX game objects that must be stopped manually
	/// on specific events triggered by the Fight Scene.
	/// </summary>

	public interface IManualReleaseObject
	{
		void Stop();

		/// <summary>
		/// These flags tell the fight scene which events should trigger Stop on this object.
		/// </summary>
		bool StopOnMoveChange { get; }
		bool StopOnImpact { get; }
	}
}
