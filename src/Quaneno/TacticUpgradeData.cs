/*
 * Records the before and after values of a tactic upgrade for tactic level, fighter xp and fighter
 * level. HasFighterLevelledUp compares only the fighter levels, so 4 to 5 gives true and 5 to 5
 * gives false.
 */
namespace Pellabex.Quaneno
{
    public class TacticUpgradeData
    {
        public string tacticId;

        public int previousTacticLevel;
        public int newTacticLevel;

        public int previousFighterXp;
        public int newFighterXp;

        public int previousFighterLevel;
        public int newFighterLevel;

        public bool HasFighterLevelledUp
        {
            get
            {
                return this.newFighterLevel > this.previousFighterLevel;
            }
        }
    }
}
