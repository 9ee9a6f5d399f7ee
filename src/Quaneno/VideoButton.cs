/*
 * Controls a video button's interactability and icon. Awake marks it unavailable if the
 * "bugeye_enabled" config flag is false, and OnEnable also marks it unavailable before the
 * tutorial is complete. Disabling only makes the attached Button non-interactable. Clicks open the
 * video panel. Each ReplayKit-named handler returns early if the object is inactive or destroyed.
 * Otherwise it logs, shows a popup if a factory was injected, swaps the sprite to match the state,
 * and makes the button interactable again.
 */
using Pellabex.UI;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

namespace Pellabex.Quaneno
{
    public class VideoButton : MonoBehaviour
    {
        [SerializeField] private Sprite defaultSprite;
        [SerializeField] private Sprite broadcastingSprite;
        [SerializeField] private Sprite recordingSprite;

        [Inject] private PopupFactory popupFactory;
        /// <summary>
        /// Static, so these values are shared by every VideoButton instance.
        /// </summary>
        public static bool microphoneEnabled = false;
        public static bool cameraEnabled = false;

        /// <summary>
        /// Unity's Equals override treats a destroyed object as equal to null, so a destroyed
        /// button counts as inactive.
        /// </summary>
        private bool IsActive { get { return (!gameObject.Equals(null)) && gameObject.activeInHierarchy; } }
        public bool IsAvailable { get; private set; }
        void Awake()
        {
            // Only Awake sets availability to true, so every later enable starts from whatever
            // Awake or an earlier OnEnable left.
            IsAvailable = true;
            if (!ConfigManager.GetConfig<bool>("bugeye_enabled")) {
                Disable();
                IsAvailable = false;
                return;
            }
        }

        void OnEnable()
        {

            if (!Global.TutorialComplete)
            {
                // Once this runs, the button stays unavailable on later enables even after the
                // tutorial is complete, because nothing after Awake sets it back to true.
                IsAvailable = false;
                Disable();
                return;
            }

            if (!IsAvailable)
            {
                Disable();
            }
        }

        public void Disable()
        {
            // Requires a Button on the same GameObject; it is looked up on each call.
            gameObject.GetComponent<Button>().interactable = false;
        }

        public void Enable()
        {
            gameObject.GetComponent<Button>().interactable = true;
        }

        public void OnButtonClick()
        {
            ViewUtils.ShowVideoPanel();
        }

        private void ShowDefault()
        {
            GetComponent<Image>().sprite = defaultSprite;
        }

        private void ShowBroadcasting()
        {
            GetComponent<Image>().sprite = broadcastingSprite;
        }

        private void ShowRecording()
        {
            GetComponent<Image>().sprite = recordingSprite;
        }

        private void ReplayKitOnRecordStarted()
        {
            if (!IsActive)
            {
                return;
            }

            Debug.Log("VideoButton.OnReplayKitRecordStarted");
            // The popup is skipped if injection never happened, but the sprite change and
            // re-enable still run.
            if (popupFactory != null)
            {
                popupFactory.CreatePopup(new ErrorPopupView.Data("video_record_popup_header", "record_started"));
            }
            ShowRecording();
            Enable();
        }

        private void ReplayKitOnFailedToStart(string error)
        {
            if (!IsActive)
            {
                return;
            }

            Debug.LogWarning("VideoButton.OnReplayKitFailedToStart: " + error);
            if (popupFactory != null)
            {
                popupFactory.CreatePopup(new ErrorPopupView.Data("video_broadcast_popup_header", "broadcast_start_failed_replaykit"));
            }
            ShowDefault();
            Enable();
        }

        private void ReplayKitOnFailedToStop(string error)
        {
            if (!IsActive)
            {
                return;
            }

            Debug.LogWarning("VideoButton.OnReplayKitFailedToStop: " + error);
            if (popupFactory != null)
            {
                popupFactory.CreatePopup(new ErrorPopupView.Data("video_record_popup_header", "record_stop_failed"));
            }
            // After a failed stop, the recording sprite is shown again.
            ShowRecording();
            Enable();
        }

        private void ReplayKitOnRecordingStopped()
        {
            if (!IsActive)
            {
                return;
            }

            Debug.Log("VideoButton.OnReplayKitRecordingStopped");
            ShowDefault();
            Enable();
        }

        private void ReplayKitOnPreviewControllerFinished(System.Collections.Generic.List<string> activityTypes)
        {
            if (!IsActive)
            {
                return;
            }

            // This handler only logs, after the same activity check as the others.
            Debug.Log("VideoButton.OnReplayKitPreviewControllerFinished");
        }

        private void ReplayKitOnBroadcastActivitySucceeded()
        {
            if (!IsActive)
            {
                return;
            }

            Debug.Log("VideoButton.OnReplayKitBroadcastActivitySucceeded");
            if (popupFactory != null)
            {
                popupFactory.CreatePopup(new ErrorPopupView.Data("video_broadcast_popup_header", "broadcast_started"));
            }
            // A successful broadcast switches to the broadcasting sprite and re-enables the
            // button.
            ShowBroadcasting();
            Enable();
        }

        private void ReplayKitOnBroadcastActivityFailed(string error)
        {
            if (!IsActive)
            {
                return;
            }

            Debug.LogWarning("VideoButton.OnReplayKitBroadcastActivityFailed: " + error);
            if (popupFactory != null)
            {
                popupFactory.CreatePopup(new ErrorPopupView.Data("video_broadcast_popup_header", "broadcast_start_failed_replaykit"));
            }
            ShowDefault();
            Enable();
        }

        void OnDestroy()
        {
        }
    }
}
