/*
 * Gives a fighter view a see-through double look: it clones a transparent material, copies the
 * fighter's texture into it and puts it on every renderer under the flip object. Each UpdateAll
 * turns a noise effect on while any other fighter is within 100 units on x, then lets the fighter
 * view update. AnimateOut starts a shrink that Update plays over a quarter second before resetting
 * the fighter view, hiding the object and removing this component.
 */
using System.Collections.Generic;
using UnityEngine;
using Pellabex.Quaneno.Enjin;
using Pellabex.Utils;

namespace Pellabex.Quaneno
{
    [RequireComponent(typeof(FighterView))]
    public class DoppelgangerView : MonoBehaviour
    {
        private FighterView fighterView;

        private Fighter fighter;
        private List<Fighter> otherFighters;

        private Material doppelgangerMaterial;

        private bool animateOut = false;
        private bool destroyed = false;
        private float scaleTime = 0f;
        private const float scaleDuration = 0.25f;

        private void Awake()
        {
            fighterView = GetComponent<FighterView>();

            // new Material copies the loaded asset, so keyword and property changes here stay off
            // the shared resource.
            doppelgangerMaterial = new Material(Resources.Load<Material>("Materials/Doppelganger_Transparent"));
            doppelgangerMaterial.SetTexture(ShaderPropertyIDs._MainTex, fighterView.CloneMaterial.mainTexture);
        }

        public void Initialise(Fighter fighter, List<Fighter> otherFighters)
        {
            this.fighter = fighter;
            this.otherFighters = otherFighters;
            
            Renderer[] renderers = fighterView.flipObject.GetComponentsInChildren<Renderer>();

            for (int i = 0, length = renderers.Length; i < length; ++i)
            {
                // Every renderer ends up with this one material, however many it had before.
                renderers[i].sharedMaterials = new Material[] { doppelgangerMaterial };
            }
        }

        private void Update()
        {
            if (animateOut && !destroyed)
            {
                scaleTime += Time.deltaTime;
                // Eases from 0 to 1 over scaleDuration, climbing slowly at first; the shrink
                // factor falls as scale rises.
                float scale = GoEaseQuintic.EaseIn(scaleTime, 0, 1, scaleDuration);

                doppelgangerMaterial.SetVector(ShaderPropertyIDs._NoiseParams, new Vector4(1, 0, 1, scale * 4f));
                doppelgangerMaterial.SetFloat(ShaderPropertyIDs._ShrinkFactor, 1f - scale);

                if (scaleTime > scaleDuration)
                {
                    fighterView.ResetForRound();

                    destroyed = true;
                    gameObject.SetActive(false);
                    Destroy(this);
                }
            }
        }

        public void UpdateAll(bool predictive)
        {
            if (animateOut)
            {
                return;
            }
            
            // Cleared on every call so the effect switches off once no fighter is close.
            if (doppelgangerMaterial.IsKeywordEnabled(ShaderKeywords.NOISE_ON))
            {
                doppelgangerMaterial.DisableKeyword(ShaderKeywords.NOISE_ON);
            }

            for (int i = 0, length = otherFighters.Count; i < length; ++i)
            {
                // Example: fighters at x 40 and 120 are 80 apart, within 100, so noise turns on.
                if (Mathf.Abs(otherFighters[i].Position.x - fighter.Position.x) > 100)
                {
                    continue;
                }
                doppelgangerMaterial.EnableKeyword(ShaderKeywords.NOISE_ON);
                break;
            }

            fighterView.UpdateAll(predictive);
        }

        public void AnimateOut()
        {
            animateOut = true;
            scaleTime = 0f;

            doppelgangerMaterial.DisableKeyword(ShaderKeywords.NOISE_ON);
            doppelgangerMaterial.EnableKeyword(ShaderKeywords.SHRINK_ON);
        }

        public FighterView GetFighterView()
        {
            return fighterView;
        }
    }
}
