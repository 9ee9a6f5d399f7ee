/*
 * Stops a pooled effect's particle systems on request and returns the object to the fight effect
 * pool once all their particles have died. Stop halts emission, hides the listed objects and sets
 * the stop flag. Update then polls the systems until none is alive and releases the object.
 * ResetForFightEffectPool shows the hidden objects again and clears the flags and counter, so a
 * reused instance starts over.
 */
using UnityEngine;

namespace Pellabex.Quaneno
{
    [RequireComponent(typeof(ParticleSystem))]
    public class ManualReleaseParticleSystem : MonoBehaviour, IVfxPooledObject, IManualReleaseObject
    {
        [SerializeField] private bool stopOnMoveChange;
        [SerializeField] private bool stopOnImpact;
        [SerializeField] private GameObject[] hideObjects;

        public bool StopOnMoveChange { get { return stopOnMoveChange; } }
        public bool StopOnImpact { get { return stopOnImpact; } }

        private ParticleSystem[] particleSystems;
        private bool released = false;
        private int counter;

        private bool stop;

        private void Start()
        {
            // The cached array includes the system on this object as well as those on its
            // children. Systems added after Start are neither stopped nor polled.
            particleSystems = GetComponentsInChildren<ParticleSystem>();
        }

        private void Update()
        {
            if (released) return;
            if (!stop) return;
            // The counter only advances while stopped, so liveness is checked on the 5th, 10th,
            // 15th and later frames after Stop.
            if (++counter % 5 != 0) return;

            for (int i = 0; i < particleSystems.Length; i++)
            {
                if (particleSystems[i].IsAlive())
                {
                    return;
                }
            }

            // Update returns early while this flag is set, so it does not release the object again
            // until ResetForFightEffectPool clears the flag.
            released = true;
            FightEffectPoolManager.Release(gameObject);
        }

        public void Stop()
        {
            for (int i = 0; i < particleSystems.Length; i++)
            {
                particleSystems[i].Stop();
            }

            if (hideObjects != null)
            {
                foreach (GameObject hideObject in hideObjects)
                {
                    hideObject.SetActive(false);
                }
            }

            stop = true;
        }

        public void ResetForFightEffectPool()
        {
            if (hideObjects != null)
            {
                foreach (GameObject hideObject in hideObjects)
                {
                    hideObject.SetActive(true);
                }
            }

            stop = false;
            released = false;
            counter = 0;
        }
    }
}
