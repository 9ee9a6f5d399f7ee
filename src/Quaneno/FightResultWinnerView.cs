/*
 * Shows or hides the result headline; Show and SetAlpha set the alpha at once, FadeIn moves it to
 * full over fadeInTime seconds, and SetAlpha and Hide first stop tweens still running on the
 * canvas group.
 */
using Pellabex.Extensions;
using TMPro;
using UnityEngine;

namespace Pellabex.Quaneno
{
	/// <summary>
	/// The result screen's headline ("you win", "draw", "X wins").
	/// </summary>
	public class FightResultWinnerView : MonoBehaviour
	{
		[SerializeField]
		private TextMeshProUGUI text;

		[SerializeField]
		private CanvasGroup canvasGroup;

		[SerializeField]
		private float fadeInTime = 0.5f;

		public void Show()
		{
			gameObject.SetActive(true);
			SetAlpha(1f);
		}

		public void Hide()
		{
			// Stops any fade still running so it no longer changes the hidden group.
			Go.killAllTweensWithTarget(canvasGroup);
			gameObject.SetActive(false);
		}

		public void SetText(string value)
		{
			text.text = value;
		}

		public void SetAlpha(float alpha)
		{
			Go.killAllTweensWithTarget(canvasGroup);
			canvasGroup.alpha = alpha;
		}

		public void FadeIn()
		{
			// Unlike SetAlpha, this leaves earlier tweens on the canvas group running.
			canvasGroup.alphaTo(fadeInTime, 1f);
		}
	}
}
