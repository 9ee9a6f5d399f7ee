/*
 * Shows a swipe hint arrow that fades out on its own one second after appearing. Show makes it
 * fully opaque and schedules FadeOut through CoroutineManager. FadeOut tweens the canvas group
 * alpha to 0 over 0.25 seconds, then deactivates the object. isFading and the stored coroutine let
 * Hide and repeated calls cancel pending work.
 */
using Pellabex.Extensions;
using Pellabex.Utils;
using UnityEngine;

namespace Pellabex.Quaneno
{
	public class FighterSwipeArrow : MonoBehaviour
	{
		[SerializeField]
		private CanvasGroup swipeContainer;

		private bool isFading = false;
		private Coroutine coroutine;

		public void FadeOut()
		{
			// Ignored while inactive or already fading, so only one fade tween runs at a time.
			if (!gameObject.activeSelf || isFading) return;

			isFading = true;

			Go.killAllTweensWithTarget(swipeContainer);
			var tween = swipeContainer.alphaTo(0.25f, 0.0f, false);
			tween.setOnCompleteHandler(t =>
			{
				t.destroy();
				gameObject.SetActive(false);
				isFading = false;
			});
		}

		public void Show()
		{
			if (gameObject.activeSelf)
				return;

			isFading = false;

			gameObject.SetActive(true);
			Go.killAllTweensWithTarget(swipeContainer);

			KillCoroutine();
			swipeContainer.alpha = 1.0f;

			// fade out after a delay
			coroutine = CoroutineManager.Instance.DelayCall(() =>
			{
				// The handle is cleared first so a later KillCoroutine does not try to stop a
				// coroutine that has already run.
				coroutine = null;
				FadeOut();
			}, 1.0f);
		}

		public void Hide()
		{
			isFading = false;
			gameObject.SetActive(false);
			Go.killAllTweensWithTarget(swipeContainer);

			KillCoroutine();
		}

		private void KillCoroutine()
		{
			if (coroutine != null)
			{
				CoroutineManager.Instance.StopCoroutine(coroutine);
				coroutine = null;
			}
		}

		public void SetScale(Vector3 vector3)
		{
			transform.localScale = vector3;
		}
	}
}
