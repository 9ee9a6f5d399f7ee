/*
 * Runs a catch sequence under the id "catch". The first GetMove call after Initialize returns the
 * grab move. Later calls roll while the opponent is more than 200 away, standing up first if
 * needed. The first standing call within 200 finishes the tactic and returns the slam move.
 */
using UnityEngine;

namespace Pellabex.Quaneno.Enjin
{
	public class SmashProjectile: Tactic
	{
		private const string GRAB_MOVE = "catch_grab";
		private const string ROLL_MOVE = "catch_roll";
		private const string SLAM_MOVE = "catch_slam";

		public SmashProjectile(): base("catch", string.Empty, 0, false, false, 0)
		{
		}

		private bool grabMoveDone;
		public override void Initialize (Fighter fighter, Fight fight)
		{
			base.Initialize (fighter, fight);
			this.grabMoveDone = false;
		}

		public override string GetMove ()
		{
			if (this.finished) {
				return "stand";
			}

			if (!this.grabMoveDone) {
				this.grabMoveDone = true;
				return GRAB_MOVE;
			}

			float opponentDistance = this.fighter.Opponent.AttackDistanceFrom(this.fighter);
			if (opponentDistance > 200) {
				if (!this.fighter.IsStanding) {
					return "stand";
				}
				return ROLL_MOVE;
			}
			if (!this.fighter.IsStanding) {
				return "stand";
			}
			this.Finish(true);
			return SLAM_MOVE;
		}
	}
}
