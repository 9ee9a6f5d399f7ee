/*
 * Keeps a UI bubble near the screen position of a world transform and turns a caret from the
 * bubble toward that point. Init caches this RectTransform and the parent Canvas and sets the
 * target, and Update does nothing until all three exist. Each frame the target is converted into
 * this rect's local space and shifted by bubbleOffset. It can then be pulled toward a
 * viewport-relative anchor (axis offset), smoothed with start/stop hysteresis (axis spring) and
 * pinned to chosen edges (axis clamp). Finally it is pushed back inside the viewport. The Enable
 * and Disable methods switch the three optional passes at runtime.
 */
using Pellabex.Utils;
using System;
using UnityEngine;
using UnityEngine.UI;


namespace Pellabex.UI
{
    [ExecuteInEditMode]
    public class BubbleView : MonoBehaviour
    {
        /// <summary>
        /// Selects the viewport edges the clamp pass pins the bubble to. offset.x is shared by Left
        /// and Right, and offset.y by Bottom and Top.
        /// </summary>
        [Serializable]
        public class AxisClampSettings
        {
            [EnumFlags] public BubbleEdge axis;
            public Vector2 offset = Vector2.zero;

            public AxisClampSettings(BubbleEdge axis, Vector2 offset)
            {
                this.axis = axis;
                this.offset = offset;
            }
        }
		/// <summary>
		/// offset is a fraction of the viewport size measured from its min corner. springStrength
		/// is the Lerp weight from that anchor toward the target, so 0 keeps the anchor and 1 keeps
		/// the target. In this pass the Horizontal flag governs the y coordinate and Vertical
		/// governs x.
		/// </summary>
		[Serializable]
        public class AxisOffsetSettings
        {
            [EnumFlags] public BubbleAxis axis;
            public Vector2 offset = Vector2.zero;
            [Range(0, 1)]public float springStrength = 0.2f;
            public Vector2 movementDamping = new Vector2(0.2f, 0.2f);
            public float movementStartTolerance = 20;
            public float movementStopTolerance = 2;

            public AxisOffsetSettings(BubbleAxis axis, Vector2 offset, float springStrength, Vector2 movementDamping, float movementStartTolerance, float movementStopTolerance)
            {
                this.axis = axis;
                this.offset = offset;
                this.springStrength = springStrength;
                this.movementDamping = movementDamping;
                this.movementStartTolerance = movementStartTolerance;
                this.movementStopTolerance = movementStopTolerance;
            }
        }
		
				
        /// <summary>
        /// movementDamping is the SmoothStep fraction moved toward the target each frame. An axis
        /// starts moving once its gap exceeds movementStartTolerance and stops once the gap falls
        /// below movementStopTolerance. As in the offset pass, Horizontal governs y and Vertical
        /// governs x.
        /// </summary>
        [Serializable]
        public class AxisSpringSettings
        {
            [EnumFlags] public BubbleAxis axis;
            [Range(0, 1)]
            public float movementDamping = 0.1f;
            public float movementStartTolerance = 20;
            public float movementStopTolerance = 2;

            public AxisSpringSettings(BubbleAxis axis, float movementDamping, float movementStartTolerance, float movementStopTolerance)
            {
                this.axis = axis;
                this.movementDamping = movementDamping;
                this.movementStartTolerance = movementStartTolerance;
                this.movementStopTolerance = movementStopTolerance;
            }
        }

        /// <summary>
        /// distanceRange maps the caret line length onto 0 to 1, and lengthRange turns that
        /// fraction into the caret's width.
        /// </summary>
        [Serializable]
        public class CaretSettings
        {
            public Vector2 lengthRange = new Vector2(100, 300);
            public Vector2 distanceRange = new Vector2(100, 500);

            public CaretSettings(Vector2 lengthRange, Vector2 distanceRange)
            {
                this.lengthRange = lengthRange;
                this.distanceRange = distanceRange;
            }
        }

        /// <summary>
        /// This is read each frame, so changing it through SetTarget moves the bubble on the next
        /// Update.
        /// </summary>
        [SerializeField] private Transform targetWorldTransform;
        [SerializeField] private Vector2 bubbleOffset;
        /// <summary>
        /// Its rect gives the bounds the clamp and final passes keep the bubble within. It is
        /// compared directly with bounds measured relative to this object.
        /// </summary>
        [SerializeField] private RectTransform viewPort;
        [SerializeField] private RectTransform bubble;
        /// <summary>
        /// The bubble's extent is measured from innerBubble, while the bubble RectTransform is the
        /// one that gets moved.
        /// </summary>
        [SerializeField] private RectTransform innerBubble;
        [SerializeField] private RectTransform caret;
        [SerializeField] public bool useAxisClamp;
        [SerializeField] private AxisClampSettings axisClampSettings;
        [SerializeField] private bool useAxisOffset;
        [SerializeField] private AxisOffsetSettings axisOffsetSettings;
        [SerializeField] private bool useAxisSpring;
        [SerializeField] private AxisSpringSettings axisSpringSettings;
        [SerializeField] private CaretSettings caretSettings;

        private RectTransform rectTransform;
        private Canvas canvas;
        /// <summary>
        /// Per-axis flags saying whether the spring pass is moving that axis. They persist across
        /// frames, which creates the gap between the start and stop tolerances.
        /// </summary>
        private BubbleAxis axisSpringActivated;
        /// <summary>
        /// The same start/stop state for the offset pass, kept separately so the two passes switch
        /// independently.
        /// </summary>
        private BubbleAxis axisOffsetActivated;

        /// <summary>
        /// Update has no effect until this is called. The canvas found here supplies the
        /// worldCamera used for the screen-to-local conversion.
        /// </summary>
        public void Init(Transform targetTransform)
        {
            rectTransform = GetComponent<RectTransform>();
            canvas = GameObjectUtils.GetParentCanvasGameObject(gameObject).GetComponent<Canvas>();
            SetTarget(targetTransform);
        }


        private void Update()
        {
            if (rectTransform == null || canvas == null || targetWorldTransform == null)
            {
                return;
            }

            Vector2 screenTargetPositionLocal;
            // The target is projected with Camera.main but mapped into rect space with the
            // canvas's worldCamera. The result is in this object's local coordinates.
            RectTransformUtility.ScreenPointToLocalPointInRectangle(rectTransform, Camera.main.WorldToScreenPoint(targetWorldTransform.position), canvas.worldCamera, out screenTargetPositionLocal);
            // This keeps the point before bubbleOffset, so the caret aims at the target itself
            // rather than at the shifted spot.
            Vector2 targetPositionLocal = screenTargetPositionLocal;

            screenTargetPositionLocal += bubbleOffset;
            // Last frame's final position, read before it is overwritten. The offset and spring
            // passes measure their gaps from it.
            Vector2 currentBubblePosition = bubble.anchoredPosition;
            // The bubble is placed at the raw target first; the clamp and the final pass measure
            // it again where the offset and spring passes leave it.
            bubble.anchoredPosition = screenTargetPositionLocal;

            Bounds bubbleBounds = RectTransformUtility.CalculateRelativeRectTransformBounds(rectTransform, innerBubble);
            Rect parentRect = viewPort.rect;

            if (useAxisOffset)
            {
                // Anchor = viewport min + size × offset. For example, an 800×600 viewport with min
                // (-400, -300) and offset (0.5, 0.9) gives (0, 240).
                Vector2 offsetValues = parentRect.size;
                offsetValues.Scale(axisOffsetSettings.offset);
                offsetValues = offsetValues + parentRect.min;

                Vector2 offsetPosition = screenTargetPositionLocal;
                // With springStrength 0.2, the desired point lies 20% of the way from the anchor
                // to the shifted target.
                Vector2 dampedPosition = Vector2.Lerp(offsetValues, offsetPosition, axisOffsetSettings.springStrength);

                if (axisOffsetSettings.axis.HasFlag(BubbleAxis.Horizontal))
                {
                    // A stopped axis starts only when the gap exceeds the start tolerance, and a
                    // moving axis stops only when the gap drops below the stop tolerance. With 20
                    // and 2, a gap of 10 keeps whatever state the axis already has.
                    float diff = Mathf.Abs(dampedPosition.y - currentBubblePosition.y);
                    if (!axisOffsetActivated.HasFlag(BubbleAxis.Horizontal) && diff > axisOffsetSettings.movementStartTolerance)
                    {
                        axisOffsetActivated |= BubbleAxis.Horizontal;
                    }
                    else if (axisOffsetActivated.HasFlag(BubbleAxis.Horizontal) && diff < axisOffsetSettings.movementStopTolerance)
                    {
                        axisOffsetActivated &= (~BubbleAxis.Horizontal);
                    }

                    if (axisOffsetActivated.HasFlag(BubbleAxis.Horizontal))
                    {
                        // SmoothStep eases part of the way each frame. For example, damping 0.2
                        // gives a weight of 0.104, so going from 0 toward 100 lands at about 10.4.
                        dampedPosition.y = Mathf.SmoothStep(currentBubblePosition.y, dampedPosition.y, axisOffsetSettings.movementDamping.y);
                    }
                    else
                    {
                        // While the axis is idle it stays exactly where it was last frame, so
                        // small target jitter leaves the bubble still.
                        dampedPosition.y = currentBubblePosition.y;
                    }

                    screenTargetPositionLocal.y = dampedPosition.y;
                }

                if (axisOffsetSettings.axis.HasFlag(BubbleAxis.Vertical))
                {
                    float diff = Mathf.Abs(dampedPosition.x - currentBubblePosition.x);
                    if (!axisOffsetActivated.HasFlag(BubbleAxis.Vertical) && diff > axisOffsetSettings.movementStartTolerance)
                    {
                        axisOffsetActivated |= BubbleAxis.Vertical;
                    }
                    else if (axisOffsetActivated.HasFlag(BubbleAxis.Vertical) && diff < axisOffsetSettings.movementStopTolerance)
                    {
                        axisOffsetActivated &= (~BubbleAxis.Vertical);
                    }

                    if (axisOffsetActivated.HasFlag(BubbleAxis.Vertical))
                    {
                        dampedPosition.x = Mathf.SmoothStep(currentBubblePosition.x, dampedPosition.x, axisOffsetSettings.movementDamping.x);
                    }
                    else
                    {
                        dampedPosition.x = currentBubblePosition.x;
                    }

                    screenTargetPositionLocal.x = dampedPosition.x;
                }
            }

            if (useAxisSpring)
            {
                // The gap is taken after the offset pass, so with both passes on, the spring
                // smooths the offset-adjusted point. Both axes use this one vector, computed
                // before either coordinate changes.
                Vector2 diffVector = screenTargetPositionLocal - currentBubblePosition;

                if (axisSpringSettings.axis.HasFlag(BubbleAxis.Horizontal))
                {
                    if (!axisSpringActivated.HasFlag(BubbleAxis.Horizontal) && Mathf.Abs(diffVector.y) > axisSpringSettings.movementStartTolerance)
                    {
                        axisSpringActivated |= BubbleAxis.Horizontal;
                    }
                    else if (axisSpringActivated.HasFlag(BubbleAxis.Horizontal) && Mathf.Abs(diffVector.y) < axisSpringSettings.movementStopTolerance)
                    {
                        axisSpringActivated &= (~BubbleAxis.Horizontal);
                    }

                    if (axisSpringActivated.HasFlag(BubbleAxis.Horizontal))
                    {
                        // With the default damping of 0.1 the SmoothStep weight is 0.028, so a
                        // 100-unit gap closes by 2.8 units per frame while the axis is active.
                        screenTargetPositionLocal.y = Mathf.SmoothStep(currentBubblePosition.y, screenTargetPositionLocal.y, axisSpringSettings.movementDamping);
                    }
                    else
                    {
                        screenTargetPositionLocal.y = currentBubblePosition.y;
                    }
                }

                if (axisSpringSettings.axis.HasFlag(BubbleAxis.Vertical))
                {
                    if (!axisSpringActivated.HasFlag(BubbleAxis.Vertical) && Mathf.Abs(diffVector.x) > axisSpringSettings.movementStartTolerance)
                    {
                        axisSpringActivated |= BubbleAxis.Vertical;
                    }
                    else if (axisSpringActivated.HasFlag(BubbleAxis.Vertical) && Mathf.Abs(diffVector.x) < axisSpringSettings.movementStopTolerance)
                    {
                        axisSpringActivated &= (~BubbleAxis.Vertical);
                    }

                    if (axisSpringActivated.HasFlag(BubbleAxis.Vertical))
                    {
                        screenTargetPositionLocal.x = Mathf.SmoothStep(currentBubblePosition.x, screenTargetPositionLocal.x, axisSpringSettings.movementDamping);
                    }
                    else
                    {
                        screenTargetPositionLocal.x = currentBubblePosition.x;
                    }
                }
            }

            // The clamp offsets use the bounds measured at the position after the offset and
            // spring passes.
            if (useAxisClamp)
            {
                // The bubble is moved to the candidate position first, because the bounds are read
                // from the live RectTransforms.
                bubble.anchoredPosition = screenTargetPositionLocal;
                bubbleBounds = RectTransformUtility.CalculateRelativeRectTransformBounds(rectTransform, innerBubble);
                Vector2 clampPosition = screenTargetPositionLocal;

                if (axisClampSettings.axis.HasFlag(BubbleEdge.Left))
                {
                    // This moves the left edge to exactly offset.x inside the viewport, whether or
                    // not it was outside. For example, viewport min -400, bubble min -380 and
                    // offset 10 shift x by -10, so the edge lands at -390.
                    clampPosition.x += parentRect.min.x - bubbleBounds.min.x + axisClampSettings.offset.x;
                }
                if (axisClampSettings.axis.HasFlag(BubbleEdge.Right))
                {
                    // Right and Top subtract the overshoot plus the offset, so a positive offset
                    // pulls those edges inward as well.
                    clampPosition.x -= (bubbleBounds.max.x - parentRect.max.x) + axisClampSettings.offset.x;
                }
                if (axisClampSettings.axis.HasFlag(BubbleEdge.Bottom))
                {
                    clampPosition.y += parentRect.min.y - bubbleBounds.min.y + axisClampSettings.offset.y;
                }
                if (axisClampSettings.axis.HasFlag(BubbleEdge.Top))
                {
                    clampPosition.y -= bubbleBounds.max.y - parentRect.max.y + axisClampSettings.offset.y;
                }

                screenTargetPositionLocal = clampPosition;
            }

            // The final pass re-measures at the clamped position and shifts only edges that lie
            // outside the viewport. All four checks use this single measurement.
            bubble.anchoredPosition = screenTargetPositionLocal;

            bubbleBounds = RectTransformUtility.CalculateRelativeRectTransformBounds(rectTransform, innerBubble);
            parentRect = viewPort.rect;

            if (bubbleBounds.min.x < parentRect.min.x)
            {
                screenTargetPositionLocal.x += parentRect.min.x - bubbleBounds.min.x;
            }
            if (bubbleBounds.max.x > parentRect.max.x)
            {
                screenTargetPositionLocal.x -= (bubbleBounds.max.x - parentRect.max.x);
            }
            if (bubbleBounds.min.y < parentRect.min.y)
            {
                screenTargetPositionLocal.y += parentRect.min.y - bubbleBounds.min.y;
            }
            if (bubbleBounds.max.y > parentRect.max.y)
            {
                screenTargetPositionLocal.y -= (bubbleBounds.max.y - parentRect.max.y);
            }

            bubble.anchoredPosition = screenTargetPositionLocal;

            // The caret line runs from the final bubble position to the unshifted target, and its
            // angle in degrees rotates the caret about z.
            Vector2 caretLine = targetPositionLocal - screenTargetPositionLocal;
            float angle = Mathf.Atan2(caretLine.y, caretLine.x);
            caret.localRotation = Quaternion.Euler(0, 0, angle * Mathf.Rad2Deg);

            // Normalised distance: with the defaults, a 300-unit line gives (300 - 100) / 400 =
            // 0.5 and a width of Lerp(100, 300, 0.5) = 200. Mathf.Lerp clamps, so distances
            // outside 100 to 500 give 100 or 300.
            float caretLengthFactor = (caretLine.magnitude - caretSettings.distanceRange.x) / (caretSettings.distanceRange.y - caretSettings.distanceRange.x);
            Vector2 caretSize = caret.sizeDelta;
            caretSize.x = Mathf.Lerp(caretSettings.lengthRange.x, caretSettings.lengthRange.y, caretLengthFactor);
            caret.sizeDelta = caretSize;
        }

        /// <summary>
        /// A null target makes Update return early, leaving the bubble where it was.
        /// </summary>
        public void SetTarget(Transform targetWorldTransform)
        {
            this.targetWorldTransform = targetWorldTransform;
        }

        /// <summary>
        /// Turns the pass on and replaces the settings object. The spring and clamp overloads
        /// follow the same pattern.
        /// </summary>
        public void EnableAxisOffset(AxisOffsetSettings settings)
        {
            EnableAxisOffset();
            this.axisOffsetSettings = settings;
        }
		
        public void EnableAxisSpring(AxisSpringSettings settings)
        {
            EnableAxisSpring();
            this.axisSpringSettings = settings;
        }
		
        public void EnableAxisClamp(AxisClampSettings settings)
        {
            EnableAxisClamp();
            this.axisClampSettings = settings;
        }

        public void EnableAxisOffset()
        {
            useAxisOffset = true;
        }

        public void EnableAxisSpring()
        {
            useAxisSpring = true;
        }

        public void EnableAxisClamp()
        {
            useAxisClamp = true;
        }

        public void DisableAxisOffset()
        {
            useAxisOffset = false;
        }

        public void DisableAxisSpring()
        {
            useAxisSpring = false;
        }

        public void DisableAxisClamp()
        {
            useAxisClamp = false;
        }

        /// <summary>
        /// Copies the two ranges into the existing caretSettings rather than keeping the passed
        /// object, then shows the caret.
        /// </summary>
        public void EnableCaret(CaretSettings settings)
        {
            caretSettings.distanceRange = settings.distanceRange;
            caretSettings.lengthRange = settings.lengthRange;
            EnableCaret();
        }

        public void EnableCaret()
        {
            caret.gameObject.SetActive(true);
        }

        /// <summary>
        /// Only hides the caret's GameObject. Update still rotates and resizes it each frame.
        /// </summary>
        public void DisableCaret()
        {
            caret.gameObject.SetActive(false);
        }

        /// <summary>
        /// The offset is added in local units to the projected target before any other pass.
        /// </summary>
        public void SetOffset(Vector2 offset)
        {
            bubbleOffset = offset;
        }
    }
}
