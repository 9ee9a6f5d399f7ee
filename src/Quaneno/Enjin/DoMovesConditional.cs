/*
 * Plays a combo whose last two listed moves are alternative endings. The leading moves run in
 * order, then the opponent's reaction to an impact or projectile from this tactic picks which
 * ending to play. Both handlers listen on the opponent, cancel the fighter's current move and
 * allow updates in the air, so the chosen ending starts at once. If no ending is picked, the
 * tactic stands and finishes once the leading moves are done.
 */
namespace Pellabex.Quaneno.Enjin
{
	public class DoMovesConditional : Tactic
	{
		private MoveTacticInfo[] moveInfo;
        private int moveIndex;
        private bool followUpSelected;
		
		public DoMovesConditional(string id, string label, string[] moveIds, int requiredEnergy, bool selectable, bool special, int specialCost) :
			base(id, label, requiredEnergy, selectable, special, specialCost)
		{
			moveInfo = new MoveTacticInfo[moveIds.Length];
			for (int i=0; i < moveIds.Length; i++)
			{
				moveInfo[i] = TacticManager.GetTacticInfo(moveIds[i], Level);
			}
		}
		
		public override void Initialize(Fighter fighter, Fight fight)
		{
			base.Initialize(fighter, fight);
            
            moveIndex = 0;
            followUpSelected = false;

            fighter.Opponent.OnImpactReceived += Opponent_OnImpactReceived;
			fighter.Opponent.OnReflectActivated += Opponent_OnReflectActivated;
		}

		void Opponent_OnReflectActivated (Fighter fighter, Point3D position, Projectile projectile)
		{
			if (projectile != null && projectile.tactic == this)
            {
                // A reflected projectile from this tactic picks the second-to-last move, the same
                // ending as a blocked hit.
                moveIndex = moveInfo.Length - 2;
                followUpSelected = true;
				if (this.fighter.tacticRunner != null)
					this.fighter.tacticRunner.StopBlocking();
                this.fighter.CancelMove();
				this.fighter.UpdateOnAir = true;
            }
		}

		void Opponent_OnImpactReceived (Fighter fighter, Impact impact, int damage, bool blocked, int freezeFrames, bool electrified)
		{
			if (impact == null || impact.tactic != this)
				return;

			// With four ids, moves 0 and 1 lead; a blocked or zero-damage hit picks index 2, and a
			// damaging hit picks index 3.
			if (blocked || damage == 0)
			{
				moveIndex = moveInfo.Length - 2;
			}
			else
			{
				moveIndex = moveInfo.Length - 1;
			}
			followUpSelected = true;

			if (this.fighter.tacticRunner != null)
				this.fighter.tacticRunner.StopBlocking();
			this.fighter.CancelMove();
			this.fighter.UpdateOnAir = true;
		}
		
		public override string GetMove()
		{
           if (finished)
              return "stand";

           // Reaching the ending slots with nothing picked ends the tactic here, so an ending is
           // played only when a handler has chosen one.
           if (moveIndex >= moveInfo.Length - 2 && !followUpSelected)
           {
              Finish(true);
              return "stand";
           }
                        
           Move move = moveInfo[moveIndex].move;
            
			MoveLevel moveLevel = move.GetLevel(Level);
			if (moveLevel.fromStates == FighterState.Crouched && fighter.IsStanding)
				return "crouch";
			else if (moveLevel.fromStates == FighterState.Standing && !fighter.IsStanding)
				return "stand";

			moveIndex++;

			// Finishes as the follow-up move, which only the impact and reflect handlers
			// select, is returned.
			if (followUpSelected)
			   Finish(true);
           
			return move.id;
		}

		public override void FinalizeAll()
		{
			base.FinalizeAll();
			if (fighter != null && fighter.Opponent != null)
			{
				fighter.Opponent.OnImpactReceived -= Opponent_OnImpactReceived;
				fighter.Opponent.OnReflectActivated -= Opponent_OnReflectActivated;
			}
        }
	}
}
