/*
 * Returns an effect to FightEffectPoolManager once both its particle systems and its base-layer
 * animation are done, and treats either one as done when it is absent. Start caches the components
 * only once, so when the object is pooled, ResetForFightEffectPool resets just the released flag
 * and the frame counter.
 */
using UnityEngine;

namespace Pellabex.Quaneno
{
    public class AutoReleaseVfx : MonoBehaviour, IVfxPooledObject
    {
        private ParticleSystem[] particleSystems;
        private Animator vfxAnimator;

        private int counter = 0;
        private bool released = false;

        public void ResetForFightEffectPool()
        {
            released = false;
            counter = 0;
        }

        protected void Start()
        {
            particleSystems = GetComponentsInChildren<ParticleSystem>();
            vfxAnimator = GetComponent<Animator>();
        }

        protected void Update()
        {
            if (released) return;
            
            // CheckParticles runs first and advances the counter on every frame. The animator is
            // consulted only after the particles report finished, and an object with neither
            // component is released on its first Update.
            bool releaseMe = CheckParticles() && CheckAnimator();

            if (releaseMe)
            {
                released = true;
                FightEffectPoolManager.Release(gameObject);
            }
        }

        private bool CheckAnimator()
        {
            if (vfxAnimator == null) return true;

            AnimatorStateInfo animatorStateInfo = vfxAnimator.GetCurrentAnimatorStateInfo(0);
            return animatorStateInfo.normalizedTime >= 1.0f;
        }

        private bool CheckParticles()
        {
            if (particleSystems == null || particleSystems.Length == 0) return true;

            //only check every 10 frames as the IsAlive method in particle systems is slow
            if (++counter % 10 != 0) return false;

            for (int i = 0; i < particleSystems.Length; i++)
            {
                if (particleSystems[i].IsAlive())
                {
                    return false;
                }
            }

            return true;
        }
    }
}
