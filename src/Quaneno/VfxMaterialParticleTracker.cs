/*
 * Animates shader properties of one material over a particle system's playback. Each frame, Update
 * turns the system's elapsed time into a progress value from 0 to 1. UpdateProgress then hands
 * that value and the target material to every tracker in six serialized lists, and each tracker
 * maps progress through its curves and writes one property. Awake must resolve each tracker's
 * shader id through Init before the first UpdateProgress. The lists run in a fixed order, so if
 * trackers in two lists name the same property, the later list's value is the one that remains.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Random = UnityEngine.Random;

namespace Pellabex.Quaneno
{
    [ExecuteInEditMode]
    public class VfxMaterialParticleTracker : MonoBehaviour
    {
        /// <summary>
        /// Base for one property binding. propertyName is set in the inspector, and Init caches its
        /// shader id in propertyId, which subclasses pass to the material setters. The base Update
        /// writes nothing.
        /// </summary>
        [Serializable]
        public class Tracker
        {
            [SerializeField] protected string propertyName;
            protected int propertyId;

            public void Init()
            {
                propertyId = Shader.PropertyToID(propertyName);
            }

            public virtual void Update(Material material, float progress)
            {
            }

            /// <summary>
            /// Maps the curve's value onto the range: range.x at curve value 0 and range.y at 1.
            /// With scaling (2, 6) and a curve value of 0.5, the result is 2 + 0.5 * 4 = 4. Curve
            /// values outside 0..1 are not clamped and land outside the range, and a range whose y
            /// is below x runs downward.
            /// </summary>
            protected static float GetScaledValue(AnimationCurve curve, Vector2 scaling, float progress)
            {
                return scaling.x + curve.Evaluate(progress) * (scaling.y - scaling.x);
            }
        }

        [Serializable]
        public class FloatRangeTracker : Tracker
        {
            /// <summary>
            /// The default curve is constant 1, so until it is edited the property receives range.y
            /// at every progress.
            /// </summary>
            [SerializeField] private AnimationCurve animationCurve = AnimationCurve.Linear(0f, 1f, 1f, 1f);
            [SerializeField] private Vector2 range = new Vector2(0f, 1f);

            public override void Update(Material material, float progress)
            {
                material.SetFloat(propertyId, GetScaledValue(animationCurve, range, progress));
            }
        }

        [Serializable]
        public class ColorLerpTracker : Tracker
        {
            [SerializeField] private Color startColor = Color.white;
            [SerializeField] private Color endColor = Color.white;
            [SerializeField] private AnimationCurve animationCurve = AnimationCurve.Linear(0f, 0f, 1f, 1f);

            public override void Update(Material material, float progress)
            {
                // Color.Lerp clamps its factor, so curve values outside 0..1 hold the start or end
                // color.
                material.SetColor(propertyId, Color.Lerp(startColor, endColor, animationCurve.Evaluate(progress)));
            }
        }

        [Serializable]
        public class GradientLerpTracker : Tracker
        {
            [SerializeField] private Gradient gradient;
            [SerializeField] private AnimationCurve animationCurve = AnimationCurve.Linear(0f, 0f, 1f, 1f);

            public override void Update(Material material, float progress)
            {
                // The curve reshapes progress before the gradient lookup, so a non-linear curve
                // changes how quickly the gradient's colors pass.
                float value = animationCurve.Evaluate(progress);
                Color gradientColor = gradient.Evaluate(value);
                material.SetColor(propertyId, gradientColor);
            }
        }

        [Serializable]
        public class ColorRGBATracker : Tracker
        {
            [SerializeField] private AnimationCurve red = AnimationCurve.Linear(0f, 1f, 1f, 1f);
            [SerializeField] private AnimationCurve green = AnimationCurve.Linear(0f, 1f, 1f, 1f);
            [SerializeField] private AnimationCurve blue = AnimationCurve.Linear(0f, 1f, 1f, 1f);
            [SerializeField] private AnimationCurve alpha = AnimationCurve.Linear(0f, 1f, 1f, 1f);

            public override void Update(Material material, float progress)
            {
                // Each channel is clamped to 0..1, so this tracker cannot write values above 1.
                // With the constant-1 default curves, the result is opaque white.
                var value = new Color(Mathf.Clamp01(red.Evaluate(progress)), Mathf.Clamp01(green.Evaluate(progress)),
                    Mathf.Clamp01(blue.Evaluate(progress)), Mathf.Clamp01(alpha.Evaluate(progress)));
                material.SetColor(propertyId, value);
            }
        }

        [Serializable]
        public class Vector4Tracker : Tracker
        {
            [SerializeField] private AnimationCurve x = AnimationCurve.Linear(0f, 1f, 1f, 1f);
            [SerializeField] private AnimationCurve y = AnimationCurve.Linear(0f, 1f, 1f, 1f);
            [SerializeField] private AnimationCurve z = AnimationCurve.Linear(0f, 1f, 1f, 1f);
            [SerializeField] private AnimationCurve w = AnimationCurve.Linear(0f, 1f, 1f, 1f);

            [SerializeField] private Vector2 rangeX = new Vector2(0f, 1f);
            [SerializeField] private Vector2 rangeY = new Vector2(0f, 1f);
            [SerializeField] private Vector2 rangeZ = new Vector2(0f, 1f);
            [SerializeField] private Vector2 rangeW = new Vector2(0f, 1f);

            /// <summary>
            /// Unlike the RGBA tracker, components are not clamped. Each axis has its own curve and
            /// range, scaled as in GetScaledValue.
            /// </summary>
            public override void Update(Material material, float progress)
            {
                var value = new Vector4(GetScaledValue(x, rangeX, progress), GetScaledValue(y, rangeY, progress),
                    GetScaledValue(z, rangeZ, progress), GetScaledValue(w, rangeW, progress));
                material.SetVector(propertyId, value);
            }
        }

        [Serializable]
        public class TilingoffsetTracker : Tracker
        {
            [SerializeField] private AnimationCurve tileX = AnimationCurve.Linear(0f, 1f, 1f, 1f);
            [SerializeField] private AnimationCurve tileY = AnimationCurve.Linear(0f, 1f, 1f, 1f);
            [SerializeField] private AnimationCurve offsetX = AnimationCurve.Linear(0f, 1f, 1f, 1f);
            [SerializeField] private AnimationCurve offsetY = AnimationCurve.Linear(0f, 1f, 1f, 1f);

            [SerializeField] private Vector2 rangeTileX = new Vector2(0f, 1f);
            [SerializeField] private Vector2 rangeTileY = new Vector2(0f, 1f);
            [SerializeField] private Vector2 rangeOffsetX = new Vector2(0f, 1f);
            [SerializeField] private Vector2 rangeOffsetY = new Vector2(0f, 1f);


            /// <summary>
            /// Scale and offset are set through the property name rather than propertyId, so this
            /// tracker does not depend on Init. With the default fields every curve returns 1 and
            /// each range is 0..1, which gives tiling (1, 1) and offset (1, 1).
            /// </summary>
            public override void Update(Material material, float progress)
            {
                material.SetTextureScale(propertyName,
                    new Vector2(GetScaledValue(tileX, rangeTileX, progress), GetScaledValue(tileY, rangeTileY, progress)));
                material.SetTextureOffset(propertyName,
                    new Vector2(GetScaledValue(offsetX, rangeOffsetX, progress), GetScaledValue(offsetY, rangeOffsetY, progress)));
            }
        }

        /// <summary>
        /// Only Update assigns this. Without a target particle system it keeps its last value,
        /// which stays 0 if none was ever set.
        /// </summary>
        private System.Single Progress { get; set; }

        [SerializeField] private List<FloatRangeTracker> floatTrackers;
        [SerializeField] private List<ColorRGBATracker> colorRGBATrackers;
        [SerializeField] private List<ColorLerpTracker> colorLerpTrackers;
        [SerializeField] private List<GradientLerpTracker> gradientLerpTrackers;
        [SerializeField] private List<Vector4Tracker> vectorTrackers;
        [SerializeField] private List<TilingoffsetTracker> tilingTrackers;

        /// <summary>
        /// Optional source of progress. The material below is passed to every tracker and written
        /// directly, so every renderer using this material instance sees the values.
        /// </summary>
        [SerializeField] private ParticleSystem targetParticleSystem;
        [SerializeField] private Material targetMaterial;

        /// <summary>
        /// Resolves every tracker's id once. Because of ExecuteInEditMode, this also runs in the
        /// editor. Each list is iterated without a null check, so every list must exist.
        /// </summary>
        private void Awake()
        {
            for (int i = 0; i < floatTrackers.Count; i++)
            {
                floatTrackers[i].Init();
            }

            for (int i = 0; i < colorRGBATrackers.Count; i++)
            {
                colorRGBATrackers[i].Init();
            }

            for (int i = 0; i < colorLerpTrackers.Count; i++)
            {
                colorLerpTrackers[i].Init();
            }

            for (int i = 0; i < gradientLerpTrackers.Count; i++)
            {
                gradientLerpTrackers[i].Init();
            }

            for (int i = 0; i < vectorTrackers.Count; i++)
            {
                vectorTrackers[i].Init();
            }

            for (int i = 0; i < tilingTrackers.Count; i++)
            {
                tilingTrackers[i].Init();
            }
        }

        private void Update()
        {
            if (targetParticleSystem != null)
            {
                // Elapsed time divided by the start lifetime. At time 1.5 with lifetime 2,
                // progress is 0.75. At time 3 the ratio 1.5 clamps to 1, so trackers hold their
                // end values once the lifetime has passed.
                Progress = Mathf.Clamp01(targetParticleSystem.time / targetParticleSystem.startLifetime);
            }

            UpdateProgress();
        }

        /// <summary>
        /// Public so the current progress can be pushed to the material outside the frame loop.
        /// Trackers write in list order: float, RGBA, color lerp, gradient, vector, then tiling.
        /// </summary>
        public void UpdateProgress()
        {
            for (int i = 0; i < floatTrackers.Count; i++)
            {
                floatTrackers[i].Update(targetMaterial, Progress);
            }

            for (int i = 0; i < colorRGBATrackers.Count; i++)
            {
                colorRGBATrackers[i].Update(targetMaterial, Progress);
            }

            for (int i = 0; i < colorLerpTrackers.Count; i++)
            {
                colorLerpTrackers[i].Update(targetMaterial, Progress);
            }

            for (int i = 0; i < gradientLerpTrackers.Count; i++)
            {
                gradientLerpTrackers[i].Update(targetMaterial, Progress);
            }

            for (int i = 0; i < vectorTrackers.Count; i++)
            {
                vectorTrackers[i].Update(material: targetMaterial, Progress);
            }

            for (int i = 0; i < tilingTrackers.Count; i++)
            {
                tilingTrackers[i].Update(targetMaterial, Progress);
            }
        }
    }
}
