/*
 * Moves or rotates a target transform over a particle system's playback. Update derives a 0..1
 * progress value from the system's elapsed time, the same way the material tracker does, and
 * UpdateProgress passes it to each of four serialized trackers whose enabled flag is set. Each
 * tracker maps progress through three per-axis curves and ranges, and writes world or local
 * rotation in degrees, or world or local position. Trackers run in a fixed order, so if world and
 * local versions of the same quantity are both enabled, the local write comes last and is the one
 * that remains.
 */
using System;
using UnityEngine;

namespace Pellabex.Quaneno
{
    [ExecuteInEditMode]
    public class VfxTransformParticleTracker : MonoBehaviour
    {

        /// <summary>
        /// Only Update assigns this. Without a particle system it stays at its last value, 0 if
        /// never set.
        /// </summary>
        private System.Single Progress { get; set; }

        [SerializeField] private Transform targetTransform;
        [SerializeField] private ParticleSystem targetParticleSystem;
        [SerializeField] private EulerRotationTracker eulerRotationTracker;
        [SerializeField] private EulerLocalRotationTracker eulerLocalRotationTracker;
        [SerializeField] private PositionTracker positionTracker;
        [SerializeField] private LocalPositionTracker localPositionTracker;

        /// <summary>
        /// Because of ExecuteInEditMode, this also runs in the editor. At time 1.5 with start
        /// lifetime 2, progress is 0.75, and values past the lifetime clamp to 1.
        /// </summary>
        private void Update()
        {
            if (targetParticleSystem != null)
            {
                Progress = Mathf.Clamp01(targetParticleSystem.time / targetParticleSystem.startLifetime);
            }

            UpdateProgress();
        }

        /// <summary>
        /// Each tracker field is read without a null check, so all four must exist even when
        /// disabled. targetTransform is what gets written.
        /// </summary>
        public void UpdateProgress()
        {
            if (eulerRotationTracker.enabled)
            {
                eulerRotationTracker.Update(targetTransform, Progress);
            }

            if (eulerLocalRotationTracker.enabled)
            {
                eulerLocalRotationTracker.Update(targetTransform, Progress);
            }

            if (positionTracker.enabled)
            {
                positionTracker.Update(targetTransform, Progress);
            }

            if (localPositionTracker.enabled)
            {
                localPositionTracker.Update(targetTransform, Progress);
            }
        }

        /// <summary>
        /// Shared per-axis data. The default curves are constant 1 with range 0..1, so an enabled
        /// tracker left at its defaults writes 1 on every axis.
        /// </summary>
        [Serializable]
        public abstract class Tracker
        {
            public bool enabled;
            public abstract void Update(Transform transform, float progress);

            [SerializeField] protected AnimationCurve curveX = AnimationCurve.Linear(0f, 1f, 1f, 1f);
            [SerializeField] protected AnimationCurve curveY = AnimationCurve.Linear(0f, 1f, 1f, 1f);
            [SerializeField] protected AnimationCurve curveZ = AnimationCurve.Linear(0f, 1f, 1f, 1f);

            [SerializeField] protected Vector2 rangeX = new Vector2(0f, 1f);
            [SerializeField] protected Vector2 rangeY = new Vector2(0f, 1f);
            [SerializeField] protected Vector2 rangeZ = new Vector2(0f, 1f);

            /// <summary>
            /// Returns range.x at curve value 0 and range.y at 1. With range (0, 360) and a curve
            /// value of 0.25, the result is 90. Curve values are not clamped.
            /// </summary>
            protected static float GetScaledValue(AnimationCurve curve, Vector2 scaling, float progress)
            {
                return scaling.x + curve.Evaluate(progress) * (scaling.y - scaling.x);
            }
        }

        [Serializable]
        public class EulerRotationTracker : Tracker
        {
            public override void Update(Transform transform, float progress)
            {
                // Quaternion.Euler takes degrees, so the ranges for this tracker are in degrees.
                transform.rotation = Quaternion.Euler(
                    GetScaledValue(curveX, rangeX, progress),
                    GetScaledValue(curveY, rangeY, progress),
                    GetScaledValue(curveZ, rangeZ, progress));
            }
        }

        [Serializable]
        public class EulerLocalRotationTracker : Tracker
        {
            public override void Update(Transform transform, float progress)
            {
                transform.localRotation = Quaternion.Euler(
                    GetScaledValue(curveX, rangeX, progress),
                    GetScaledValue(curveY, rangeY, progress),
                    GetScaledValue(curveZ, rangeZ, progress));
            }
        }

        [Serializable]
        public class PositionTracker : Tracker
        {
            public override void Update(Transform transform, float progress)
            {
                // Sets an absolute world position, so the transform's parent does not affect the
                // result.
                transform.position = new Vector3(
                    GetScaledValue(curveX, rangeX, progress),
                    GetScaledValue(curveY, rangeY, progress),
                    GetScaledValue(curveZ, rangeZ, progress));
            }
        }

        [Serializable]
        public class LocalPositionTracker : Tracker
        {
            public override void Update(Transform transform, float progress)
            {
                transform.localPosition = new Vector3(
                    GetScaledValue(curveX, rangeX, progress),
                    GetScaledValue(curveY, rangeY, progress),
                    GetScaledValue(curveZ, rangeZ, progress));
            }
        }
    }
}
