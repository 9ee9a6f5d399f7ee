/*
 * Projectile event adding bot damage and a projectile speed multiplier.
 */
namespace Pellabex.Quaneno.Enjin
{
	public class MoveEventPulse : MoveEventFire
	{
		public int botDamage;
		public float projectileSpeedMultiplier;
	}
}
