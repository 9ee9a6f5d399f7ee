/*
 * Marks a rectangle on screen as a highlight, optionally with corner markers, a looping bounce and
 * four blocker panels around it. Init positions and sizes the highlight rect and toggles the
 * blockers and corners. When focusClick is set it lays out the blockers through CreateFocusBounds,
 * and when bounce is set it starts a scale tween. OnDestroy stops that tween.
 */
namespace Pellabex.Quaneno
{
    using UnityEngine;
    using UnityEngine.UI;

    public class HighlightView : MonoBehaviour
    {
        [SerializeField]
        private RectTransform blockLeft;

        [SerializeField]
        private RectTransform blockRight;

        [SerializeField]
        private RectTransform blockBottom;

        [SerializeField]
        private RectTransform blockTop;

        [SerializeField]
        private RectTransform rectTransform;

        [SerializeField]
        private Image topLeftCorner;

        [SerializeField]
        private Image topRightCorner;

        [SerializeField]
        private Image bottomLeftCorner;

        [SerializeField]
        private Image bottomRightCorner;

        /// <summary>
        /// The bounce tween's target scale: 10% larger in x and y, with z unchanged.
        /// </summary>
        private static readonly Vector3 BOUNCE_SCALE = new Vector3(1.1f, 1.1f, 1);

        /// <summary>
        /// Held so OnDestroy can stop the endlessly looping tween.
        /// </summary>
        private GoTween tween;

        public void Init(Vector2 position, float width = 100, float height = 100, bool bounce = false, bool focusClick = false, bool hideHighlight = false)
        {
            rectTransform.anchoredPosition = position;
            rectTransform.sizeDelta = new Vector2(width, height);

            blockLeft.gameObject.SetActive(focusClick);
            blockRight.gameObject.SetActive(focusClick);
            blockBottom.gameObject.SetActive(focusClick);
            blockTop.gameObject.SetActive(focusClick);

            // hideHighlight hides only the corner images while the blockers still follow
            // focusClick, so a focus area can exist without visible markers.
            topLeftCorner.enabled = !hideHighlight;
            topRightCorner.enabled = !hideHighlight;
            bottomLeftCorner.enabled = !hideHighlight;
            bottomRightCorner.enabled = !hideHighlight;

            if (focusClick)
            {
                CreateFocusBounds();
            }

            if (bounce)
            {
                // Iterations of -1 with PingPong scale the rect up to BOUNCE_SCALE and back every
                // 0.5 s without end. The time-scale-independent update keeps the tween moving
                // while Time.timeScale is 0.
                tween = Go.to(rectTransform, 0.5f, new GoTweenConfig().vector3Prop("localScale", BOUNCE_SCALE).setIterations(-1, GoLoopType.PingPong).setUpdateType(GoUpdateType.TimeScaleIndependentUpdate));
            }
        }

        /// <summary>
        /// The edges are the anchored position plus or minus half the size. For example, position
        /// (200, 100) with size 100x100 gives x from 150 to 250 and y from 50 to 150.
        /// </summary>
        private void CreateFocusBounds()
        {
            float RectMinX = rectTransform.anchoredPosition.x - rectTransform.sizeDelta.x / 2;
            float RectMaxX = rectTransform.anchoredPosition.x + rectTransform.sizeDelta.x / 2;
            float RectMinY = rectTransform.anchoredPosition.y - rectTransform.sizeDelta.y / 2;
            float RectMaxY = rectTransform.anchoredPosition.y + rectTransform.sizeDelta.y / 2;

            //Scaling Block Sizes:
            blockLeft.GetComponent<RectTransform>().sizeDelta = new Vector2(ViewUtils.ScreenWidth, ViewUtils.ScreenHeight);
            // Every blocker is given the full screen size and then placed at one edge of the
            // highlight below.
            blockRight.GetComponent<RectTransform>().sizeDelta = new Vector2(ViewUtils.ScreenWidth, ViewUtils.ScreenHeight);
            blockBottom.GetComponent<RectTransform>().sizeDelta = new Vector2(ViewUtils.ScreenWidth, ViewUtils.ScreenHeight);
            blockTop.GetComponent<RectTransform>().sizeDelta = new Vector2(ViewUtils.ScreenWidth, ViewUtils.ScreenHeight);

            // Updating Block Locations:
            blockLeft.anchoredPosition = new Vector2(RectMinX, 0);
            // The left and right blockers sit on the rect's x edges with y 0, and the bottom and
            // top blockers sit on its y edges with x 0.
            blockRight.anchoredPosition = new Vector2(RectMaxX, 0);
            blockBottom.anchoredPosition = new Vector2(0, RectMinY);
            blockTop.anchoredPosition = new Vector2(0, RectMaxY);
        }

        public void OnDestroy()
        {
            if (tween != null)
            {
                // Destroying the tween here stops it from updating this object's transform after
                // the view is gone.
                tween.destroy();
                tween = null;
            }
        }
    }

}
