/*
 * Plays a scripted chain of moves against the opponent. attackIds holds an intro move, then a walk
 * move, then the chain entries, each looked up as a MoveTacticInfo. GetMove returns one move name
 * per call: the intro once if the opponent starts beyond 300, then, for each entry, walking into
 * range, fixing posture, and firing when the opponent's state and height allow, which advances
 * attackIndex. GetVirtualMovement reads the same attackIndex to step the virtual fighter closer
 * while out of range. After the last entry fires, will_finish puts off Finish until the next call
 * so that entry's move is still returned.
 */
using UnityEngine;

namespace Pellabex.Quaneno.Enjin
{
	public class MoveAndAttack: Tactic
	{
		private MoveTacticInfo[] attacks;
		private int attackIndex;
		private bool forceAttack;
		private string intro_move;
		private string walk_move;
		private bool move_start;
		private bool will_finish;
		private bool threatening;

		public MoveAndAttack(string id, string label, string[] attackIds, int requiredEnergy, bool selectable, bool special, int specialCost) : base(id, label, requiredEnergy, selectable, special, specialCost)
		{
			// Needs at least two ids. Entries from index 2 map to attacks[i - 2], so five ids give
			// a chain of three.
			this.attacks = new MoveTacticInfo[attackIds.Length - 2];
			this.intro_move = attackIds[0];
			this.walk_move = attackIds[1];
			this.threatening = false;
			for (int i = 2; i < attackIds.Length; i++) {
				// Each entry is resolved once here, using the tactic's Level at construction time.
				this.attacks[i - 2] = TacticManager.GetTacticInfo(attackIds[i], this.Level);
			}
		}

		public override void Initialize (Fighter fighter, Fight fight)
		{
			base.Initialize (fighter, fight);
			this.attackIndex = 0;
			this.forceAttack = false;
			this.move_start = true;
			this.will_finish = false;
		}

		public bool IsThreatening()
		{
			return this.threatening;
		}

		public override string GetMove ()
		{
			if (this.will_finish) {
				this.Finish(true);
			}
			if (this.finished) {
				return "stand";
			}
			float opponentDistance = this.fighter.Opponent.AttackDistanceFrom(this.fighter);
			// This is the opponent's volume. Its top (origin.y + height) is compared with each
			// attack's MinImpactHeight below.
			Cylinder fighterVolume = this.fighter.Opponent.GetVolume();

			if (this.move_start) {
				this.move_start = false;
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

			// Non-attack entries are played at once, with no range or posture check.
			if (!currentAttackInfo.IsAttack) {
				this.attackIndex ++;
				return currentAttackInfo.move.id;
			}
			
			// The fighter walks while farther than the attack's reach minus 10, so a
			// MaxAttackDistance of 120 keeps it walking until within 110. threatening is set while
			// walking in and cleared once in range.
			if (opponentDistance > currentAttackInfo.MaxAttackDistance - 10 && !this.forceAttack) {
				if (!this.fighter.IsStanding) {
					return "stand";
				}
				this.threatening = true;
				return this.walk_move;
			}

			this.threatening = false;

			MoveLevel currentLevel = currentAttackInfo.move.GetLevel(this.Level);
			// Crouching takes one call. forceAttack lets the next call skip the range and posture
			// checks, so the attack fires from the crouch.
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
				
				if (currentAttackInfo.MinImpactHeight <= (fighterVolume.origin.y + fighterVolume.height) && this.fighter.Opponent.State != FighterState.Wakeup) {
					this.forceAttack = false;
					this.attackIndex ++;
					// attackIndex was just incremented; once it reaches the length the move is
					// still returned and the finish is deferred to the next call.
					if (this.attackIndex < this.attacks.Length) {
						return currentAttackInfo.move.id;
					} else {
						this.will_finish = true;
						return currentAttackInfo.move.id;
					}
				}
			}

			// Any unmet condition returns stand and clears forceAttack, so the same entry is tried
			// again on the next call.
			this.forceAttack = false;
			return "stand";
		}

		private Point2D GetCloserMove()
		{
			// Steps 4 units along x toward the opponent's virtual position; equal x gives -4.
			if (this.fighter.Opponent.virtualFighter.position.x > this.fighter.virtualFighter.position.x) {
				return new Point2D(4, 0);
			} else {
				return new Point2D(-4, 0);
			}
		}

		public override Point2D GetVirtualMovement ()
		{
			if (this.finished) {
				return base.GetVirtualMovement();
			}
			
			float opponentDistance = this.fighter.Opponent.VirtualAttackDistanceFrom(this.fighter);
			MoveTacticInfo currentAttackInfo = null;
			if (this.attackIndex < this.attacks.Length) {
				currentAttackInfo = this.attacks[this.attackIndex];
			}
			// Mirrors GetMove's walk condition using virtual distance; otherwise the base class
			// gives no movement.
			if (currentAttackInfo != null && currentAttackInfo.IsAttack && opponentDistance > currentAttackInfo.MaxAttackDistance - 10 && this.fighter.IsStanding) {
				return this.GetCloserMove();
			}

			return base.GetVirtualMovement();
		}
	}
}
