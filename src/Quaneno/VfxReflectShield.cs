/*
 * Drives a pooled shield effect. SetTactic attaches a timed tactic and activates the object, and
 * Update deactivates the object once that tactic reports it has expired. The animator is switched
 * on to play the pulse state and switched off again when the pool resets the shield.
 */
using Pellabex.Quaneno.Enjin;
using UnityEngine;

namespace Pellabex.Quaneno
{
    [RequireComponent(typeof(Animator))]
    public class VfxReflectShield : MonoBehaviour, IVfxPooledObject
    {
        private Animator animator;
        private TimedTactic tactic;
        private void Awake()
        {
            animator = GetComponent<Animator>();
        }

        private void Update()
        {
            // Update only runs while the object is active. The stored tactic is not cleared here,
            // so a reused shield keeps it until SetTactic replaces it.
            if (tactic != null && tactic.Expired())
            {
                Disable();
            }
        }
        
        public void ActivateShield()
        {
            if (animator != null)
            {
                animator.enabled = true;
                animator.Play("Pulse");
            }
        }

        public void DeactivateShield()
        {
        }

        public void Enable()
        {
            gameObject.SetActive(true);
        }

        public void Disable()
        {
            gameObject.SetActive(false);
        }

        public void SetTactic(TimedTactic tactic)
        {
            this.tactic = tactic;
            Enable();
        }

        public bool IsEnabled()
        {
            // Reports the object's own active flag, not whether its parents are active.
            return gameObject.activeSelf;
        }

        public void ResetForFightEffectPool()
        {
            if (animator != null)
            {
                animator.enabled = false;
            }
        }
    }
}
