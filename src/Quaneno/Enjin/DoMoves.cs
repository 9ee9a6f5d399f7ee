/*
 * Plays the listed moves in order, one per GetMove call, and finishes once the last one has been
 * returned.
 */
namespace Pellabex.Quaneno.Enjin
{
	public class DoMoves : Tactic
	{
		private MoveTacticInfo[] moveInfo;
        private int moveIndex;
		
		public DoMoves(string id, string label, string[] moveIds, int requiredEnergy, bool selectable, bool special, int specialCost) :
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
		}
		
		public override string GetMove()
		{
           if (finished)
              return "stand";
                        
           Move move = moveInfo[moveIndex].move;
            
            MoveLevel moveLevel = move.GetLevel(Level);
            // If a move must start crouched or standing, the fighter is first sent to "crouch" or
            // "stand" without advancing the index, so the same move is tried again on the next
            // call; with three moves, the third is returned on the call that finishes the tactic.
            if (moveLevel.fromStates == FighterState.Crouched && fighter.IsStanding)
                return "crouch";
            else if (moveLevel.fromStates == FighterState.Standing && !fighter.IsStanding)
                return "stand";

           moveIndex++;
            
           if (moveIndex >= moveInfo.Length)
               Finish(true);
           
			return move.id;
		}
	}
}
