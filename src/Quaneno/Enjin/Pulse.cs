/*
 * Projectile that keeps a list of the fighters it has already been applied to, so callers can use
 * IsFighterDone and AddFighter to handle each fighter once. It also keeps its event typed as
 * MoveEventPulse.
 */
using System;
using System.Collections.Generic;

namespace Pellabex.Quaneno.Enjin
{
	public class Pulse : Projectile
	{
		private List<Fighter> fighters;
		public MoveEventPulse evPulse;
		public Pulse(Fight fight,
						Fighter fighter,
						MoveEventPulse ev,
                        Tactic tactic,
                        bool special)
						: base(fight, fighter, ev, tactic, special)
		{
			evPulse = ev;
			fighters = new List<Fighter>();
		}

		public bool IsFighterDone(Fighter fighter)
		{
			return fighters.Contains(fighter);
		}

		public void AddFighter(Fighter fighter)
		{
			fighters.Add(fighter);
		}
	}
}
