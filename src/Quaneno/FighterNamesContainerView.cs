/*
 * Runs the name panels shown before a fight and after rounds: the player panel, the opponent
 * panel, an optional panel of several opponent portraits, and a "vs" image. Animations are
 * chained. AnimateIn slides both panels in, and once the player panel reports completion the "vs"
 * image fades and scales in, then NamesAnimationComplete fires. AnimateResults likewise forwards
 * only the player panel's completion as RoundResultAnimationComplete. The container itself moves
 * horizontally between x = 0 and x = 890.
 */
using System;
using System.Collections.Generic;
using Pellabex.Extensions;
using Pellabex.Utils;
using UnityEngine;
using UnityEngine.UI;

namespace Pellabex.Quaneno
{
	public class FighterNamesContainerView : MonoBehaviour
	{
		public event Action NamesAnimationComplete;
		public event Action RoundResultAnimationComplete;

		[SerializeField]
		private UserResultsPanel playerResultsPanel;

		[SerializeField]
		private UserResultsPanel opponentResultsPanel;

		[SerializeField]
		private MultipleUsersResultsPanel multipleOpponentsResultsPanel;

		[SerializeField]
		private Image vsImage;

		public void Clear()
		{
			multipleOpponentsResultsPanel.ClearPortraits();
			multipleOpponentsResultsPanel.gameObject.SetActive(false);
		}

		public void Show()
		{
			gameObject.SetActive(true);
		}

		/// <summary>
		/// A null user hides its panel instead of filling it.
		/// </summary>
		public void SetInfo(UserFighter player, UserFighter opponent)
		{
			if (player != null)
			{
				playerResultsPanel.Show();
				playerResultsPanel.SetUserInfo(player);
			}
			else
			{
				playerResultsPanel.Hide();
			}

			if (opponent != null)
			{
				opponentResultsPanel.Show();
				opponentResultsPanel.SetUserInfo(opponent);
			}
			else
			{
				opponentResultsPanel.Hide();
			}
		}

		public void SetOpponentName(string name)
		{
			opponentResultsPanel.SetName(name);
			opponentResultsPanel.ShowName();
		}

		/// <summary>
		/// Clears the portraits first so a shorter list leaves no earlier portraits behind; each id
		/// goes to the slot matching its index.
		/// </summary>
		public void SetMultipleOpponentsInfo(string[] portraitIds)
		{
			multipleOpponentsResultsPanel.gameObject.SetActive(true);
			multipleOpponentsResultsPanel.ClearPortraits();

			for (int i = 0; i < portraitIds.Length; ++i)
			{
				multipleOpponentsResultsPanel.SetPortrait(i, portraitIds[i]);
			}
		}
		
		public void AnimateIn()
		{
			// A zero-duration fade makes the image invisible at once, so it appears only after the
			// player panel finishes.
			vsImage.CrossFadeAlpha(0.0f, 0.0f, false);
			// Removing before adding keeps exactly one subscription across repeated AnimateIn
			// calls.
			playerResultsPanel.UserInfoAnimationComplete -= PlayerResultsPanelOnUserInfoAnimationComplete;
			playerResultsPanel.UserInfoAnimationComplete += PlayerResultsPanelOnUserInfoAnimationComplete;
			// The two panels receive mirrored values of opposite sign.
			playerResultsPanel.AnimateUserInfoPanel(-620);
			opponentResultsPanel.AnimateUserInfoPanel(620);
		}

		private void PlayerResultsPanelOnUserInfoAnimationComplete()
		{
			vsImage.CrossFadeAlpha(1.0f, 0.25f, false);
			// The scale tween starts from 1.4 and runs for 0.5 seconds alongside the 0.25-second
			// fade. Its completion ends the intro sequence.
			var tween = vsImage.transform.scaleFrom(0.5f, new Vector3(1.4f, 1.4f, 1), false);
			tween.setOnCompleteHandler(OnVsAnimationComplete);
			tween.easeType = GoEaseType.QuintIn;
		}

		private void OnVsAnimationComplete(AbstractGoTween obj)
		{
			if (NamesAnimationComplete != null)
			{
				NamesAnimationComplete();
			}
		}

		public void SetResults(ResultIconViewType[] playerIcons, ResultIconViewType[] opponentIcons)
		{
			playerResultsPanel.SetRoundResults(playerIcons);
			opponentResultsPanel.SetRoundResults(opponentIcons);
		}

		public void AnimateResults()
		{
			// Same remove-then-add pattern as in AnimateIn. The opponent's animation is started
			// but never awaited.
			playerResultsPanel.RoundResultAnimationComplete -= PlayerResultsPanelOnRoundResultAnimationComplete;
			playerResultsPanel.RoundResultAnimationComplete += PlayerResultsPanelOnRoundResultAnimationComplete;
			playerResultsPanel.AnimateRoundResultPanel();

			opponentResultsPanel.AnimateRoundResultPanel();
		}

		private void PlayerResultsPanelOnRoundResultAnimationComplete()
		{
			if (RoundResultAnimationComplete != null)
			{
				RoundResultAnimationComplete();
			}
		}

		public void Hide()
		{
			gameObject.SetActive(false);
		}

		public void FadeNames()
		{
			playerResultsPanel.FadeName();
			opponentResultsPanel.FadeName();
		}

		/// <summary>
		/// Without round icons both panels fade their results; with them, only the player panel's
		/// empty slots are hidden. The container then eases to x = 890 over one second before the
		/// callback runs.
		/// </summary>
		public void SlideToWinner(Action onVictoryTweenComplete, bool showRoundIcons)
		{
			if (!showRoundIcons)
			{
				playerResultsPanel.FadeRoundResults();
				opponentResultsPanel.FadeRoundResults();
			}
			else
			{
				playerResultsPanel.HideEmptyResults();
			}

			var rt = transform as RectTransform;
			rt.anchoredPositionTo(1.0f, new Vector2(890, 0),
				new GoTweenConfig().setEaseType(GoEaseType.QuadOut)
				.onComplete(t =>
				{
					onVictoryTweenComplete();
				}), true);
		}

		public void ResetIcons()
		{
			playerResultsPanel.ClearRoundResults();
			opponentResultsPanel.ClearRoundResults();
		}

		/// <summary>
		/// ResetPosition and SnapToWinner are the instant forms of the two ends of SlideToWinner,
		/// and both keep y.
		/// </summary>
		public void ResetPosition()
		{
			var rt = transform as RectTransform;
			rt.anchoredPosition = new Vector2(0, rt.anchoredPosition.y);
		}

		public void SnapToWinner()
		{
			var rt = transform as RectTransform;
			rt.anchoredPosition = new Vector2(890, rt.anchoredPosition.y);
		}

		public List<GameObject> GetPlayerResultIcons()
		{
			return playerResultsPanel.GetIcons();
		}
	}
}
