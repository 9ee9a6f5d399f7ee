/*
 * Drives a fighter model for cinematic playback. The animator is frozen and stepped by hand
 * through UpdateAll. Each frame the model is moved vertically so its hips line up with those of a
 * separate tracking animator. Update does nothing until both Setup and SetTrackingAnimator have
 * been called.
 */
using UnityEngine;

namespace Pellabex.Quaneno
{
    public class CinematicFighterView : MonoBehaviour
    {
        public Transform flipObject;
        public Transform head;

        private Animator animator;
        private Animator trackingAnimator;
        private Transform trackingAnimatorHipTransform;
        private Transform animatorHipTransform;

        public void Awake()
        {
            // Takes flipObject and head from FighterView after SetUpper, then removes that
            // component and leaves this one in control.
            FighterView fighterView = GetComponent<FighterView>();
            fighterView.SetUpper();
            flipObject = fighterView.flipObject;
            head = fighterView.Head;
            Destroy(fighterView);
        }

        private void Update()
        {
            if (animator == null || trackingAnimator == null)
            {
                return;
            }

            // Reset to the origin before reading bone positions, so last frame's offset does not
            // feed into this frame's difference.
            transform.position = new Vector3(0, 0, 0);

            if (animatorHipTransform == null)
            {
                animatorHipTransform = animator.GetBoneTransform(HumanBodyBones.Hips);
            }

            if(trackingAnimatorHipTransform == null)
            {
                trackingAnimatorHipTransform = trackingAnimator.GetBoneTransform(HumanBodyBones.Hips);
            }

            Vector3 animatorHipPosition = animatorHipTransform.position;
            Vector3 trackingAnimatorHipPostion = trackingAnimatorHipTransform.position;
            float diff = animatorHipPosition.y - trackingAnimatorHipPostion.y;
            // Below hip height 1, no offset is applied. Otherwise, own hips at 1.3 and tracked
            // hips at 1.0 give diff 0.3, and the model moves down to y −0.3.
            if (animatorHipPosition.y < 1f)
            {
                diff = 0;
            }

            transform.position = new Vector3(0, -diff, 0);
        }

        public void Setup(RuntimeAnimatorController animationController)
        {
            animator = GetComponentInChildren<Animator>();
            // AlwaysAnimate keeps the animator evaluating even when its renderers are not visible.
            animator.cullingMode = AnimatorCullingMode.AlwaysAnimate;
            animator.runtimeAnimatorController = animationController;
        }

        public void Play(string animation)
        {
            animator.CrossFade(animation, 0);
            // Speed 0 freezes playback, so the pose changes only through UpdateAll.
            animator.speed = 0.0f;
        }

        public void UpdateAll(float delta)
        {
            // Speed is raised only around the manual Update call, so delta seconds of animation
            // are applied and then playback is frozen again.
            animator.speed = 1.0f;
            animator.Update(delta);
            animator.speed = 0.0f;
        }

        public void ResetRotationLeft()
        {
            flipObject.transform.localRotation = Quaternion.Euler(new Vector3(0f, -90f, 0f));
            transform.localRotation = Quaternion.Euler(Vector3.zero);
        }

        public void ResetRotationRight()
        {
            flipObject.transform.localRotation = Quaternion.Euler(new Vector3(0f, 90f, 0f));
            transform.localRotation = Quaternion.Euler(Vector3.zero);

        }

        public void SetTrackingAnimator(Animator trackingAnimator)
        {
            this.trackingAnimator = trackingAnimator;
            // Cached hip bones are dropped so Update fetches them from the new pair of animators.
            animatorHipTransform = null;
            trackingAnimatorHipTransform = null;
        }

        public void MirrorAnimator()
        {
            animator.SetBool("Mirror", true);
        }

        public void UnmirrorAnimator()
        {
            animator.SetBool("Mirror", false);
        }
    }
}
