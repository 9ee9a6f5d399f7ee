using UnityEngine;
using Pellabex.Audio;

namespace CinemaDirector
{
    /// <summary>
    /// Triggers an AudioManager event at run time from a Cinematic
    /// </summary>
    [CutsceneItem("Utility", "AudioManagerTrigger", CutsceneItemGenre.GlobalItem)]
    public class BundledAudioTriggerEvent : CinemaGlobalEvent
    {

        public string sfxName; //audio manager entry name

        /// <summary>
        /// Cinema Director calls this when playback reaches the event.
        /// </summary>
        public override void Trigger()
        {
            // sfxName goes to AudioManager unchecked.
            AudioManager.TriggerAudioEvent(sfxName, string.Empty);
        }
    }
}
