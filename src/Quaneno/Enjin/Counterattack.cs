/*
 * Runs a waiting tactic until the fighter blocks a melee hit, then stuns the attacker and hands
 * control to a follow-up tactic. An unblocked hit ends it as failed, and when the follow-up
 * finishes it ends with the same result. During the switch the fighter's opponent is retargeted to
 * the attacker. For that reason the original opponent, saved in Initialize, is put back by
 * FinalizeAll.
 */
namespace Pellabex.Quaneno.Enjin
{
	public class Counterattack : TimedPassiveTactic
	{
		private Tactic preTactic;
		private Tactic postTactic;
		private bool runPostTactic;
		private Fighter opponent;
		
		public Counterattack(string id, string label, int requiredEnergy, Tactic preTactic, Tactic postTactic, int time, bool selectable, bool special, int specialCost)
			: base(id, label, requiredEnergy, time, selectable, special, specialCost)
		{
			this.preTactic = preTactic;
			this.postTactic = postTactic;
			this.runPostTactic = false;
		}
		
		public override void Initialize(Fighter fighter, Fight fight)
		{
			base.Initialize(fighter, fight);
			preTactic.Initialize(fighter, fight);
			postTactic.Initialize(fighter, fight);

			fighter.OnImpactReceived += Fighter_OnImpactReceived;
			postTactic.OnTacticFinished += PostTactic_OnTacticFinished;
			opponent = fighter.Opponent;
		}
		
		private void PostTactic_OnTacticFinished(Tactic tactic, bool complete)
		{
			Finish(complete);
		}
		
		public override bool ProcessSwipe(Side direction)
		{
			if (!finished)
			{
				if (runPostTactic)
					return postTactic.ProcessSwipe(direction);
				else
					return preTactic.ProcessSwipe(direction);
			}
			
			return false;
		}
		
		private void Fighter_OnImpactReceived(Fighter fighter, Impact impact, int damage, bool blocked, int freezeFrames, bool electrified)
		{
			if (!blocked)
			{
				Finish(false);
			}
			else
			{
				// A blocked projectile leaves the tactic waiting. A blocked melee hit retargets
				// the attacker, stops the fighter's block, clears the attacker's tactics, forces
				// it to stand and stuns it for 60, and only then switches to the follow-up.
				if (impact is Projectile == false)
				{
					fighter.Opponent = impact.fighter;
					fighter.tacticRunner.StopBlocking();
					fighter.Opponent.tacticRunner.ClearActiveTactics();
					fighter.Opponent.ForceMove("stand", 0);
					fighter.Opponent.Stun(60);
					
					runPostTactic = true;
				}
			}
		}
		
		public override bool Expired()
		{
			return finished;
		}
		
		public override string GetMove()
		{
			if (finished)
				return "stand";
			
			if (runPostTactic)
				return postTactic.GetMove();
			else
				return preTactic.GetMove();
		}

		public override void FinalizeAll()
		{
			base.FinalizeAll();
			fighter.OnImpactReceived -= Fighter_OnImpactReceived;
			postTactic.OnTacticFinished -= PostTactic_OnTacticFinished;
			fighter.Opponent = opponent;
		}
	}
}
