/*
 * Fades a renderer's material alpha from 1 toward 0 and then returns the object to the fight
 * effect pool. Render starts the sequence. The object first stays fully visible for the alive
 * duration. The alpha property then falls linearly over the fade duration, and the object is
 * released once both timers have run out. The pool reset stops the fade and sets alpha back to 1.
 */
using UnityEngine;

namespace Pellabex.Quaneno
{
    public class VfxFader : MonoBehaviour, IVfxPooledObject
    {
        [SerializeField] private float fadeDuration = 1f;
        [SerializeField] private float aliveDuration;
        [SerializeField] private Renderer targetRenderer;
        [SerializeField] private string alphaProperty;

        private Material material;
        private bool fade;
        private float activeFadeDuration;
        private float activeFadeTime;
        private float activeAliveTime;

        private void Start()
        {
            // Reading Renderer.material gives this renderer its own material instance, so changing
            // alpha does not affect other renderers that share the asset.
            material = targetRenderer.material;
        }

        private void Update()
        {
            if (fade)
            {
                if (activeAliveTime > 0)
                {
                    activeAliveTime -= Time.deltaTime;
                    return;
                }

                if (activeFadeTime > 0)
                {
                    // Alpha is the remaining fraction of the fade. For example, 0.25 s left of a 1
                    // s fade gives 0.25.
                    var alpha = activeFadeTime / activeFadeDuration;
                    material.SetFloat(alphaProperty, alpha);
                    activeFadeTime -= Time.deltaTime;
                }

                if (activeFadeTime <= 0 && activeAliveTime <= 0)
                {
                    FightEffectPoolManager.Release(gameObject);
                }
            }
        }

        public void Render(float fadeDuration, float aliveDuration)
        {
            this.fade = true;
            this.activeFadeDuration = fadeDuration;
            this.activeFadeTime = fadeDuration;
            this.activeAliveTime = aliveDuration;
        }

        public void Render()
        {
            Render(fadeDuration, aliveDuration);
        }

        public void ResetForFightEffectPool()
        {
            fade = false;
            material.SetFloat(alphaProperty, 1);
        }
    }
}
