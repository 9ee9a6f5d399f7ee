/*
 * Runs an attack chain like MoveAndAttack, but branches on how its own hit lands. attackIds holds
 * an intro, a walk move and the entries, and the last two entries are follow-ups. Initialize
 * subscribes to the opponent's OnImpactReceived. When an impact from this tactic lands, the
 * handler cancels the current move and jumps attackIndex to one of the follow-ups, which GetMove
 * then plays on later calls. FinalizeAll, which Finish runs, removes the handler.
 */
using UnityEngine;

namespace Pellabex.Quaneno.Enjin
{
	public class MoveAndAttackConditional: Tactic
	{
		private MoveTacticInfo[] attacks;
		private int attackIndex;
		private bool forceAttack;
		private string intro_move;
		private string walk_move;
		private bool moveStart;

		public MoveAndAttackConditional(string id, string label, string[] attackIds, int requiredEnergy, bool selectable, bool special, int specialCost) : base(id, label, requiredEnergy, selectable, special, specialCost)
		{
			this.attacks = new MoveTacticInfo[attackIds.Length - 2];
			this.intro_move = attackIds[0];
			this.walk_move = attackIds[1];
			for (int i = 2; i < attackIds.Length; i++) {
				this.attacks[i - 2] = TacticManager.GetTacticInfo(attackIds[i], this.Level);
			}
		}

		public override void Initialize (Fighter fighter, Fight fight)
		{
			base.Initialize (fighter, fight);
			this.attackIndex = 0;
			this.forceAttack = false;
			this.moveStart = true;
			this.fighter.Opponent.OnImpactReceived += new Fighter.ImpactReceivedEventHandler(Opponent_OnImpactReceived);
		}
		
		void Opponent_OnImpactReceived (Fighter fighter, Impact impact, int damage, bool blocked, int freezeFrames, bool electrified)
		{
			// Impacts from any other tactic leave the chain unchanged.
			if (impact.tactic != this) {
				return;
			}
			if (blocked || damage == 0) {
				// With five entries, a blocked or zero-damage impact jumps to index 3 and a
				// damaging one jumps to index 4.
				this.attackIndex = this.attacks.Length - 2;
			} else {
				this.attackIndex = this.attacks.Length - 1;
			}
			// Guarding is dropped and the current move cancelled so the follow-up can start at
			// once.
			if (this.fighter.tacticRunner != null) {
				this.fighter.tacticRunner.StopBlocking();
			}
			this.fighter.CancelMove();
			this.fighter.UpdateOnAir = true;
		}

		public override string GetMove ()
		{
			if (this.finished) {
				return "stand";
			}
			float opponentDistance = this.fighter.Opponent.AttackDistanceFrom(this.fighter);
			Cylinder fighterVolume = this.fighter.Opponent.GetVolume();

			if (this.moveStart) {
				this.moveStart = false;
				if (opponentDistance > 300) {
					return this.intro_move;
				}
			}

			MoveTacticInfo currentAttackInfo = null;
			if (this.attackIndex < this.attacks.Length) {
				currentAttackInfo = this.attacks[this.attackIndex];
			}
			if (currentAttackInfo == null) {
				this.Finish(false);
				return "stand";
			}

			if (!currentAttackInfo.IsAttack) {
				this.attackIndex ++;
				// A non-attack entry that moves the index into the last two slots ends the tactic;
				// with five entries that means reaching index 3.
				if (this.attackIndex >= this.attacks.Length - 2) {
					this.Finish(true);
				}
				return currentAttackInfo.move.id;
			}

			if (opponentDistance > currentAttackInfo.MaxAttackDistance - 10 && !this.forceAttack) {
				if (!this.fighter.IsStanding) {
					return "stand";
				}
				return this.walk_move;
			}

			MoveLevel currentLevel = currentAttackInfo.move.GetLevel(this.Level);
			if (currentLevel.fromStates == FighterState.Crouched && this.fighter.IsStanding && !this.forceAttack) {
				this.forceAttack = true;
				return "crouch";
			}
			if (currentLevel.fromStates == FighterState.Standing && !this.fighter.IsStanding && !this.forceAttack) {
				return "stand";
			}

			if (this.fighter.Opponent.DeadCertified) {
				this.Finish(false);
				return "stand";
			}
			
			if (currentLevel.requireOpponentState == FighterState.None || currentLevel.requireOpponentState == this.fighter.Opponent.State) {
				if (currentAttackInfo.MinImpactHeight <= (fighterVolume.height + fighterVolume.origin.y) && this.fighter.Opponent.State != FighterState.Wakeup) {
					this.forceAttack = false;
					this.attackIndex ++;
					// The final entry finishes the tactic at once, but its move is still returned
					// for this call.
					if (this.attackIndex == this.attacks.Length) {
						this.Finish(true);
					}
					return currentAttackInfo.move.id;
				}
			}

			this.forceAttack = false;
			return "stand";
		}

		public override void FinalizeAll ()
		{
			base.FinalizeAll();
			// fighter stays null until Initialize has run, so this check covers a tactic that was
			// never initialized.
			if (this.fighter != null && this.fighter.Opponent != null) {
				this.fighter.Opponent.OnImpactReceived -= Opponent_OnImpactReceived;
			}
		}
	}
}
