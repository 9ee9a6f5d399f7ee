/*
 * Animates an end-of-round label. AnimateIn slides it in from the left on unscaled time, and once
 * that tween finishes, Update wobbles its rotation with sine waves until the next AnimateIn.
 */
using Pellabex.Utils;
using UnityEngine;

namespace Pellabex.Quaneno {
    public class EndOfRoundLabel : MonoBehaviour {
        private bool loop;
        private float rotationTicker;

        [SerializeField] private Vector3 rotationScaleFactor;
        [SerializeField] private Vector3 rotationPeriodFactor;

        private void Awake() {
        }

        private void Update() {
            if(!loop) {
                return;
            }

            // Unscaled time keeps the wobble going while the time scale is zero. Each axis angle
            // is sin(t * period) * scale in degrees: for period 2 and scale 10 at t = 0.785,
            // sin(1.57) ≈ 1 gives about 10 degrees.
            rotationTicker += Time.unscaledDeltaTime;
            Vector3 rotation = Vector3.zero;
            rotation.x += Mathf.Sin(rotationTicker * rotationPeriodFactor.x) * rotationScaleFactor.x;
            rotation.y += Mathf.Sin(rotationTicker * rotationPeriodFactor.y) * rotationScaleFactor.y;
            rotation.z += Mathf.Sin(rotationTicker * rotationPeriodFactor.z) * rotationScaleFactor.z;

            transform.localRotation = Quaternion.Euler(rotation);
        }

        public void AnimateIn()
        {
            gameObject.SetActive(true);

            loop = false;
            // Resetting the ticker starts the wobble at sin(0) = 0, which matches the identity
            // rotation set below.
            rotationTicker = 0F;

            transform.localPosition = new Vector3(-20F, 0F, 0F);
            transform.localRotation = Quaternion.identity;

            var tween = Go.to(transform, 0.5F,
                new GoTweenConfig()
                    .localPosition(Vector3.zero)
                    .setUpdateType(GoUpdateType.TimeScaleIndependentUpdate)
                    .setEaseType(GoEaseType.QuintOut)
                    .setDelay( 0.3F )
                );
            tween.setOnCompleteHandler(OnAnimateInComplete);
        }
        
        private void OnAnimateInComplete(AbstractGoTween obj)
        {
            obj.destroy();
            loop = true;
        }
    }
}
