/*
 * Watches the Animator on this object and, once its base-layer state has played through at least
 * once (normalized time 1 or more), passes the game object to FightEffectPoolManager.Release.
 */
using UnityEngine;

namespace Pellabex.Quaneno
{
    [RequireComponent(typeof(Animator))]
    public class AutoReleaseAnimator : MonoBehaviour, IVfxPooledObject
    {
        private Animator vfxAnimator;

        void Start()
        {
            vfxAnimator = GetComponent<Animator>();
        }

        void Update()
        {
            if (vfxAnimator.GetCurrentAnimatorStateInfo(0).normalizedTime >= 1.0f)
            {
                FightEffectPoolManager.Release(gameObject);
            }
        }

        public void ResetForFightEffectPool()
        {
        }
    }
}
