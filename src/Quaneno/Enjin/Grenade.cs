namespace Pellabex.Quaneno.Enjin
{
	/// <summary>
	/// A thrown projectile that arms when it lands and, if nothing was hit, goes off fuseTime
	/// frames later.
	/// </summary>
	public class Grenade : Projectile
	{
		public event Fight.GrenadeExplodeEventHandler OnGrenadeExplode;
		public event Fight.GrenadeArmedEventHandler OnGrenadeArmed;

		private MoveEventGrenade grenadeEvent;
		private bool armed;
		private int fuse;

		public Grenade(Fight fight, Fighter fighter, MoveEventGrenade ev, Tactic tactic, bool special)
			: base(fight, fighter, ev, tactic, special)
		{
			grenadeEvent = ev;
		}

		public override void Update()
		{
			base.Update();

			if (!armed)
			{
				// Projectile.Update puts a projectile touching the floor at half its height.
				if (position.y <= height / 2)
				{
					armed = true;
					fuse = grenadeEvent.fuseTime;
					if (OnGrenadeArmed != null)
					{
						OnGrenadeArmed(this);
					}
				}
			}
			else
			{
				fuse--;
				if (fuse <= 0)
				{
					life = 0;
					if (OnGrenadeExplode != null)
					{
						OnGrenadeExplode(this);
					}
				}
			}
		}
	}
}
