/*
 * Moves an actor to a fixed local position when the cutscene event fires, and can undo the move.
 * Trigger records the actor's current localPosition before overwriting it, so that Reverse can put
 * it back. CacheState snapshots the localPosition of every non-null actor from GetActors as
 * RevertInfo entries, which the editor and runtime revert modes work with.
 */
using System.Collections.Generic;
using CinemaDirector;
using CinemaDirector.Helpers;
using UnityEngine;

namespace CinemaDirector
{
    /// <summary>
    /// Sets the Local Position of a set of Game Objects.
    /// </summary>
    [CutsceneItem("Transform", "Set Local Position", CutsceneItemGenre.ActorItem)]
    public class SetLocalPositionEvent : CinemaActorEvent, IRevertable
    {
        public Vector3 Position;

        /// <summary>
        /// Holds the position recorded by the most recent Trigger call, and Reverse restores it.
        /// </summary>
        public Vector3 InitialPosition;

        [SerializeField]
        private RevertMode editorRevertMode;

        [SerializeField]
        private RevertMode runtimeRevertMode;

        public RevertMode EditorRevertMode { get { return editorRevertMode; } set { editorRevertMode = value; } }
        public RevertMode RuntimeRevertMode { get { return runtimeRevertMode; } set { runtimeRevertMode = value; } }

        public override void Trigger(GameObject actor)
        {
            if (actor != null)
            {
                // This must be read before the next line, or Reverse would restore the new
                // Position instead of the old value.
                InitialPosition = actor.transform.localPosition;
                actor.transform.localPosition = Position;
            }
        }

        public override void Reverse(GameObject actor)
        {
            if (actor != null)
            {
                actor.transform.localPosition = InitialPosition;
            }
        }

        public RevertInfo[] CacheState()
        {
            List<Transform> list = new List<Transform>(GetActors());

            List<RevertInfo> revertInfoList = new List<RevertInfo>();

            for (int i = 0; i < list.Count; i++)
            {
                Transform actor = list[i];
                if (actor != null)
                {
                    // Each entry names this event, the actor's transform, the "localPosition"
                    // member and its value at caching time.
                    revertInfoList.Add(new RevertInfo(this, actor.gameObject.transform, "localPosition", actor.gameObject.transform.localPosition));
                }
            }
            return revertInfoList.ToArray();
        }
    }
}
