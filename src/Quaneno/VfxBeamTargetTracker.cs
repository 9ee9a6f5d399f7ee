/*
 * Bends a Bezier spline between two tracked transforms each frame and re-renders the line along
 * it, in edit mode too. Callers set the start and end targets, and Update does nothing until both
 * are set. The first two control points follow the start target plus its anchor and control
 * offsets, and the last two follow the end target. The light is kept midway between control points
 * one and two. The pool reset clears both targets, so a reused beam stays idle until it is given
 * new targets.
 */
using Pellabex.Bezier;
using UnityEngine;

namespace Pellabex.Quaneno
{
    [ExecuteInEditMode]
    [RequireComponent(typeof(BezierSpline))]
    [RequireComponent(typeof(LineSegmentDecorator))]
    public class VfxBeamTargetTracker : MonoBehaviour, IVfxPooledObject
    {
        [SerializeField] private TrackingInfo startTrackingInfo;
        [SerializeField] private TrackingInfo endTrackingInfo;
        [SerializeField] private Light light;

        private BezierSpline bezierSpine;
        private LineSegmentDecorator lineSegmentDecorator;
        private bool flipControlOffset;

        public void SetStartTarget(Transform target, bool flipControlOffset)
        {
            startTrackingInfo.targetTransform = target;
            this.flipControlOffset = flipControlOffset;
        }

        public void SetEndTarget(Transform target)
        {
            endTrackingInfo.targetTransform = target;
        }

        private void Awake()
        {
            bezierSpine = GetComponent<BezierSpline>();
            lineSegmentDecorator = GetComponent<LineSegmentDecorator>();
        }

        private void Update()
        {
            if (startTrackingInfo.targetTransform == null || endTrackingInfo.targetTransform == null) return;

            if (startTrackingInfo.targetTransform != null)
            {
                var pos = startTrackingInfo.targetTransform.position + startTrackingInfo.anchorOffset;
                bezierSpine.SetControlPoint(0, pos);
                var offset = startTrackingInfo.controlOffset;
                // Mirrors the start tangent on x; for example, a control offset of (2, 1, 0)
                // becomes (-2, 1, 0).
                if (flipControlOffset) offset.x *= -1;
                bezierSpine.SetControlPoint(1, pos + offset);
                // Point 2 is not written in this block. If the spline has four control points,
                // point 2 is the end's control point, which is set later in this frame, so the
                // light uses its position from the previous frame.
                light.transform.position = Vector3.Lerp(bezierSpine.GetControlPoint(2), bezierSpine.GetControlPoint(1), 0.5f);
            }

            if (endTrackingInfo.targetTransform != null)
            {
                var pos = endTrackingInfo.targetTransform.position + endTrackingInfo.anchorOffset;
                bezierSpine.SetControlPoint(bezierSpine.ControlPointCount - 1, pos);
                bezierSpine.SetControlPoint(bezierSpine.ControlPointCount - 2, pos + endTrackingInfo.controlOffset);
            }

            lineSegmentDecorator.Render();
        }

        public void ResetForFightEffectPool()
        {
            startTrackingInfo.targetTransform = null;
            endTrackingInfo.targetTransform = null;
        }

        [System.Serializable]
        public class TrackingInfo
        {
            public Transform targetTransform;
            public Vector3 anchorOffset;
            public Vector3 controlOffset;
        }
    }
}
