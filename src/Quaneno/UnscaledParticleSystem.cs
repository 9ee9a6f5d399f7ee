/*
 * Steps the particle system by real frame time, so it keeps playing when time scale is slowed or
 * zero.
 */
using UnityEngine;

namespace Pellabex.Quaneno
{
    public class UnscaledParticleSystem : MonoBehaviour
    {
        private ParticleSystem ps;

        private void Awake()
        {
            ps = GetComponent<ParticleSystem>();
        }

        private void Update()
        {
            ps.Simulate(Time.unscaledDeltaTime, true, false);
        }
    }
}
