/*
 * Drives a global darkening shader effect from a curve, sampled at the particle system's time
 * divided by its start lifetime, in edit mode too. The global keyword stays on only while the
 * curve value is positive, and _DarkenAmount is set to one minus that value every frame. Disabling
 * or destroying the component turns the keyword off, so the darkening does not outlast it.
 */
using Pellabex.Utils;
using UnityEngine;

namespace Pellabex.Quaneno
{
    [ExecuteInEditMode]
    public class VfxDarkenUpdater : MonoBehaviour
    {
        public AnimationCurve curve;
        public ParticleSystem particleSystem;

        private void OnDestroy()
        {
            Shader.DisableKeyword(ShaderKeywords.DARKEN_ON);
        }

        private void OnDisable()
        {
            Shader.DisableKeyword(ShaderKeywords.DARKEN_ON);
        }

        private void Update()
        {
            var animYPos = curve.Evaluate(particleSystem.time / particleSystem.startLifetime);
            if (animYPos > 0 && !Shader.IsKeywordEnabled(ShaderKeywords.DARKEN_ON))
            {
                Shader.EnableKeyword(ShaderKeywords.DARKEN_ON);
            }
            else if (animYPos <= 0 && Shader.IsKeywordEnabled(ShaderKeywords.DARKEN_ON))
            {
                Shader.DisableKeyword(ShaderKeywords.DARKEN_ON);
            }
            Shader.SetGlobalFloat(ShaderPropertyIDs._DarkenAmount, 1 - animYPos);
        }
    }
}
