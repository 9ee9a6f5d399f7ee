/*
 * Timed tactic that TacticRunner.AddTactic holds in its single timed active slot, ranked above
 * passive tactics.
 */
namespace Pellabex.Quaneno.Enjin
{
    public class TimedActiveTactic : TimedTactic
    {
        public TimedActiveTactic(string id, string label, int requiredEnergy, int time, bool selectable, bool special, int specialCost) : base(id, label, requiredEnergy, time, selectable, special, specialCost)
        {
        }

        /// <summary>
        /// Keeps the base countdown; TimedMultipleAttack overrides this.
        /// </summary>
        public override void Update()
        {
            base.Update();
        }
    }
}
