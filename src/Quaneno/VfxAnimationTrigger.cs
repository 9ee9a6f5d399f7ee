/*
 * Plays the configured Animator state each time the object is enabled. The Animator is fetched on
 * the first enable and cached.
 */
using UnityEngine;

namespace Pellabex.Quaneno
{
    [RequireComponent(typeof(Animator))]
    public class VfxAnimationTrigger : MonoBehaviour
    {
        [SerializeField] private string animationState;
        private Animator animator;

        private void OnEnable()
        {
            if (animator == null) animator = GetComponent<Animator>();
            animator.Play(animationState);
        }
    }
}
