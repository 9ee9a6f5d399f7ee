/*
 * A cutscene event that jumps an actor's Animator straight to a named state with a zero-length
 * crossfade. Actors without an Animator are skipped.
 */
using CinemaDirector;
using UnityEngine;

namespace Pellabex.Quaneno.Director
{
    [CutsceneItem("Animator", "Set Mecanim Animation State", CutsceneItemGenre.ActorItem, CutsceneItemGenre.MecanimItem)]
    public class SetAnimatorStateEvent : CinemaActorEvent
    {
        public string StateName;

        public int Layer = -1;

        public override void Trigger(GameObject actor)
        {
            Animator target = actor.GetComponent<Animator>();

            if (target == null)
            {
                return;
            }

            target.CrossFade(StateName, 0);

        }
    }
}
