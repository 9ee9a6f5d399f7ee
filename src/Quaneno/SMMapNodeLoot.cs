/*
 * Describes one loot entry with a tactic and its xp amount, an equipment and its xp amount, and a
 * dye, all read through get-only properties.
 */
using UnityEngine;

namespace Pellabex.Quaneno
{
    public class SMMapNodeLoot : IStaticModel
    {
        protected string id;
        protected SMTactic tactic;
        protected int tacticXp;
        protected SMEquipment equipment;
        protected int equipmentXp;
        protected SMDye dye;

        public string Id => id;
        public SMTactic Tactic => tactic;
        public int TacticXp => tacticXp;
        public SMEquipment Equipment => equipment;
        public int EquipmentXp => equipmentXp;
        public SMDye Dye => dye;
    }
}
