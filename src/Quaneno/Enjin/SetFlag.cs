/*
 * A timed tactic that carries a flag name. On Initialize, any flag other than "electrify" or
 * "reflect" forces the fighter into the first move listed in this tactic's parameters, at the
 * fighter's level for this id. If no moves are listed, nothing is forced.
 */
using UnityEngine;

namespace Pellabex.Quaneno.Enjin
{
	public class SetFlag: TimedTactic
	{
		public SetFlag(string id, string label, string flag, int requiredEnergy, int time, bool selectable, bool special, int specialCost) : base(id, label, requiredEnergy, time, selectable, special, specialCost)
		{
			this.Flag = flag;
		}

		public string Flag {
			get;
			private set;
		}

		public override void Initialize (Fighter fighter, Fight fight)
		{
			base.Initialize (fighter, fight);
			switch (this.Flag) {
			case "electrify":
			case "reflect":
				break;
			default: {
					int level = fighter.GetLevelForTactic(this.Id);
					SMTacticParameters sm = TacticManager.GetTacticParameters(this.Id, level);

					if (sm.Moves != null && sm.Moves.Length > 0)
					{
						fighter.ForceMove(sm.Moves[0].Id, level);
					}
					break;
				}
			}
		}
	}
}
