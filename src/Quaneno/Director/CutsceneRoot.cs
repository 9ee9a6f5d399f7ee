/*
 * Holds the references for one cutscene prefab: the animator controllers for each role, the
 * fighter containers, the flip object, the camera and the tracking animators. Awake hides the
 * camera container and finds the Cutscene. Start freezes every child Animator, so they advance
 * only when the controller calls UpdateCutscene. Trigger shows or hides the environment through
 * the camera's culling mask and forwards any other message through TriggerEvent.
 */
using UnityEngine;
using CinemaDirector;

namespace Pellabex.Quaneno.Director
{
    public class CutsceneRoot : MonoBehaviour
    {
        public delegate void TriggerEventHandler(CutsceneRoot source, TriggerMessage message);
        public event TriggerEventHandler TriggerEvent;

        public RuntimeAnimatorController attackerAnimationController;
        public RuntimeAnimatorController defenderAnimationController;

        public Transform leftFighterContainer;
        public Transform rightFighterContainer;
        public GameObject flipObject;
        public GameObject cameraContainer;

        public Camera mainCamera;

        public Animator leftTrackingAnimator;
        public Animator rightTrackingAnimator;

        /// <summary>
        /// Filled in Start, including inactive children, so UpdateCutscene needs Start to have run.
        /// </summary>
        private Animator[] animators;

        private Cutscene cutscene;

        void Awake()
        {
            cameraContainer.SetActive(false);
            cutscene = GetComponentInChildren<Cutscene>();
        }

        void Start()
        {
            if (animators == null)
            {
                animators = GetComponentsInChildren<Animator>(true);
            }
            foreach(Animator childAnim in animators)
            {
                childAnim.speed = 0;
            }
        }

        public void Trigger(TriggerMessage message)
        {
            if( message == TriggerMessage.HideEnvironment )
            {
                // Hide the environment (without clearing flags)
                mainCamera.cullingMask &= ~(256);
            }
            else if (message == TriggerMessage.ShowEnvironment)
            {
                // Show the environment
                mainCamera.cullingMask |= 256;
            }
            else
            {
                if (TriggerEvent != null)
                {
                    TriggerEvent(this, message);
                }
            }
        }

        public void AddLeftView(CinematicFighterView leftView)
        {
            // Passing false keeps the view's local transform, so it sits relative to the
            // container.
            leftView.transform.SetParent(leftFighterContainer, false);
            leftView.SetTrackingAnimator(leftTrackingAnimator);
        }

        public void AddRightView(CinematicFighterView rightView)
        {
            rightView.transform.SetParent(rightFighterContainer, false);
            rightView.SetTrackingAnimator(rightTrackingAnimator);
        }

        public void UpdateCutscene(float delta)
        {
            cutscene.UpdateCutscene(delta);

            // Animator.Update scales the step by speed, so speed is set to 1 for the manual step
            // and back to 0 so that Unity's own animation update leaves the animator alone.
            foreach(Animator childAnim in animators)
            {
                childAnim.speed = 1;
                childAnim.Update(delta);
                childAnim.speed = 0;
            }
        }
    }
}
