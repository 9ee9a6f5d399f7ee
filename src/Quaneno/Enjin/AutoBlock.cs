/*
 * Picks defensive moves while active: it answers an opponent's close-range attack or an incoming
 * projectile with a block at the matching height, and otherwise hands control to the fallback
 * tactic. Each hit the fighter blocks drains the tactic's remaining time through the impact
 * handler. Once that time is worn down, it is pinned at 1, the tactic is disabled and an alert is
 * raised. Initialize must run before GetMove, because it prepares the fallback and subscribes the
 * handler that FinalizeAll removes.
 */
namespace Pellabex.Quaneno.Enjin
{
	public class AutoBlock : TimedPassiveTactic
	{
		private Tactic fallbackTactic;
		private int disabledTime;
		public AutoBlock(string id,
										string label,
										int requiredEnergy,
										Tactic fallbackTactic,
										int time,
						                bool selectable,
						                bool special, int specialCost)
										: base(id, label, requiredEnergy, time, selectable, special, specialCost)
		{
			this.fallbackTactic = fallbackTactic;
		}

		public override void Initialize(Fighter fighter, Fight fight)
		{
			base.Initialize(fighter, fight);
			fallbackTactic.Initialize(fighter, fight);

			disabledTime = 0;
			fighter.OnImpactReceived += Fighter_OnImpactReceived;
		}

		/// <summary>
		/// Only blocked hits taken while not disabled cost time, at a fifth of the hit's base
		/// damage; a base damage of 50 takes 10 off.
		/// </summary>
		void Fighter_OnImpactReceived(Fighter fighter, Impact impact, int damage, bool blocked, int freezeFrames, bool electrified)
		{
			if (disabledTime <= 0 && blocked)
				DecreaseTime(impact.ev.baseDamage/5);
		}

		/// <summary>
		/// Time never drops below 1; reaching it sets disabledTime to 300, which stops both the
		/// drain and the melee-blocking branch of GetMove.
		/// </summary>
		private void DecreaseTime(int amount)
		{
			time-=amount;
            if (time <= 1)
            {
                time=1;
                disabledTime = 300;
				SetAlert(true);
            }
		}

		private void IncreaseTime(int amount)
		{
			time+=amount;
            if (time>this.TotalTime)
            {
                time=TotalTime;
            }
		}

		public override string GetMove()
		{
			MoveTacticInfo opponentMove = TacticManager.GetTacticInfo(fighter.Opponent.CurrentMove.id, Level);

			// Blocks only while the opponent's current hand-to-hand move has not yet passed its
			// last impact frame.
			if (disabledTime <= 0 && opponentMove != null && opponentMove.IsHandToHandHit && fighter.Opponent.CurrentMoveFrame < opponentMove.LastImpactFrame)
			{
				// A low attack first makes a standing fighter crouch, and a high one makes a
				// crouched fighter stand; the block comes on a later call, once the stance
				// matches.
				if (opponentMove.CrouchHeightAttack)
				{
					if (fighter.IsStanding)
					{
						return "crouch";
					}						
				}
				else
				{
					if (!fighter.IsStanding)
					{
						return "stand";
					}
				}
				
				if (fighter.IsStanding)
				{
					return "block";
				}
				else
				{
					return "crouch_block";
				}
			}
			else if (fight.ProjectileWillImpact(fighter, 200))
			{
				if (fighter.IsStanding)
				{
					return "block";
				}
				else
				{
					return "crouch_block";
				}
			}

			return fallbackTactic.GetMove();
		}

		public override void FinalizeAll()
		{
			base.FinalizeAll();
			fighter.OnImpactReceived -= Fighter_OnImpactReceived;
		}
	}
}
