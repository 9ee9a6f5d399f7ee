/*
 * Runs the pre-fight intro. Activate shows both fighter names, starts the intro animations with
 * the animators held still for one second, and switches off the shared camera and the UI camera
 * container. Each LateUpdate, in edit mode as well, copies the serialized rotation, position,
 * field of view and darken amount onto the shared camera data. A DLS action registered in Activate
 * and removed in Deactivate can blank the names until the next activation.
 */
using Pellabex.DLS;
using Pellabex.Effects;
using Pellabex.Utils;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;


namespace Pellabex.Quaneno {
    [ExecuteInEditMode]
    public class IntroCamera3D : CameraMovement<FightCameraData> {
        [SerializeField] private TextMeshProUGUI nameTextLeft;
        [SerializeField] private TextMeshProUGUI nameTextRight;
        [SerializeField] private Vector3 cameraRotation;
        [SerializeField] private Vector3 cameraPosition;
        [SerializeField] private float fieldOfView;
        [SerializeField] private float darkenAmount;
        [SerializeField] private GameObject uiCameraContainer;
        [SerializeField] private Animator leftCameraAnimator;

        private bool hideNames;
        public string LeftFighterName { get; set; }
        public string RightFighterName { get; set; }

        public override void UpdateAll() {}

        private void LateUpdate() {
            // Writes the shared transform directly and bypasses currentCameraPosition, so the pose
            // follows these serialized fields on every frame.
            cameraData.sharedCameraTransform.rotation = Quaternion.Euler(cameraRotation);
            cameraData.sharedCameraTransform.position = cameraPosition;
            cameraData.fieldOfView = fieldOfView;
            DarkenEffect postEffect = cameraData.GetPostEffect<DarkenEffect>();
            postEffect.amount = darkenAmount;
            // ApplyAllFOV clamps the copied value to at least 1 and pushes it to both cameras.
            cameraData.ApplyAllFOV();
        }

        public override void Apply() {
        }

        public override void Activate(object data) {
            uiCameraContainer.SetActive(false);
            hideNames = false;
            gameObject.SetActive(true);

            LeftFighterName = cameraData.userFighter.Name;
            RightFighterName = cameraData.opponentFighter.Name;


            // Sets the darken amount to 0 before enabling the effect; LateUpdate then drives it
            // from darkenAmount.
            cameraData.GetPostEffect<DarkenEffect>().amount = 0F;
            cameraData.ActivatePostEffect<DarkenEffect>();
            // Clears both names first; the OnShowName calls below fill them again unless hideNames
            // is set.
            OnHideName();
            RegisterDLSAliases();

            // Holds the Intro state and the left camera animator on their first frame. After the
            // 1.0 delay passed to DelayCall, both speeds go back to 1.
            GetComponent<Animator>().Play("Intro");
            GetComponent<Animator>().speed = 0.0F;
            leftCameraAnimator.speed = 0.0F;
            Pellabex.Utils.PersistentSingleton<Pellabex.Utils.CoroutineManager>.Instance.DelayCall( () =>
            {
                GetComponent<Animator>().speed = 1.0F;
                leftCameraAnimator.speed = 1.0F;
            }, 1.0F);

            OnSetupLeft();
            OnSetupRight();
            OnShowNameLeft();
            OnShowNameRight();

            cameraData.DisableSharedCamera(false);

            Audio.AudioManager.PlayEffectSound("ident_5", true);
        }

        public override void Deactivate() {
            base.Deactivate();
            uiCameraContainer.SetActive(true);
            if(cameraData != null) {
                cameraData.DeactivatePostEffect<DarkenEffect>();
            }
            UnregisterDLSAliases();
        }

        private void RegisterDLSAliases() {
            DLSManager.RegisterAction("IntroCamera.HideUserNames", HideUserNames);
        }

        private void UnregisterDLSAliases() {
            DLSManager.Unregister("IntroCamera.HideUserNames");
        }

        /// <summary>
        /// Called through the DLS alias. It blanks both names now and makes later OnShowName calls
        /// write empty text.
        /// </summary>
        private void HideUserNames() {
            hideNames = true;
            OnHideName();
        }

        public void OnShowNameLeft() {
            if(!hideNames) {
                nameTextLeft.gameObject.SetActive(true);
                nameTextLeft.text = LeftFighterName;
            } else {
                nameTextLeft.text = string.Empty;
            }
        }

        public void OnShowNameRight() {
            if(!hideNames) {
                nameTextRight.gameObject.SetActive(true);
                // Falls back to a fixed name when RightFighterName is null; the left side has no
                // fallback.
                nameTextRight.text = RightFighterName ?? "Werbo";
            } else {
                nameTextRight.text = string.Empty;
            }
        }

        public void OnHideName() {
            nameTextLeft.text = string.Empty;
            nameTextRight.text = string.Empty;
        }

        public void OnSetupLeft() {
            cameraData.userFighterView.PlayAnimation("IntroStart", 0.0F); 
        }

        public void OnSetupRight() {
            cameraData.opponentFighterView.PlayAnimation("IntroStart", 0.0F); 
        }

        public void OnStartLeft() {
            cameraData.userFighterView.PlayAnimation("Intro", 0.0F);
        }

        public void OnStartRight() {
            cameraData.opponentFighterView.PlayAnimation("Intro", 0.0F);
        }
    }
}
