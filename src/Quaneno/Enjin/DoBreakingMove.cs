/*
 * Performs a breaking move. When the fighter is knocked down, it returns the first listed move and
 * finishes. Otherwise it steps forward twice and then plays the second listed move through an
 * inner MoveAndAttack.
 */
namespace Pellabex.Quaneno.Enjin
{
	public class DoBreakingMove : Tactic
	{
		private MoveTacticInfo[] moveInfo;
		private MoveAndAttack standTactic;
		
		public DoBreakingMove(string id, string label, string[] moveIds, int requiredEnergy, bool selectable, bool special, int specialCost) :
			base(id, label, requiredEnergy, selectable, special, specialCost)
		{
			moveInfo = new MoveTacticInfo[moveIds.Length];
			for (int i=0; i < moveIds.Length; i++)
			{
				moveInfo[i] = TacticManager.GetTacticInfo(moveIds[i], Level);
			}

			// moveIds needs at least two entries. The inner tactic's finish is passed on as this
			// tactic's finish, with the same completion flag.
			standTactic = new MoveAndAttack(string.Empty, string.Empty, new string[]{"move_forward", "move_forward", moveInfo[1].move.id}, 0, false, false, 0);
			standTactic.OnTacticFinished += StandTactic_OnTacticFinished;
		}

		void StandTactic_OnTacticFinished (Tactic tactic, bool complete)
		{
			Finish(complete);
		}
		
		public override void Initialize(Fighter fighter, Fight fight)
		{
			base.Initialize(fighter, fight);
			standTactic.Initialize(fighter, fight);
		}
		
		public override string GetMove()
		{
			if (finished)
				return "stand";
			
			if (fighter.KnockedDown)
			{
				Finish(true);
				return moveInfo[0].move.id;
			}
			
			return standTactic.GetMove();
		}
	}
}
