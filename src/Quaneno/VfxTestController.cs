/*
 * Test harness that replays a death effect from an on-screen Play button. Pressing it stops the
 * particles and any threshold tween, resets the loot view, the fade keyword and the threshold,
 * then starts Play. After 0.5 seconds Play starts the particles, the death animation and the loot
 * animation, then starts Fire. After fireDelay, Fire enables the fade keyword and tweens Threshold
 * to 1 over fireDuration, copying it into the material on every tween update. When the tween
 * finishes, the character object is hidden. Start applies the same initial state as the button.
 */
using System.Collections;
using System.Collections.Generic;
using Pellabex.Utils;
using UnityEngine;

namespace Pellabex.Quaneno
{
    public class VfxTestController : MonoBehaviour
    {
        [SerializeField] private Animator animator;
        [SerializeField] private ParticleSystem particles;
        [SerializeField] private Material material;

        [SerializeField] private ParticleSystem deathBurn;
        [SerializeField] private SkinnedMeshRenderer meshRenderer;
        [SerializeField] private FightLootView fightLootView;

        [SerializeField] private float fireDelay = 0.4f;
        [SerializeField] private float fireDuration = 0.2f;

        private GoTween goTween;

        /// <summary>
        /// The tween in Fire animates this by the name "Threshold", so the property name and that
        /// string must match. OnUpdate copies the value to the shader's _Threshold.
        /// </summary>
        public float Threshold { get; set; }

        private void Start()
        {
            fightLootView.Hide();
            fightLootView.transform.localScale = new Vector3(0.8f,0.8f,0.8f);
            fightLootView.transform.rotation = Quaternion.identity;
            material.DisableKeyword(ShaderKeywords.DEATH_FADE_ON);
            Threshold = 0.0f;
            material.SetFloat("_Threshold", Threshold);
        }

        private void OnGUI()
        {
            if (GUILayout.Button("Play"))
            {
                // Makes the burn particles emit from the skinned mesh, so they appear over the
                // character's surface.
                var shape = deathBurn.shape;
                shape.skinnedMeshRenderer = meshRenderer;
                // Stops a tween still running from an earlier press before Threshold is reset, so
                // that tween cannot overwrite the reset value.
                Go.killAllTweensWithTarget(this);
                deathBurn.Stop(true);
                deathBurn.Clear(true);

                particles.Stop(true);
                particles.Clear(true);

                fightLootView.Hide();
                fightLootView.transform.localScale = new Vector3(0.8f,0.8f,0.8f);
                fightLootView.transform.rotation = Quaternion.identity;


                material.DisableKeyword(ShaderKeywords.DEATH_FADE_ON);
                Threshold = 0.0f;
                material.SetFloat("_Threshold", Threshold);

                animator.gameObject.SetActive(true);
                animator.Play("stand");
                StartCoroutine(Play());
            }
        }

        IEnumerator Play()
        {
            yield return new WaitForSeconds(0.5f);
            particles.Play(true);
            animator.Play("death");
            fightLootView.Animate(animator.transform.position);
            StartCoroutine(Fire());
        }

        IEnumerator Fire()
        {
            yield return new WaitForSeconds(fireDelay);
            material.EnableKeyword(ShaderKeywords.DEATH_FADE_ON);
            var goConfig = new GoTweenConfig();
            // Animates Threshold from its current value, 0 after a reset, up to 1.
            goConfig.floatProp("Threshold", 1.0f);
            goConfig.onUpdate(OnUpdate);
            goConfig.onComplete(OnComplete);
            goTween = Go.to(this, fireDuration, goConfig);
        }

        private void OnComplete(AbstractGoTween obj)
        {
            animator.Play("stand");
            animator.gameObject.SetActive(false);
            // Destroys the finished tween and drops the reference.
            goTween.destroy();
            goTween = null;
        }

        private void OnUpdate(AbstractGoTween obj)
        {
            material.SetFloat("_Threshold", Threshold);
        }
    }
}
