/*
 * Places a looping hint pointer on a UI canvas and animates it with GoKit tweens. The two position
 * overloads work out an anchored position from a target plus an offset, then hand off to the
 * private Init, which starts either a pulsing tap tween or a sliding tween. The third overload
 * moves the pointer in world space with a particle trail. All tweens use time-scale-independent
 * updates, so the hint keeps moving when Time.timeScale is zero. OnDestroy destroys the one tween
 * it holds.
 */
using Pellabex.Quaneno.Enjin;
using UnityEngine;

namespace Pellabex.Quaneno
{
    public class PointerView : MonoBehaviour
    {
        /// <summary>
        /// Peak scale of the tap pulse; z stays 1 so only the flat width and height grow.
        /// </summary>
        static readonly Vector3 TAP_SCALE = new Vector3(1.5f, 1.5f, 1f);

        RectTransform rectTransform;

        GoTween tween;

        [SerializeField]
        ParticleSystem swipeTrail;

        public void Init(RectTransform origin, bool tap, float offsetX, float offsetY, float originX, float originY)
        {
            rectTransform = GetComponent<RectTransform>();

            GameObject o = origin.gameObject;
            Canvas canvas = o.GetComponent<Canvas>();

            GameObject g;
            // Uses the origin's own Canvas if it has one; otherwise walks up to the enclosing
            // canvas object, which also serves as the reference transform below.
            if (canvas == null)
            {
                g = Utils.GameObjectUtils.GetParentCanvasGameObject(o);
                canvas = g.GetComponent<Canvas>();
            }
            else
                g = canvas.gameObject;

            Vector2 position;
            // For screen-space canvases the pointer goes at the centre of the origin's bounds,
            // measured in the canvas object's local space.
            if (canvas.renderMode == RenderMode.ScreenSpaceOverlay || canvas.renderMode == RenderMode.ScreenSpaceCamera)
            {
                Bounds b = RectTransformUtility.CalculateRelativeRectTransformBounds(g.transform, o.transform);
                position = new Vector2(b.center.x, b.center.y);
            }
            else
            {
                // For other render modes the origin's world position is projected through the
                // canvas camera, then mapped into the pointer parent's rectangle with a null
                // camera.
                Vector3 worldPoint = canvas.worldCamera.WorldToScreenPoint(o.transform.position);
                RectTransformUtility.ScreenPointToLocalPointInRectangle(rectTransform.parent.GetComponent<RectTransform>(), worldPoint, null, out position);
            }

            // Example: a centre of (100, 50) with offsets (10, 20) gives an anchored position of
            // (110, 70).
            rectTransform.anchoredPosition = new Vector2(position.x, position.y) + new Vector2(offsetX, offsetY);

            Init(tap, originX, originY);
        }

        public void Init(Transform origin, bool tap, float offsetX, float offsetY, float originX, float originY)
        {
            rectTransform = GetComponent<RectTransform>();
            rectTransform.anchoredPosition = new Vector2(origin.position.x, origin.position.y) + new Vector2(offsetX, offsetY);
            Init(tap, originX, originY);
        }

        public void Init(Vector3 fromPosition, Vector3 toPosition, float duration)
        {
            // Turns the trail on, which lets Update start stepping it; the pointer then loops from
            // start to end, restarting each cycle with a CubicIn ease.
            swipeTrail.gameObject.SetActive(true);
            transform.position = fromPosition;
            tween = Go.to(transform, duration, new GoTweenConfig().vector3Prop("position", toPosition).setIterations(-1, GoLoopType.RestartFromBeginning).setUpdateType(GoUpdateType.TimeScaleIndependentUpdate).setEaseType(GoEaseType.CubicIn));
        }

        void Init(bool tap, float originX, float originY)
        {
            if (tap)
            {
                // Scales between 1 and TAP_SCALE every 0.5 s; -1 iterations with PingPong repeats
                // forever.
                tween = Go.to(rectTransform, 0.5f, new GoTweenConfig().vector3Prop("localScale", TAP_SCALE).setIterations(-1, GoLoopType.PingPong).setUpdateType(GoUpdateType.TimeScaleIndependentUpdate));
            }
            else
            {
                // Shifts the pointer away by the origin offsets and slides it back. Example: with
                // (110, 70) and originY -40 it starts at (110, 30), moves to (110, 70) and
                // returns.
                Vector2 originalPosition = rectTransform.anchoredPosition;
                rectTransform.anchoredPosition += new Vector2(originX, originY);
                tween = Go.to(rectTransform, 0.5f, new GoTweenConfig().vector2Prop("anchoredPosition", originalPosition).setIterations(-1, GoLoopType.PingPong).setUpdateType(GoUpdateType.TimeScaleIndependentUpdate));
            }
        }

        void Update()
        {
            // Steps the trail by unscaled delta time, including children and without restarting,
            // so it advances even while the game is paused.
            if (swipeTrail.gameObject.activeSelf)
                swipeTrail.Simulate(Time.unscaledDeltaTime, true, false);
        }

        public void OnDestroy()
        {
            // Tweens loop forever, so they are destroyed here to stop them from driving a
            // destroyed transform.
            if (this.tween != null)
            {
                 tween.destroy();
                this.tween = null;
            }
        }
    }
}
