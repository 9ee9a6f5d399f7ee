/*
 * Follows the knockout with its own fighter-only camera. Activate disables the shared camera,
 * picks a target fighter from the winner flag and the fighter flip, and takes a first step toward
 * the pose. Each UpdateAll then eases the field of view toward 30 and the camera toward a fixed
 * offset from a point set by the target's x position. Apply copies the resulting pose onto this
 * object and its camera.
 */
using DarkTonic.MasterAudio;
using Pellabex.Quaneno.Enjin;
using TMPro;
using UnityEngine;
using Pellabex.Effects;

namespace Pellabex.Quaneno {
    public class KnockoutCamera : CameraMovement<FightCameraData> {
        [SerializeField] private Camera fighterOnlyCamera;
        [SerializeField] private Camera uiCamera;
        [SerializeField] private Canvas uiCanvas;

        private float vel;
        private Vector3 vel2;
        private bool isLeftWinner;
        private Fighter targetFighter;

        public override void UpdateAll()
        {
            cameraData.fieldOfView = Mathf.SmoothDamp(cameraData.fieldOfView, 30, ref vel, 0.2F);

            var distance = -4.97F;
            var posY = 0.7F;
            // The target's x is scaled by 0.01 and negated when the fighters are flipped: x = 250
            // gives 2.5, or -2.5 when flipped.
            float amplitude = targetFighter.Position.x * 0.01F;
            if(cameraData.flipFighters)
            {
                amplitude *= -1F;
            }
            float time = 3F;
            var lookAt = new Vector3(amplitude, posY, 0);

            // time is fixed, so the offset is constant. sin(3) ≈ 0.141 and cos(3) ≈ -0.990,
            // multiplied by -4.97, place the camera about (-0.70, 3, 4.92) from the look-at point.
            var offsetLookAt = lookAt + new Vector3(Mathf.Sin(time) * distance, 3F, Mathf.Cos(time) * distance);
            cameraData.currentCameraPosition = Vector3.SmoothDamp(cameraData.currentCameraPosition, offsetLookAt, ref vel2, 0.2F);
            cameraData.currentLookAtPosition = Vector3.Slerp(cameraData.currentLookAtPosition, lookAt, 0.05F);
        }

        public override void Apply() {
            transform.localPosition = cameraData.currentCameraPosition;
            transform.LookAt(cameraData.currentLookAtPosition);
            fighterOnlyCamera.fieldOfView = Mathf.Max(1, cameraData.fieldOfView);
        }

        public override void Deactivate()
        {
            if (cameraData != null)
            {
                cameraData.EnableSharedCamera(false);
            }
            gameObject.SetActive(false);
        }

        public override void Activate(object data) {
            cameraData.DisableSharedCamera(false);
            gameObject.SetActive(true);

            // data must be a boxed bool, because the cast throws for any other value.
            isLeftWinner = (bool)data;

            if( isLeftWinner )
            {
                // With flipping off, a true flag targets the opponent; with flipping on, it
                // targets the user.
                targetFighter = cameraData.flipFighters ? cameraData.userFighter : cameraData.opponentFighter;
            } else {
                targetFighter = cameraData.flipFighters ? cameraData.opponentFighter : cameraData.userFighter;
            }

            var distance = -4.97F;
            var posY = 1F;
            var amplitude = targetFighter.Position.x * 0.01F;
            if(cameraData.flipFighters)
            {
                amplitude *= -1F;
            }
            var time = 3.5F;
            var lookAt = new Vector3(amplitude, posY, 0);

            // Activate uses time 3.5 and no height offset, giving about (1.74, 0, 4.65), and takes
            // a single SmoothDamp step from the current position.
            var offsetLookAt = lookAt + new Vector3(Mathf.Sin(time) * distance, 0F, Mathf.Cos(time) * distance);
            cameraData.currentCameraPosition = Vector3.SmoothDamp(cameraData.currentCameraPosition, offsetLookAt, ref vel2, 0.2F);
            transform.localPosition = cameraData.currentCameraPosition;
            cameraData.currentLookAtPosition = Vector3.Slerp(cameraData.currentLookAtPosition, lookAt, 0.05F);
            transform.LookAt(cameraData.currentLookAtPosition);
        }
    }
}
