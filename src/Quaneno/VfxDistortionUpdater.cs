/*
 * Animates a distortion material from a curve sampled at the particle system's time over its start
 * lifetime, in edit mode too.
 */
using UnityEngine;

namespace Pellabex.Quaneno
{
    [ExecuteInEditMode]
    [RequireComponent(typeof(ParticleSystem))]
    public class VfxDistortionUpdater : MonoBehaviour
    {
        private ParticleSystem ps;
        [SerializeField] private AnimationCurve distortionCurve;
        [SerializeField] private Material material;

        private void Awake()
        {
            ps = GetComponent<ParticleSystem>();
        }

        private void Update()
        {
            var animYPos = distortionCurve.Evaluate(ps.time / ps.startLifetime);
            // A curve value of 1 gives _BumpAmt 128 and _FPOW 0, while 0 gives 0 and 10, so the
            // two properties move in opposite directions.
            material.SetFloat(Utils.ShaderPropertyIDs._BumpAmt, animYPos * 128);
            material.SetFloat(Utils.ShaderPropertyIDs._FPOW, (1 - animYPos) * 10);
        }
    }
}
