using Pellabex.Quaneno.Director;

namespace CinemaDirector
{
    /// <summary>
    /// The Trigger Global Event does when fired, calls Trigger on the artist defined trigger source with the provided
    /// message.
    /// </summary>
    [CutsceneItem("Utility", "Trigger", CutsceneItemGenre.GlobalItem)]
    public class TriggerGlobalEvent : CinemaGlobalEvent
    {
        /// <summary>
        /// The message that will be sent.
        /// </summary>
        public TriggerMessage eventName;

        /// <summary>
        /// The Cutscene root
        /// </summary>
        public CutsceneRoot cutsceneRoot;
        /// <summary>
        /// When run calls trigger on the cutsceneRoot with the eventName as the message.
        /// </summary>
        public override void Trigger()
        {
            // Throws if cutsceneRoot is not assigned in the timeline.
            cutsceneRoot.Trigger(eventName);
        }

    }
}
