/*
 * Runs a timed string of attacks: the last name in attacks is the finisher, and the earlier ones
 * are used in turn, wrapping around. With fixedAttackCount, time counts attacks instead of ticks:
 * Update leaves it alone, each issued attack lowers it by one, and the finisher comes when one is
 * left. Otherwise time ticks down in Update, and the finisher is used once less time remains than
 * its move's duration. GetMove closes distance and changes stance before each attack.
 */
namespace Pellabex.Quaneno.Enjin
{
    internal class TimedMultipleAttack : TimedActiveTactic
    {
        private MoveTacticInfo finalAttackInfo;
        private MoveTacticInfo[] standardAttacksInfo;
        private int nextAttackIndex;
        private bool fixedAttackCount;
        private bool forceAttack;

        public TimedMultipleAttack(string id, string label, int requiredEnergy, int time, string[] attacks, bool selectable, bool special, bool fixedAttackCount, int specialCost) : base(id, label, requiredEnergy, time, selectable, special, specialCost)
        {
            this.fixedAttackCount = fixedAttackCount;
            this.finalAttackInfo = TacticManager.GetTacticInfo(attacks[attacks.Length - 1], this.Level);
            this.standardAttacksInfo = new MoveTacticInfo[attacks.Length - 1];
            for (int i = 0; i < attacks.Length-1; ++i)
            {
                this.standardAttacksInfo[i] = TacticManager.GetTacticInfo(attacks[i], this.Level);
            }
            this.nextAttackIndex = 0;
        }

        /// <summary>
        /// With attacks [a, b, fin], fixed count and time 4, the moves issued are a, b, a, fin,
        /// after which time is 0 and Expired is true.
        /// </summary>
        public override string GetMove()
        {
            bool finalAttack = false;
            if (this.fixedAttackCount)
            {
                if (this.time == 1)
                {
                    finalAttack = true;
                }
            }
            else
            {
                if (this.time < this.finalAttackInfo.move.GetLevel(this.Level).duration)
                {
                    finalAttack = true;
                }
            }
            MoveTacticInfo next = finalAttack ? this.finalAttackInfo : this.standardAttacksInfo[this.nextAttackIndex];

            float myDistance = this.fighter.Opponent.AttackDistanceFrom(this.fighter);
            Cylinder opponentVolume = this.fighter.Opponent.GetVolume();

            const string forward = "move_forward";
            const string stand = "stand";
                        
            // Walks in, standing first, while farther than 10 units inside the attack's maximum
            // distance. forceAttack, set after crouching for a crouched attack, skips this and the
            // stance checks so the attack follows the crouch directly.
            if (myDistance > next.MaxAttackDistance - 10f && !this.forceAttack)
            {
                if (!this.fighter.IsStanding)
                {
                    return stand;
                }
                return forward;
            }

            MoveLevel nextLevel = next.move.GetLevel(this.Level);
            const string crouch = "crouch";

            if (nextLevel.fromStates == FighterState.Crouched && this.fighter.IsStanding && !this.forceAttack)
            {
                this.forceAttack = true;
                return crouch;
            }

            if (nextLevel.fromStates == FighterState.Standing && !this.fighter.IsStanding && !this.forceAttack)
            {
                return stand;
            }

            // Attacks only if the opponent's state meets the move's requirement. The move's lowest
            // impact height must not be above the opponent's top (volume origin y plus height),
            // and the opponent must not be waking up. Otherwise it returns stand and keeps the
            // same attack and count for the next call.
            if (nextLevel.requireOpponentState == FighterState.None || nextLevel.requireOpponentState == this.fighter.Opponent.State)
            {
                if (next.MinImpactHeight <= opponentVolume.height + opponentVolume.origin.y)
                {
                    if (this.fighter.Opponent.State != FighterState.Wakeup)
                    {
                        if (next != this.finalAttackInfo)
                        {
                            ++this.nextAttackIndex;
                            if (this.nextAttackIndex >= this.standardAttacksInfo.Length)
                            {
                                this.nextAttackIndex = 0;
                            }
                        }
                        if (this.fixedAttackCount)
                        {
                            --this.time;
                        }
                        this.forceAttack = false;
                        return next.move.id;
                    }
                }
            }
            this.forceAttack = false;
            return stand;
        }
        
        /// <summary>
        /// The base call restores time to TotalTime, and forceAttack starts cleared.
        /// </summary>
        public override void Initialize(Fighter fighter, Fight fight)
        {
            base.Initialize(fighter, fight);
            this.forceAttack = false;
        }

        public override void Update()
        {
            if (!this.fixedAttackCount)
            {
                base.Update();
            }
        }
    }
}
