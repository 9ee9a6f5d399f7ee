namespace Pellabex.Quaneno.Enjin
{
	/// <summary>
	/// A shell fired by a mortar bot: it leaves the bot and falls on the spot where the target
	/// stood when it was fired, duration - 1 frames later. It goes off when it reaches the floor.
	/// </summary>
	public class Mortar : Projectile
	{
		public event Fight.MortarExplodeEventHandler OnMortarExplode;

		private int flightTime;
		private int flight;

		public Mortar(Fight fight, Fighter fighter, MoveEventMortar ev, MortarBot mortarBot, Tactic tactic, bool special)
			: base(fight, fighter, ev, tactic, special)
		{
			flightTime = ev.duration - 1;
			if (flightTime < 1)
			{
				flightTime = 1;
			}
			if (mortarBot != null && fighter.Opponent != null)
			{
				position = mortarBot.Position;
				// Update treats anything below half the height as the floor.
				if (position.y < height / 2)
				{
					position.y = height / 2;
				}
				lastPosition = position;
				Point3D target = fighter.Opponent.Position;
				target.y = height / 2;
				// Update adds gravity, then speed / 100, each frame; this speed reaches the
				// target after flightTime frames.
				speed.x = (target.x - position.x) * 100 / flightTime;
				speed.z = (target.z - position.z) * 100 / flightTime;
				speed.y = ((target.y - position.y) * 100 - ev.gravity * flightTime * (flightTime + 1) / 2) / flightTime;
				virtualProjectile.Reset();
			}
		}

		public override void Update()
		{
			base.Update();

			flight++;
			// Reaching the floor on the way down, or the end of the flight, sets it off.
			if (flight >= flightTime || (position.y <= height / 2 && lastPosition.y > position.y))
			{
				life = 0;
				if (OnMortarExplode != null)
				{
					OnMortarExplode(this);
				}
			}
		}
	}
}
