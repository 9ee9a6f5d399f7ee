/*
 * Fades its Image between transparent and opaque with CrossFadeAlpha, and times completion
 * callbacks with CoroutineManager.DelayCall using the same 0.2-second duration. FadeIn and Show
 * leave the panel in place, while FadeOut and Hide destroy its GameObject.
 */
using Pellabex.Utils;
using UnityEngine;
using UnityEngine.UI;

namespace Pellabex.Quaneno
{
    [RequireComponent(typeof(Image))]
	public class BlackoutLoadingPanelView : MonoBehaviour 
	{
        private Image blackout;

        const float FADE_IN_DURATION = 0.2f;
        const float FADE_OUT_DURATION = 0.2f;

        private void Awake()
        {
            blackout = GetComponent<Image>();
        }

        public void FadeIn(System.Action onComplete)
        {
            gameObject.SetActive(true);
            // The zero-duration call snaps alpha to 0 first, so the fade starts from transparent
            // whatever the previous state.
            blackout.CrossFadeAlpha(0.0f, 0.0f, true);
            blackout.CrossFadeAlpha(1.0f, FADE_IN_DURATION, true);

            CoroutineManager.Instance.DelayCall(() =>
            {
                if(onComplete != null)
                    onComplete();
            }, FADE_IN_DURATION);
        }

        public void FadeOut(System.Action onFadeComplete)
        {
            gameObject.SetActive(true);
            blackout.CrossFadeAlpha(1.0f, 0.0f, true);
            blackout.CrossFadeAlpha(0.0f, FADE_OUT_DURATION, true);

            CoroutineManager.Instance.DelayCall(() =>
            {
                if (onFadeComplete != null)
                    onFadeComplete();

                // Destroyed after the callback runs, so the callback can still use the panel.
                Destroy(this.gameObject);
            }, FADE_OUT_DURATION);
        }

        public void Show()
        {
            gameObject.SetActive(true);
            blackout.CrossFadeAlpha(1.0f, 0.0f, true);
        }

        public void Hide()
        {
            Destroy(gameObject);
        }
	}
}
