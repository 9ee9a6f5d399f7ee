/*
 * Timed tactic that TacticRunner.AddTactic holds in its single passive slot, below active tactics.
 */
namespace Pellabex.Quaneno.Enjin
{
    public class TimedPassiveTactic : TimedTactic
    {
        public TimedPassiveTactic(string id, string label, int requiredEnergy, int time, bool selectable, bool special, int specialCost) : base(id, label, requiredEnergy, time, selectable, special, specialCost)
        {
        }
    }
}
