/*
 * Plays the post-fight rank animation: the panel slides in and shows the fighter's current rank
 * icon with its star row, or an ELO panel at rank 1. It then steps the stored rank points one at a
 * time toward a target. Each step changes Global.User.Fighter's points or rank and starts a star
 * or icon animation. It then waits for that animation's finish callback before calling
 * RunStepToTargetRank again, so one-shot event subscriptions drive the loop rather than a loop
 * statement. Lower rank numbers are higher ranks, so promotion subtracts one. OnComplete fires
 * once the points equal the target, after the ELO tween where that panel is shown.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Pellabex.Assets;
using Pellabex.Extensions;
using Pellabex.Utils;

namespace Pellabex.Quaneno
{
	
	public class RankResultsPanel : MonoBehaviour
	{

		[SerializeField]
		private Image rankIcon;

		[SerializeField]
		private TextMeshProUGUI rankNumber;

		[SerializeField]
		private RankStarPanel rankStarPanel;

		[SerializeField]
		private FightResultELOPanel eloPanel;

		[SerializeField]
		private GameObject rankUpFX;

		[SerializeField]
		private TextMeshProUGUI winStreakText;

		/// <summary>
		/// Points the stepping loop stops at; set by Init and compared against the fighter's live
		/// RankPoints on every step.
		/// </summary>
		private int targetPoints;
		/// <summary>
		/// Set by AddStar before each point is added, so the star-finished handler knows whether to
		/// promote instead of continuing.
		/// </summary>
		private bool promoteRankAfterRankPoint;

		/// <summary>
		/// Amount the ELO panel animates by; at rank 1 it starts from Elo minus this value.
		/// </summary>
		private int eloIncrement;
	
		public delegate void FighterUnlockEventHandler();
		public event FighterUnlockEventHandler OnFighterUnlock;

		public event System.Action OnComplete;

		/// <summary>
		/// Must be called before the panel is used. The win streak label shows only when the target
		/// is at least 2 points above the current points: 10 to 13 shows 3, while 10 to 11, or any
		/// drop, hides it.
		/// </summary>
		public void Init(int targetPoints, int eloIncrement)
		{
			
			this.targetPoints = targetPoints;
			this.eloIncrement = eloIncrement;

			if (targetPoints > Global.User.Fighter.RankPoints && (targetPoints - Global.User.Fighter.RankPoints) > 1)
			{
                winStreakText.gameObject.SetActive(true);
                winStreakText.SetLocale("win_streak", false, new TMPro.LocaleParam((targetPoints - Global.User.Fighter.RankPoints).ToString()));
			}
			else
			{
				winStreakText.gameObject.SetActive(false);
			}

			eloPanel.gameObject.SetActive(false);
			rankUpFX.SetActive(false);

			// Activating here, before ShowCurrentRank, means the panel is visible while the
			// current rank and stars are laid out.
			this.gameObject.SetActive(true);

			ShowCurrentRank();
			SlideIn();
		}

		private void SlideIn()
		{
			RectTransform ourRecTransform = (RectTransform)this.transform;
			ourRecTransform.anchoredPosition = new Vector2(0, ourRecTransform.anchoredPosition.y);
			// Resets x to 0, then tweens in over 0.5 s from 900 units to the left.
			GoTween ourTween = ourRecTransform.anchoredPositionFrom(0.5f, new Vector2(-900f, 0), true);
			ourTween.easeType = GoEaseType.SineOut;

			// Stepping starts 1.5 s later, after the 0.5 s slide has finished.
			CoroutineManager.Instance.DelayCall(RunStepToTargetRank, 1.5f);
		}
		
		/// <summary>
		/// Moves the panel 900 units right over 1 s; nothing here waits on it.
		/// </summary>
		public void SlideOut()
		{
			RectTransform ourRecTransform = (RectTransform)this.transform;
			GoTween ourTween = ourRecTransform.anchoredPositionTo(1f, new Vector2(900f, 0), true);
			ourTween.easeType = GoEaseType.SineOut;
		}

		private void ShowCurrentRank()
		{
			SMRank smRank = (SMRank)StaticModelManager.GetStaticModelObjectByProperty("Pellabex.Quaneno.SMRank", "Rank", Global.User.Fighter.Rank);
			SetRankImage(smRank);

			// Star counts are the gap between this rank's threshold and the next higher rank's
			// (Rank - 1). With thresholds 20 and 24 and 22 points, 4 stars show with 2 filled.
			// Rank 1 has no higher rank, so the ELO panel is shown instead.
			if (smRank.Rank > 1)
			{
				SMRank nextRank = (SMRank)StaticModelManager.GetStaticModelObjectByProperty("Pellabex.Quaneno.SMRank", "Rank", (Global.User.Fighter.Rank - 1));
				
				int maxStars = (nextRank.Points - smRank.Points);
				int currentPoints = (Global.User.Fighter.RankPoints - smRank.Points);

				rankStarPanel.Initialize(maxStars, currentPoints);
			}else
			{
				eloPanel.Init(Global.User.Fighter.Elo - eloIncrement, eloIncrement);
				eloPanel.gameObject.SetActive(true);
			}

		}

		/// <summary>
		/// One step of the loop. Below target it adds a point. Above target it removes one while
		/// points exceed this rank's threshold, and demotes once they sit exactly on it. At target
		/// it finishes.
		/// </summary>
		private void RunStepToTargetRank()
		{
			SMRank smRank = (SMRank)StaticModelManager.GetStaticModelObjectByProperty("Pellabex.Quaneno.SMRank", "Rank", Global.User.Fighter.Rank);
			SetRankImage(smRank);

			int currentPoints = Global.User.Fighter.RankPoints;

			if (currentPoints < targetPoints)
			{
				AddStar(currentPoints);
			}else if (currentPoints > targetPoints)
			{
				if (currentPoints > smRank.Points)
				{
					RemoveStar(currentPoints);
				}else
				{
					DemoteRank();
				}
			}else
			{
				// The ELO panel is active only if the fighter was already rank 1 when Init ran;
				// reaching rank 1 by promotion during the loop leaves it hidden and finishes
				// directly.
				if (eloPanel.gameObject.activeSelf && smRank.Rank == 1)
				{
					eloPanel.OnComplete += OnELOPanelComplete;
					eloPanel.StartTween();
				}else
				{
					CoroutineManager.Instance.DelayCall(() =>
					{
						OnComplete?.Invoke();
					}, 1.0f);
				}
				
			}
		}

		private void OnELOPanelComplete()
		{
			// Unsubscribing first keeps a later ELO tween from firing OnComplete twice.
			eloPanel.OnComplete -= OnELOPanelComplete;
			CoroutineManager.Instance.DelayCall(() =>
			{
				OnComplete?.Invoke();
			}, 1.0f);
		}

		private void AddStar(int currentPoints)
		{
			// No point is added at 41 or above, and no further step is started.
			if (currentPoints < 41)
			{
				if (NextStarWillPromote(currentPoints))
				{
					promoteRankAfterRankPoint = true;
				}else
				{
					promoteRankAfterRankPoint = false;
				}
				AddRankPoint();
			}
		}

		private void RemoveStar(int currentPoints)
		{
			if (currentPoints > 0)
			{
				RemoveRankPoint();
			}
		}

		private void AddRankPoint()
		{
			SMRank smRank = (SMRank)StaticModelManager.GetStaticModelObjectByProperty("Pellabex.Quaneno.SMRank", "Rank", Global.User.Fighter.Rank);
			// The point is written to the fighter before the star animates, so the model is ahead
			// of the display.
			Global.User.Fighter.SetRankPoints((Global.User.Fighter.RankPoints + 1));

			int currentPoints = (Global.User.Fighter.RankPoints - smRank.Points);

			rankStarPanel.OnStarAnimationFinished += RankStarPanel_OnStarAnimationFinished;
			// Star indices are zero-based: with threshold 20 and points moving from 22 to 23, the
			// relative count is 3 and star 2 animates.
			rankStarPanel.ShowStar(currentPoints - 1);

		}

		private void RankStarPanel_OnStarAnimationFinished()
		{
			// Handlers subscribe per step and remove themselves here, so each animation finish
			// advances exactly one step.
			rankStarPanel.OnStarAnimationFinished -= RankStarPanel_OnStarAnimationFinished;
			
			if (promoteRankAfterRankPoint)
			{
				PromoteRank();
			}else
			{
				RunStepToTargetRank();
			}
		}

		private void RemoveRankPoint()
		{
			SMRank smRank = (SMRank)StaticModelManager.GetStaticModelObjectByProperty("Pellabex.Quaneno.SMRank", "Rank", Global.User.Fighter.Rank);
			Global.User.Fighter.SetRankPoints((Global.User.Fighter.RankPoints - 1));

			int currentPoints = (Global.User.Fighter.RankPoints - smRank.Points);

			rankStarPanel.OnStarAnimationFinished += RankStarPanel_OnStarRemoveAnimationFinished;
			// After the decrement, the relative count equals the index of the star being removed:
			// 23 to 22 above threshold 20 hides star 2.
			rankStarPanel.HideStar(currentPoints);

		}

		private void RankStarPanel_OnStarRemoveAnimationFinished()
		{
			rankStarPanel.OnStarAnimationFinished -= RankStarPanel_OnStarRemoveAnimationFinished;
			RunStepToTargetRank();
		}

		private bool NextStarWillPromote(int currentPoints)
		{
			SMRank nextRank = (SMRank)StaticModelManager.GetStaticModelObjectByProperty("Pellabex.Quaneno.SMRank", "Rank", (Global.User.Fighter.Rank - 1));

			// True when adding one point reaches the next higher rank's threshold: with that
			// threshold at 24, a step from 23 promotes.
			return (currentPoints == (nextRank.Points - 1));
		}

		private void PromoteRank()
		{
			// Rank numbers fall as rank rises. Unlock listeners are told before the icon change
			// plays.
			Global.User.Fighter.SetRank((Global.User.Fighter.Rank - 1));
			UpdateUnlockedFighters();

			ShowRankChange(ContinueRankPromote, true);
		}

		private void DemoteRank()
		{
			Global.User.Fighter.SetRank((Global.User.Fighter.Rank + 1));
			// No fanfare on demotion; ContinueRankDemote runs when the icon tween ends.
			ShowRankChange(ContinueRankDemote, false);
		}

		private void UpdateUnlockedFighters()
		{
				if (OnFighterUnlock != null)
				{
					OnFighterUnlock();
				}
		}

		private void ContinueRankPromote(AbstractGoTween tween)
		{
			RunStepToTargetRank();
		}

		private void ContinueRankDemote(AbstractGoTween tween)
		{
			// After demotion the points sit at the top of the lower rank, so ShowCurrentRank
			// rebuilds the stars before the next step removes one.
			ShowCurrentRank();
			RunStepToTargetRank();
		}

		private void SetRankImage(SMRank smRank)
		{
			Sprite rankSprite = AssetManager.GetUnityAsset<Sprite>(smRank.IconLarge.Id);
			rankIcon.sprite = rankSprite;
			rankNumber.text = smRank.Rank.ToString();
		}

		/// <summary>
		/// Swaps the icon at once, then pops it to 1.5x over 0.3 s and back over 0.125 s. The
		/// callback runs when the flow completes, which continues the loop. The star row is rebuilt
		/// for the new rank, and at rank 1 Initialize(0, 0) hides every star layout.
		/// </summary>
		private void ShowRankChange(System.Action<AbstractGoTween> callback, bool fanfare)
		{

			SMRank smRank = (SMRank)StaticModelManager.GetStaticModelObjectByProperty("Pellabex.Quaneno.SMRank", "Rank", Global.User.Fighter.Rank);

			GoTweenFlow rankIconFlow = new GoTweenFlow();
			GoTweenChain rankImageChain = new GoTweenChain();
			// The chain destroys itself when done; the outer flow carries the caller's callback.
			rankImageChain.setOnCompleteHandler(this.OnRankImageChainComplete);

			SetRankImage(smRank);

			var iconScaleUp = rankIcon.rectTransform.scaleTo(0.3f, new Vector3(1.5f, 1.5f, 1f));
			iconScaleUp.easeType = GoEaseType.SineOut;

			var iconScaleDown = rankIcon.rectTransform.scaleTo(0.125f, new Vector3(1, 1, 1));
			iconScaleDown.easeType = GoEaseType.SineIn;

			rankImageChain.append(iconScaleUp);
			rankImageChain.append(iconScaleDown);

			rankIconFlow.insert(0, rankImageChain);
			if (callback != null)
			{
				rankIconFlow.setOnCompleteHandler(callback);
			}

			rankIconFlow.play();

			if (fanfare)
			{
				PlayRankUpParticles();
			}

			if (smRank.Rank > 1)
			{
				SMRank nextRank = (SMRank)StaticModelManager.GetStaticModelObjectByProperty("Pellabex.Quaneno.SMRank", "Rank", (Global.User.Fighter.Rank - 1));

				int maxStars = (nextRank.Points - smRank.Points);
				int currentPoints = (Global.User.Fighter.RankPoints - smRank.Points);

				rankStarPanel.Initialize(maxStars, currentPoints);
			}else
			{
				rankStarPanel.Initialize(0, 0);
			}

		}
		
		private void PlayRankUpParticles()
		{
			rankUpFX.SetActive(true);
			ParticleSystem ourParticleSystem = rankUpFX.GetComponent<ParticleSystem>();
			// Clearing first restarts the effect from empty if it is still playing from an earlier
			// promotion.
			ourParticleSystem.Clear(); 
			ourParticleSystem.Play();
		}

		private void OnRankImageChainComplete(AbstractGoTween tween)
		{
			tween.destroy();
		}
	}
}
