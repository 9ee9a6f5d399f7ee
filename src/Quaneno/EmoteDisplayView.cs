/*
 * Shows a fighter's emote as a sprite or a text bubble near the fighter's head until a timer hides
 * it. Initialize supplies the fighter, the transform to follow, the UI camera and the flip
 * setting, and must come before Show or Update. Each frame Update either pins the bubble to one
 * side in cutscene mode or projects the target into the parent rect, keeps it inside the parent
 * bounds and the limits, and eases it toward that point. Each Show restarts the hide timer.
 */
using System.Collections;
using Pellabex.Quaneno.Enjin;
using Pellabex.Utils;
using UnityEngine;

namespace Pellabex.Quaneno
{
    public class EmoteDisplayView : MonoBehaviour
    {
        [SerializeField]
        private EmoteSpriteBubbleView emoteSpriteBubbleView;

        [SerializeField]
        private EmoteTextBubbleView emoteTextBubbleView;

        /// <summary>
        /// Local-space bounds for the anchored position: x and y are the least and greatest x, w
        /// and z the least and greatest y.
        /// </summary>
        [SerializeField]
        private Vector4 limits = new Vector4(-600, 600, 170, -230);

        /// <summary>
        /// Seconds, since HideAfterDelay waits on it with WaitForSeconds.
        /// </summary>
        [SerializeField]
        private float displayDuration = 1000f;
        
        [SerializeField]
        private Vector3 headPositionOffset = new Vector3(0f, 0.4f, 0f);
        
        private Coroutine hideAfterDelayCoroutine;

        private RectTransform rectTransform;
        private Vector2 defaultPosition;
        private Camera uiCamera;

        private RectTransform parentRectTransform;
        private Bounds parentBounds;

        private Fighter fighter;

        // Always attached to the head
        private Vector3 headOffset;
        private Transform targetTransform;

        private bool cutsceneMode = false;
        
        private bool flipFighters = false;
        private Transform cacheTransform;

        private void Awake()
        {
            rectTransform = GetComponent<RectTransform>();

            parentRectTransform = transform.parent.GetComponent<RectTransform>();
            // Parent bounds are taken once here, so later resizing of the parent is not picked up.
            parentBounds = RectTransformUtility.CalculateRelativeRectTransformBounds(parentRectTransform);
        }

        private void Update()
        {
            if (cutsceneMode)
            {
                SetCutscenePosition();
                return;
            }

            if (targetTransform != null)
            {
                SetPosition(true);
            }
        }
        
        private void SetCutscenePosition()
        {
            
            Vector2 pos;
            // Example with the default limits: a fighter to the right of its opponent gets x = 580
            // and y = 0 without flipping, and x = -580 with flipping; the other side mirrors this.
            // Reads fighter.Opponent, so both must be set.
            if (fighter.Position.x > fighter.Opponent.Position.x)
            {
                if (!flipFighters)
                {
                    pos.x = limits.y - 20f;
                    pos.y = 0;
                }
                else
                {
                    pos.x = limits.x + 20f;
                    pos.y = 0;
                }
            }
            else
            {
                if (flipFighters)
                {
                    pos.x = limits.y - 20f;
                    pos.y = 0;
                }
                else
                {
                    pos.x = limits.x + 20f;
                    pos.y = 0;
                }
            }
            
            SetAnchoredPosition(false, pos);
        }

        private void SetPosition(bool forceLerp)
        {
            // Only x and y are refreshed from the serialized offset, so z stays as copied in
            // Initialize.
            headOffset.x = headPositionOffset.x;
            headOffset.y = headPositionOffset.y;
            
            if (targetTransform == null)
            {
                return;
            }
            
            Vector3 worldPosition = targetTransform.position + headOffset;
            Vector3 headViewportPosition = Camera.main.WorldToViewportPoint(worldPosition);

            // True when the point is in front of the camera and strictly inside the viewport.
            bool visible = headViewportPosition.z > 0
                           && headViewportPosition.x > 0 && headViewportPosition.x < 1
                           && headViewportPosition.y > 0 && headViewportPosition.y < 1;
            
            Vector2 screenPoint = RectTransformUtility.WorldToScreenPoint(Camera.main, worldPosition);

            Vector2 localPoint;
            RectTransformUtility.ScreenPointToLocalPointInRectangle(parentRectTransform, screenPoint, uiCamera, out localPoint);

            bool clamped = true;

            // These bounds come from the bubble's current rect, so overflow is judged from where
            // it sits now rather than from localPoint.
            Bounds localBounds = RectTransformUtility.CalculateRelativeRectTransformBounds(parentRectTransform, transform);

            if (localBounds.min.x < parentBounds.min.x)
            {
                // The pivot offset puts the bubble's edge on the parent's edge; e.g. pivot x 0.5
                // and width 200 against a parent min x of -640 gives x = -540.
                float xOffset = rectTransform.pivot.x * localBounds.size.x;
                localPoint.x = parentBounds.min.x + xOffset;
            }

            if (localBounds.max.x > parentBounds.max.x)
            {
                float xOffset = (1f - rectTransform.pivot.x) * localBounds.size.x;
                localPoint.x = parentBounds.max.x - xOffset;
            }

            if (localBounds.min.y < parentBounds.min.y)
            {
                float yOffset = rectTransform.pivot.y * localBounds.size.y;
                localPoint.y = parentBounds.min.y + yOffset;
            }

            if (localBounds.max.y > parentBounds.max.y)
            {
                float yOffset = (1f - rectTransform.pivot.y) * localBounds.size.y;
                localPoint.y = parentBounds.max.y - yOffset;
            }

            // clamped stays true only when no limit was hit; hitting one makes the bubble snap
            // instead of lerp.
            if (localPoint.x < limits.x)
            {
                localPoint.x = limits.x;
                clamped = false;
            }
            else if (localPoint.x > limits.y)
            {
                localPoint.x = limits.y;
                clamped = false;
            }

            if (localPoint.y < limits.w)
            {
                localPoint.y = limits.w;
                clamped = false;
            }
            else if (localPoint.y > limits.z)
            {
                localPoint.y = limits.z;
                clamped = false;
            }

            emoteSpriteBubbleView.UpdateState(visible);

            SetAnchoredPosition(clamped && forceLerp, localPoint);
        }

        private void SetAnchoredPosition(bool lerp, Vector2 localPosition)
        {
            if (lerp)
            {
                // Moves halfway per call, e.g. from 0 toward 100 it goes to 50, then 75.
                rectTransform.anchoredPosition = Vector2.Lerp(rectTransform.anchoredPosition, localPosition, 0.5f);
            }
            else
            {
                rectTransform.anchoredPosition = localPosition;
            }
        }

        private void OnDestroy()
        {
            ClearCoroutine();

            // Kill all go tweens associated with this rect transform
            Go.killAllTweensWithTarget(rectTransform);
        }

        public void Show(Sprite sprite)
        {
            ClearCoroutine();

            // Started on the shared CoroutineManager because this object may still be inactive
            // here, and Unity does not start coroutines on inactive objects.
            hideAfterDelayCoroutine = CoroutineManager.Instance.StartCoroutine(HideAfterDelay());

            gameObject.SetActive(true);
            emoteSpriteBubbleView.Show(sprite);
            emoteTextBubbleView.Hide();

            if (cutsceneMode)
            {
                SetCutscenePosition();
            }
            else
            {
                // Snaps straight to the target on show rather than lerping from an old spot.
                SetPosition(false);
            }
        }
        
        public void Show(string description)
        {
            ClearCoroutine();

            hideAfterDelayCoroutine = CoroutineManager.Instance.StartCoroutine(HideAfterDelay());

            gameObject.SetActive(true);
            emoteTextBubbleView.Show(description);
            emoteSpriteBubbleView.Hide();

            if (cutsceneMode)
            {
                SetCutscenePosition();
            }
            else
            {
                SetPosition(false);
            }
        }

        public void Initialize(Fighter fighter, Transform targetTransform, Camera uiCamera, bool flipFighters)
        {
            this.flipFighters = flipFighters;
            this.uiCamera = uiCamera;
            this.fighter = fighter;
            this.targetTransform = targetTransform;
            
            headOffset = headPositionOffset;
        }

        public void Hide()
        {
            gameObject.SetActive(false);

            ClearCoroutine();
        }

        private IEnumerator HideAfterDelay()
        {
            yield return new WaitForSeconds(displayDuration);

            Hide();
            hideAfterDelayCoroutine = null;
        }

        private void ClearCoroutine()
        {
            if (hideAfterDelayCoroutine != null)
            {
                // Stopped through the same manager that started it.
                CoroutineManager.Instance.StopCoroutine(hideAfterDelayCoroutine);
            }
        }

        public void EnableCutsceneMode(Transform cutsceneTransform)
        {
            if (cutsceneTransform != null)
            {
                // A null cutscene transform keeps the current target and leaves the cached one
                // unchanged.
                cacheTransform = targetTransform;
                targetTransform = cutsceneTransform;
            }
            cutsceneMode = true;
        }

        public void DisableCutsceneMode()
        {
            if (cacheTransform != null)
            {
                // Restores the target only if one was cached by EnableCutsceneMode.
                targetTransform = cacheTransform;
            }
            cutsceneMode = false;
        }
    }
}
