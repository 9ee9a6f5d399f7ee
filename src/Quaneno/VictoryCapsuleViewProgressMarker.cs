/*
 * Shows or hides this marker's required Image; Reveal enables the image, then animates its scale
 * in with a back-out ease.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Pellabex.Quaneno
{
    [RequireComponent(typeof(Image))]
    public class VictoryCapsuleViewProgressMarker : MonoBehaviour
    {
        private Image image;

        private void Awake()
        {
            image = GetComponent<Image>();
        }

        public void SetEnabled(bool enabled)
        {
            image.enabled = enabled;
        }

        public void Reveal()
        {
            SetEnabled(true);

            RectTransform rectTransform = GetComponent<RectTransform>();
            // Tweens from a scale of (0.2, 1, 1) to the current scale over 0.25 seconds, so the
            // marker widens into place.
            GoTween tween = rectTransform.scaleFrom(0.25f, new Vector3(0.2f, 1, 1), false);
            tween.easeType = GoEaseType.BackOut;
        }
    }
}
