namespace Pellabex.Quaneno
{
	/// <summary>
	/// Pooled VFX objects provide a reset hook for the fight effect pool.
	/// </summary>
	public interface IVfxPooledObject
	{
		void ResetForFightEffectPool();
	}
}
