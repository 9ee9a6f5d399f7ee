/*
 * Data for a fired projectile, with its hit fields inherited from MoveEventImpact.
 */
namespace Pellabex.Quaneno.Enjin
{
	/// <summary>
	/// A projectile: where it leaves the fighter, its speed in hundredths per frame, and how it
	/// falls and grows.
	/// </summary>
	public class MoveEventFire : MoveEventImpact
	{
		public Point2D position;
		public Point2D speed;
		public float gravity;
		/// <summary>
		/// Impact.Update adds this to both the radius and height of the live impact each frame; 0
		/// keeps the size.
		/// </summary>
		public float growSpeed;
		/// <summary>
		/// Starting damage multiplier of the projectile.
		/// </summary>
		public float damageMultiplier = 1f;
		public string prefabId;
		public string vfx;
		/// <summary>
		/// Defaults to an empty string rather than null.
		/// </summary>
		public string reflectSoundEvent = string.Empty;
		public bool catcheable;
		public Side hand;

		/// <summary>
		/// Leaves every field at its declared default, such as damageMultiplier 1.
		/// </summary>
		public MoveEventFire()
		{
		}

		/// <summary>
		/// Fields not passed keep their defaults: blockable stays true, pauseTime -1 (the fight's
		/// default), blockAdvantage 0, and vfx, hand and reflectSoundEvent unset or empty.
		/// </summary>
		public MoveEventFire(Point2D position, Point2D speed, float gravity, Rectangle area, int baseDamage, string prefabId, bool catcheable, bool unbalancing, int hitGain, int blockGain, int startTime, int duration, Point2D hitKnockback, int specialHitGain, int specialBlockGain, int pauseTime, int stunTime, int hitAdvantage, float damageMultiplier, bool resetTacticQueue, float growSpeed)
		{
			this.position = position;
			this.speed = speed;
			this.gravity = gravity;
			this.area = area;
			this.baseDamage = baseDamage;
			this.prefabId = prefabId;
			this.catcheable = catcheable;
			this.unbalancing = unbalancing;
			this.hitGain = hitGain;
			this.blockGain = blockGain;
			this.startTime = startTime;
			this.duration = duration;
			this.hitKnockback = hitKnockback;
			this.specialHitGain = specialHitGain;
			this.specialBlockGain = specialBlockGain;
			this.pauseTime = pauseTime;
			this.stunTime = stunTime;
			this.hitAdvantage = hitAdvantage;
			this.damageMultiplier = damageMultiplier;
			this.resetTacticQueue = resetTacticQueue;
			this.growSpeed = growSpeed;
		}
	}
}
