/*
 * Holds the numbers for one tactic at one level: energy and special costs, duration, moves, and
 * damage, health, stun and charge values, with a reference back to its SMTactic. TacticCard reads
 * EnergyCost from it.
 */
using UnityEngine;

namespace Pellabex.Quaneno
{
    public class SMTacticParameters : IStaticModel
    {
        protected string id;
        protected SMTactic tactic;
        protected int level;
        protected int energyCost;
        protected int duration;
        protected int specialCost;
        /// <summary>
        /// moves reuses SMMove definitions, and each of those can list other moves that override
        /// it.
        /// </summary>
        protected SMMove[] moves;
        protected float reflectedDamage;
        protected int specialCharge;
        protected int healthDrained;
        protected int healthGained;
        protected int stunDuration;
        protected bool separateThrow;
        /// <summary>
        /// damageMultiplier and reflectedDamage are floats while the other amounts are ints, so
        /// only these two can hold fractional values.
        /// </summary>
        protected float damageMultiplier;

        public string Id => id;
        public SMTactic Tactic => tactic;
        public int Level => level;
        public int EnergyCost => energyCost;
        public int Duration => duration;
        public int SpecialCost => specialCost;
        public SMMove[] Moves => moves;
        public float ReflectedDamage => reflectedDamage;
        public int SpecialCharge => specialCharge;
        public int HealthDrained => healthDrained;
        public int HealthGained => healthGained;
        public int StunDuration => stunDuration;
        public bool SeparateThrow => separateThrow;
        public float DamageMultiplier => damageMultiplier;
    }
}
