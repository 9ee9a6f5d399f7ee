/*
 * A Button that, on every click, triggers the audio event named in audioEvent through AudioManager
 * and passes the button's GameObject name. When the field is null or empty it logs a warning
 * instead.
 */
using Pellabex.Audio;
using UnityEngine;
using UnityEngine.UI;

namespace Pellabex.UI
{
    public class AudioButton : Button
    {
        public string audioEvent;

        protected override void Awake()
        {
            base.Awake();
            // The listener is added after base.Awake, once per Awake, so each click triggers the
            // event once.
            onClick.AddListener(TriggerAudioEvent);
        }

        private void TriggerAudioEvent()
        {
            if (string.IsNullOrEmpty(audioEvent))
            {
                Debug.LogWarning( "Missing audioEvent for button " + name);
                return;
            }

            AudioManager.TriggerAudioEvent(audioEvent, name);
        }
    }
}
