namespace Pellabex.Quaneno.Enjin
{
	/// <summary>
	/// A live hit in the fight, made by a fighter's impact event. It is active for the event's
	/// duration and its volume follows the fighter.
	/// </summary>
	public class Impact
	{
		public Fighter fighter;
		public MoveEventImpact ev;
		public Tactic tactic;
		public bool special;
		/// <summary>
		/// Frames left plus one: the fight solves an impact only while life is above 1, so it acts
		/// on exactly duration frames.
		/// </summary>
		public int life;
		public float damageMultiplier;
		public float radius;
		public float height;

		public Impact(Fighter fighter, MoveEventImpact ev, Tactic tactic, bool special)
		{
			this.fighter = fighter;
			this.ev = ev;
			this.tactic = tactic;
			this.special = special;
			life = ev.duration + 1;
			MoveEventFire fire = ev as MoveEventFire;
			damageMultiplier = fire != null ? fire.damageMultiplier : 1f;
			// The side-view area becomes an upright cylinder: its width is the diameter, its
			// bottom the base.
			radius = ev.area.Width() / 2f;
			height = ev.area.Height();
		}

		public virtual Cylinder GetVolume()
		{
			return fighter.TransformCylinder(new Cylinder(new Point3D(ev.area.Center().x, ev.area.b, 0f), radius, height));
		}

		/// <summary>
		/// A growing projectile gains growSpeed in radius and height each frame, as its virtual copy
		/// does.
		/// </summary>
		public virtual void Update()
		{
			MoveEventFire fire = ev as MoveEventFire;
			if (fire != null && fire.growSpeed != 0)
			{
				radius += fire.growSpeed;
				height += fire.growSpeed;
			}
		}
	}
}
