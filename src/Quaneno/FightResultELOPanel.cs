/*
 * Shows a fighter's ELO rating after a fight, with its change coloured by sign, and on request
 * counts the total from the old rating to the new one while the total text pulses. Init must run
 * before StartTween, because StartTween reads the stored old rating and change. OnComplete fires
 * when the count-up ends, or at once when the change is zero.
 */
using System;
using Pellabex.Extensions;
using TMPro;
using UnityEngine;

namespace Pellabex.Quaneno
{
	public class FightResultELOPanel : MonoBehaviour
	{
		private static float TWEEN_DURATION = 0.5f;

		public event Action OnComplete;

		public int dynamicNumber
		{
			get;
			set;
		}

		[SerializeField] private TextMeshProUGUI eloTitle;
		[SerializeField] private TextMeshProUGUI totalEloText;
        [SerializeField] private TextMeshProUGUI eloIncrementText;

		[SerializeField] private Color incrementColor;
		[SerializeField] private Color decrementColor;

		private GoTweenFlow countUpTweenFlow;
		private int oldElo;
		private int eloIncrement;


		/// <summary>
		/// Draws the starting state only; the total stays at the old rating until StartTween runs.
		/// </summary>
		public void Init(int oldElo, int eloIncrement)
		{
			eloTitle.SetLocale("elo_label");
			this.oldElo = oldElo;
			this.eloIncrement = eloIncrement;
			totalEloText.text = oldElo.ToString();
			eloIncrementText.text = string.Empty;

			if (eloIncrement >= 0)
			{
				// Only zero and positive changes get a "+"; a negative change takes its minus sign
				// from ToString, so -12 shows as "-12".
				eloIncrementText.text = "+";
				eloIncrementText.color = incrementColor;
			}
			else
			{
				eloIncrementText.color = decrementColor;
			}

			eloIncrementText.text += eloIncrement.ToString();
            // A zero change hides the change text.
            eloIncrementText.gameObject.SetActive(eloIncrement != 0);
		}

		public void StartTween()
		{
			// Skipping the tween for zero also keeps the pulse count, and so the divisor in the
			// pulse duration, at least 1.
			if (eloIncrement != 0)
			{
				StartIncrementTween();
			}
			else
			{
				OnComplete?.Invoke();
			}
		}

		private void StartIncrementTween()
		{
			gameObject.SetActive(true);

			dynamicNumber = oldElo;
			// Uses the size of the change, capped at 10. For example, -25 gives 10 pulses of 0.05
			// s each.
			var iterations = Mathf.Min(Math.Abs(eloIncrement), 10);

			var mainTweenDuration = TWEEN_DURATION;
			countUpTweenFlow = new GoTweenFlow();

			var mainTweenConfig = new GoTweenConfig();
			mainTweenConfig.onUpdate(OnNumberTweenUpdate);
			// Counts down as well as up. For example, 1200 with -25 runs to 1175.
			mainTweenConfig.intProp(nameof(dynamicNumber), oldElo + eloIncrement);

			var pulseTweenConfig = new GoTweenConfig();
			pulseTweenConfig.onUpdate(OnNumberTweenUpdate);
			pulseTweenConfig.loopType = GoLoopType.PingPong;
			pulseTweenConfig.easeType = GoEaseType.QuintOut;
			pulseTweenConfig.scale(1.1f);
			pulseTweenConfig.setIterations(iterations);

			var mainTween = Go.to(this, mainTweenDuration, mainTweenConfig);
			var pulseTween = Go.to(totalEloText.transform, mainTweenDuration / iterations, pulseTweenConfig);

			countUpTweenFlow.autoRemoveOnComplete = true;
			countUpTweenFlow.setOnCompleteHandler(OnCountUpTweenComplete);
			countUpTweenFlow.insert(0, mainTween);
			countUpTweenFlow.insert(0, pulseTween);

			countUpTweenFlow.play();
		}

		private void OnNumberTweenUpdate(AbstractGoTween obj)
		{
			SetAmountText();
		}

		private void SetAmountText()
		{
			totalEloText.text = dynamicNumber.ToString("N0", System.Globalization.CultureInfo.InvariantCulture);
		}

		private void OnCountUpTweenComplete(AbstractGoTween obj)
		{
			ClearTextTween();
			SetAmountText();
			OnComplete?.Invoke();
		}

		private void ClearTextTween()
		{
			if (countUpTweenFlow != null)
			{
				countUpTweenFlow.destroy();
				countUpTweenFlow = null;
			}
		}
	}
}
