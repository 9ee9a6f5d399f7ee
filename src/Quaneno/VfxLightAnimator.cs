/*
 * Plays a one-shot animation on a Light over a set duration. It can drive intensity and range from
 * curves and colour from a linear blend. Play resets the clock. When playOnAwake is set, Play runs
 * from Awake and again from each OnEnable, and OnDisable stops it. Each Update samples at time
 * over duration, advances time by scaled or unscaled delta, and stops once duration is reached.
 * The light keeps the last values sampled.
 */
using UnityEngine;

namespace Pellabex.Quaneno
{
    [RequireComponent(typeof(Light))]
    [ExecuteInEditMode]
    public class VfxLightAnimator : MonoBehaviour
    {
        [SerializeField] private bool playOnAwake;
        [SerializeField] private float duration;
        [SerializeField] private bool unscaledTime;
        [SerializeField] private bool animateIntensity;
        [SerializeField] private AnimationCurve intensityCurve;
        [SerializeField] private bool animateColor;
        [SerializeField] private Color startColor;
        [SerializeField] private Color endColor;
        [SerializeField] private bool animateRange;
        [SerializeField] private AnimationCurve rangeCurve;
        private Light targetLight;

        private bool animate;
        private float time;

        protected void Awake()
        {
            targetLight = GetComponent<Light>();
            if (playOnAwake) Play();
        }

        protected void OnEnable()
        {
            targetLight = GetComponent<Light>();
            if (playOnAwake) Play();
        }

        protected void OnDisable()
        {
            Stop();
        }

        protected void Update()
        {
            if (!animate) return;
            // Values are sampled before time advances. For example, with duration 1 and 0.3 s
            // steps, the samples are 0, 0.3, 0.6 and 0.9, and then the animation stops without
            // ever sampling exactly 1.
            var normalizedTIme = time / duration;

            if (animateIntensity) targetLight.intensity = intensityCurve.Evaluate(normalizedTIme);
            if (animateColor) targetLight.color = Color.Lerp(startColor, endColor, normalizedTIme);
            if (animateRange) targetLight.range = rangeCurve.Evaluate(normalizedTIme);

            if (unscaledTime) time += Time.unscaledDeltaTime;
            else time += Time.deltaTime;

            if (time >= duration) Stop();
        }

        private void Play()
        {
            time = 0;
            animate = true;
        }

        private void Stop()
        {
            animate = false;
        }
    }
}
