/*
 * Gives a scarecrow target its own hit reactions and no move animations. After the base impact
 * handling it picks a hit animation by damage, and its move start handlers do nothing.
 */
using UnityEngine;
using Pellabex.Quaneno.Enjin;

namespace Pellabex.Quaneno
{
    public class ScarecrowFighterView : FighterView
    {
        protected override void Fighter_OnImpactReceived(Fighter fighter, Impact impact, int damage, bool blocked, int freezeFrames, bool electrified)
        {
            base.Fighter_OnImpactReceived(fighter, impact, damage, blocked, freezeFrames, electrified);

            // Under 50 damage plays HitLight, 50 to 99 HitHeavy, and 100 or more HitRotation; for
            // example, 75 damage gives HitHeavy. The crossfade is instant, on layer 0, from the
            // start of the state.
            if (damage < 50)
            {
                animator.CrossFadeInFixedTime("HitLight", 0f, 0, 0f);
            }
            else if (damage < 100)
            {
                animator.CrossFadeInFixedTime("HitHeavy", 0f, 0, 0f);
            }
            else
            {
                animator.CrossFadeInFixedTime("HitRotation", 0f, 0, 0f);
            }
        }

        /// <summary>
        /// Both move handlers are left empty and skip the base, so starting a move plays nothing on
        /// this view.
        /// </summary>
        protected override void Fighter_OnMoveStarted(Fighter fighter, Move move)
        {
        }

        protected override void Fighter_OnVirtualMoveStarted(Fighter fighter, string move)
        {
        }


    }
}
