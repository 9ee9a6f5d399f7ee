/*
 * Polls every particle system on this object and its children, and hands the object to
 * FightEffectPoolManager once none is alive. The released flag stops a second release until
 * ResetForFightEffectPool clears it for the next use.
 */
using UnityEngine;

namespace Pellabex.Quaneno
{
    [RequireComponent(typeof(ParticleSystem))]
    public class AutoReleaseParticleSystem : MonoBehaviour, IVfxPooledObject
    {
        ParticleSystem[] particleSystems;

        private bool released = false;
        private int counter = 0;

        void Start()
        {
            particleSystems = GetComponentsInChildren<ParticleSystem>();
        }

        void Update()
        {
            if (released) return;
            // Only every tenth Update runs the IsAlive scan: counter values 1 to 9 return early
            // and 10 checks.
            if (++counter%10 != 0) return;

            for (int i = 0; i < particleSystems.Length; i++)
            {
                if (particleSystems[i].IsAlive())
                {
                    return;
                }
            }

            released = true;
            FightEffectPoolManager.Release(gameObject);
        }

        public void ResetForFightEffectPool()
        {
            released = false;
            counter = 0;
        }
    }
}
