/*
 * Shows the end-of-round freeze frame. On a final fight, Activate turns off the shared camera,
 * places this object at an override camera or at the shared data's current pose, turns on the
 * backdrop and snapshot cameras, points a star burst at a fighter's head and tweens a darken
 * effect up. Otherwise it shows only this object, with those extras off. SetLabel animates one of
 * four result texts, LateUpdate requests NormalCamera whenever the time scale is above zero, and
 * Deactivate reverses the camera, effect and shader-keyword changes.
 */
using DarkTonic.MasterAudio;
using TMPro;
using UnityEngine;
using Pellabex.Effects;
using Pellabex.Utils;
using UnityEngine.UI;

namespace Pellabex.Quaneno {
    public class EndOfRoundCamera : CameraMovement<FightCameraData> {
        [SerializeField] private Camera backdropCamera;
        [SerializeField] private Camera snapshotFighterCamera;
        [SerializeField] private Camera snapshotEffectsCamera;
        [SerializeField] private VfxMaterialOffsetTargetTracker starBurst;
        [SerializeField] private TextMeshPro koText;
        [SerializeField] private TextMeshPro perfectText;
        [SerializeField] private TextMeshPro timeoutText;
        [SerializeField] private TextMeshPro drawText;

        /// <summary>
        /// Activation data. FinalFight selects the full freeze-frame setup, and the optional
        /// overrides replace the pose, field of view and head transforms that would otherwise come
        /// from cameraData.
        /// </summary>
        public class EndOfRoundCameraData {
            public EndOfRoundCameraData(bool finalFight) {
                FinalFight = finalFight;
            }

            public EndOfRoundCameraData(bool finalFight, Camera overrideTargetCamera, Transform overrideUserHeadTransform, Transform overrideOpponentHeadTransform) {
                FinalFight = finalFight;
                OverrideTargetCamera = overrideTargetCamera;
                OverrideUserHeadTransform = overrideUserHeadTransform;
                OverrideOpponentHeadTransform = overrideOpponentHeadTransform;
            }

            public bool FinalFight { get; private set; }
            public Camera OverrideTargetCamera { get; private set; }
            public Transform OverrideUserHeadTransform { get; private set; }
            public Transform OverrideOpponentHeadTransform { get; private set; }
        }

        /// <summary>
        /// Tweened by Activate; each tween step copies it into darkenEffect.amount.
        /// </summary>
        public float DarkenAmount { get; set; }

        private RenderTexture targetTexture;
        private Transform head;
        private DarkenEffect darkenEffect;
        private EndOfRoundCameraData endOfRoundData;

        private void LateUpdate()
        {
            // While Time.timeScale is zero the camera stays. On every LateUpdate with a positive
            // scale it requests NormalCamera through MovementComplete.
            if (Time.timeScale > 0F)
            {
                Hide();
            }
            // Runs every LateUpdate, including the frame that requests the switch, and keeps the
            // darken effect active at 0.75. It uses the darkenEffect fetched in Activate, so
            // Activate has to run before the first LateUpdate.
            cameraData.ActivatePostEffect<DarkenEffect>();
            darkenEffect.amount = 0.75F;
        }

        private void Hide()
        {
            DispatchMovementCompleteEvent(typeof(NormalCamera), new NormalCameraSetup(false, false));
        }

        public override void UpdateAll()
        {
        }

        public override void Apply()
        {
        }

        public override void Deactivate()
        {
            if (cameraData != null)
            {
                // The call is not forced, so a lock from a locked DisableSharedCamera call stays
                // in place. Both uses of cameraData are null-guarded, so Deactivate also works
                // when Initialize left it null.
                cameraData.EnableSharedCamera(false);
            }
            gameObject.SetActive(false);
            
            if (cameraData != null)
            {
                cameraData.DeactivatePostEffect<DarkenEffect>();
            }

            // Undoes the global shader keyword that Activate enables for the snapshot cameras.
            Shader.DisableKeyword(ShaderKeywords.PLANE_SHADOW_OFF);
        }

        public override void Activate(object data)
        {
            darkenEffect = cameraData.GetPostEffect<DarkenEffect>();

            // The cast uses as, so data must be an EndOfRoundCameraData for FinalFight to be read.
            endOfRoundData = data as EndOfRoundCameraData;
            if (endOfRoundData.FinalFight)
            {
                // Unlocked disable, so a later non-forced EnableSharedCamera can turn the shared
                // camera back on.
                cameraData.DisableSharedCamera(false);
                gameObject.SetActive(true);

                if (endOfRoundData.OverrideTargetCamera != null)
                {
                    Transform override_transform = endOfRoundData.OverrideTargetCamera.transform;

                    transform.localPosition = override_transform.position;
                    transform.localRotation = override_transform.rotation;

                    float override_fov = endOfRoundData.OverrideTargetCamera.fieldOfView;

                    backdropCamera.gameObject.SetActive(true);

                    snapshotFighterCamera.gameObject.SetActive(true);
                    // Field of view clamped to at least 1 degree, as in CameraData.ApplyAllFOV.
                    snapshotFighterCamera.fieldOfView = Mathf.Max(1, override_fov);
                    Shader.EnableKeyword(ShaderKeywords.PLANE_SHADOW_OFF);

                    snapshotEffectsCamera.gameObject.SetActive(true);
                    snapshotEffectsCamera.fieldOfView = Mathf.Max(1, override_fov);

                    // If the opponent is dead the star burst targets the opponent's head,
                    // otherwise the user's.
                    if (cameraData.opponentFighter.IsDead)
                    {
                        head = endOfRoundData.OverrideOpponentHeadTransform;
                    }
                    else
                    {
                        head = endOfRoundData.OverrideUserHeadTransform;
                    }
                }
                else
                {
                    transform.localPosition = cameraData.currentCameraPosition;
                    transform.LookAt(cameraData.currentLookAtPosition);

                    backdropCamera.gameObject.SetActive(true);

                    snapshotFighterCamera.gameObject.SetActive(true);
                    snapshotFighterCamera.fieldOfView = Mathf.Max(1, cameraData.fieldOfView);
                    Shader.EnableKeyword(ShaderKeywords.PLANE_SHADOW_OFF);

                    snapshotEffectsCamera.gameObject.SetActive(true);
                    snapshotEffectsCamera.fieldOfView = Mathf.Max(1, cameraData.fieldOfView);

                    if (cameraData.opponentFighter.IsDead)
                    {
                        head = cameraData.opponentFighterView.Head;
                    }
                    else
                    {
                        head = cameraData.userFighterView.Head;
                    }
                }

                // Relies on head being set above. With no head, the star burst keeps its previous
                // source camera and target.
                SetBackgroundImagePosition();

                starBurst.gameObject.SetActive(true);
                darkenEffect.amount = 0F;

                // Tweens DarkenAmount from its current value to 1 over 0.1 seconds of unscaled
                // time, so it runs while the time scale is zero.
                Go.to(this, 0.1f,
                    new GoTweenConfig()
                        .floatProp("DarkenAmount", 1f)
                        .onUpdate(t =>
                        {
                            darkenEffect.amount = this.DarkenAmount;
                        })
                        .setUpdateType(GoUpdateType.TimeScaleIndependentUpdate)
                );
            }
            else
            {
                // A non-final round shows only this object and leaves the shared camera as it is.
                gameObject.SetActive(true);
                backdropCamera.gameObject.SetActive(false);
                snapshotFighterCamera.gameObject.SetActive(false);
                snapshotEffectsCamera.gameObject.SetActive(false);
                starBurst.gameObject.SetActive(false);
            }
        }

        private void SetBackgroundImagePosition()
        {
            if (head == null)
                return;
            starBurst.SourceCamera = snapshotFighterCamera;
            starBurst.Target = head;
        }

        public void SetLabel(FightLabel labelType)
        {
            // Only the chosen label is shown again, through EndOfRoundLabel.AnimateIn.
            HideAllText();
            TextMeshPro labelComponent = null;
            switch (labelType)
            {
                case FightLabel.Draw:
                    // Sets the localized text from the key before the label animates in.
                    drawText.SetLocale("draw", true);
                    labelComponent = drawText;
                    break;
                case FightLabel.Perfect:
                    perfectText.SetLocale("perfect", true);
                    labelComponent = perfectText;
                    break;
                case FightLabel.Timeout:
                    timeoutText.SetLocale("timeout", true);
                    labelComponent = timeoutText;
                    break;
                case FightLabel.KO:
                    koText.SetLocale("ko", true);
                    labelComponent = koText;
                    break;
            }

            EndOfRoundLabel endOfRoundLabelComponent = labelComponent.GetComponent<EndOfRoundLabel>();
            endOfRoundLabelComponent.AnimateIn();
        }

        private void HideAllText()
        {
            koText.gameObject.SetActive(false);
            timeoutText.gameObject.SetActive(false);
            drawText.gameObject.SetActive(false);
            perfectText.gameObject.SetActive(false);
        }
    }
}
