/*
 * Runs the card-reveal sequence after a capsule opens. AddCard queues hidden cards, and the deal
 * starts only once the crate animation has finished (or was skipped) and DataReady has been
 * called. The intro deals every queued card into a staggered row. Each card is then popped from
 * the front of the queue and flown to the active spot while the rest shuffle forward one slot. It
 * is then flipped, and the side panel is filled in for its reward type. Taps arrive through
 * TryTransition, which skips a running move, plays the second flip of a non-new dye or emote, or
 * retires the current card and reveals the next.
 */
using System;
using System.Collections.Generic;
using Pellabex.Quaneno;
using Pellabex.Audio;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace Pellabex.Quaneno
{
	public class CapsuleRewardCardInfoView : MonoBehaviour
	{
		[SerializeField]
		private TextMeshProUGUI titleText;
		[SerializeField]
		private TextMeshProUGUI typeText;
		[SerializeField]
		private TextMeshProUGUI statusText;
		[SerializeField]
		private TextMeshProUGUI tacticBarXPText;
		[SerializeField]
		private TextMeshProUGUI currencyBarText;
		[SerializeField]
		private GameObject statusBar;
		[SerializeField]
		private GameObject currencyBar;
		[SerializeField]
		private GameObject tacticBar;
		[SerializeField]
		private GameObject tacticBarFill;
		[SerializeField]
		private GameObject tacticBarCompleteFill;
		[SerializeField]
		private GameObject tacticBarMaxFill;
		[SerializeField]
		private Image tacticBarXPIcon;
		/// <summary>
		/// PopulateFields switches on only one of the two currency icons, after ResetBarUI has
		/// turned both off.
		/// </summary>
		[SerializeField]
		private GameObject softIcon;
		[SerializeField]
		private GameObject hardIcon;

		/// <summary>
		/// Shown with a short scale pulse after each flip, and hidden while a card is retired or a
		/// duplicate is switched.
		/// </summary>
		[SerializeField]
		private GameObject sideUI;

		/// <summary>
		/// AddCard instantiates this once per reward, so it must carry a
		/// CapsuleRewardCardAnimatedView component.
		/// </summary>
		[SerializeField]
		private GameObject spinCard3dTemplate;
		[SerializeField]
		private Capsule3DView capsuleTemplate;

		/// <summary>
		/// Where the card under reveal is flown to, and the scale it takes there; both are passed
		/// to GetMoveToActivePositionAnim.
		/// </summary>
		private static Vector3 ACTIVE_CARD_POSITION = new Vector3(2.96f, 0.72f, 8f);
		/// <summary>
		/// Origin of the first slot; CreateCardSlotPositions offsets the later slots from it.
		/// </summary>
		private static Vector3 CARD_BASE_POSITION = new Vector3(0.5f, 0.8f, 9f);
		private static Vector3 CARD_ROTATION = new Vector3(15, -15, 5);
		private static float ACTIVE_CARD_SCALE = 0.012f;
		
		/// <summary>
		/// Each intro tween starts i × 0.2 s into the flow, and the shuffle uses 0.2 / 1.5 ≈ 0.133
		/// s per card.
		/// </summary>
		private static float DEAL_DELAY = 0.2f;
		/// <summary>
		/// Total leftward spread shared out among the cards when slot positions are built.
		/// </summary>
		private static float FIELD_WIDTH = 5f;

		/// <summary>
		/// Passed to each card's Init and to SwitchCard during a duplicate swap.
		/// </summary>
		private static float TWEEN_DURATION = 0.5f;

		/// <summary>
		/// Latest side-panel pulse, kept so ClearTweens can destroy it.
		/// </summary>
		private GoTween UIRevealTween;

		private GoTweenFlow animationFlow;
		/// <summary>
		/// Set once the deal finishes; until then TryTransition ignores taps.
		/// </summary>
		private bool introAnimComplete = false;

		/// <summary>
		/// True while the crate still has to play its opening. OnCrateOpened clears it, and it is
		/// never set when Init hides the crate.
		/// </summary>
		private bool isCanOpening = false;
		private Animator canAnimator;

		private Capsule3DView capsule;
		private Slider slider;

		/// <summary>
		/// Queue of cards not yet brought forward; SetCurrentCardToNext pops from index 0, so
		/// AddCard order is reveal order.
		/// </summary>
		private List<CapsuleRewardCardAnimatedView> cardViews;
		/// <summary>
		/// Retired cards kept alive while their outro plays.
		/// </summary>
		private List<CapsuleRewardCardAnimatedView> deadViews;
		/// <summary>
		/// Built once for the full card count. After each pop, the remaining card at index i is
		/// sent to slot i, so every card moves up one slot.
		/// </summary>
		private List<Vector3> slotPositions;

		private CapsuleRewardCardAnimatedView currentCard;
		/// <summary>
		/// True from the start of a move to the active spot, or of a duplicate flip, until
		/// OnRevealAnimComplete. While set, TryTransition interrupts instead of advancing.
		/// </summary>
		private bool cardTransitioning = false;
		/// <summary>
		/// Set by the first reveal of a non-new dye or emote so that the next tap plays a second
		/// flip; cleared when that second reveal completes.
		/// </summary>
		private bool dupCardTransitioning = false;

		#region Properties

		/// <summary>
		/// Reset to 0 by ResetBarUI each time a card's fields are filled.
		/// </summary>
		public int dynamicNumber { get; set; }

		private bool AllRevealed
		{
			get
			{
				// Counts only queued cards, so this is already true while the last card is still
				// shown as current.
				return cardViews.Count == 0;
			}
		}

		#endregion

		public void OnDestroy()
		{
			// Tweens are destroyed before the cards and capsule they may be animating.
			ClearTweens();
			ClearCards();

			DestroyCapsule();
		}

		public void Init(bool hideCrate = false)
		{
			// AddCard and the reveal code use these lists, so Init has to run before any card is
			// added.
			cardViews = new List<CapsuleRewardCardAnimatedView>();
			deadViews = new List<CapsuleRewardCardAnimatedView>();

			if (!hideCrate)
			{
				// With a crate, the reveal also waits for the capsule's CrateOpened event; without
				// one, only DataReady is awaited.
				capsule = Instantiate(capsuleTemplate);
				capsule.CrateOpened += OnCrateOpened;
				isCanOpening = true;
			}
			else
			{
				isCanOpening = false;
			}

			slider = tacticBarFill.GetComponent<Slider>();
			isDataReady = false;
		}

		#region Capsule Crate Opening

		private void OnCrateOpened(Capsule3DView source)
		{
			isCanOpening = false;

			CheckIfCanReveal();
		}

		private void CheckIfCanReveal()
		{
			// Whichever of OnCrateOpened or DataReady arrives second starts the deal.
			if (!isCanOpening && isDataReady)
			{
				StartCardReveal();
			}
		}

		public void StartCardReveal()
		{
			// Clearing the flag stops a later OnCrateOpened from starting the deal again.
			isDataReady = false;

			foreach (var card in cardViews)
				card.Show();

			// Slots must exist before the intro flow is built, since each intro tween targets
			// slotPositions[i].
			CreateCardSlotPositions();

			CreateIntroAnimation().play();
		}

		#endregion

		#region Add Rewards

		public CapsuleRewardCardAnimatedView AddCard(string iconAssetId, CapsuleRewardCardInfo.CardType cardType, string name, string type, string status, bool isNew, int rewardedQuantity = 0, int oldQuantity = 0,
													int newQuantity = 0, int levelMaxQuantity = 0, int rarity = -1, bool isMaxLevel = false, bool isPrestiged = false)
		{
			CapsuleRewardCardAnimatedView card = Instantiate(spinCard3dTemplate).GetComponent<CapsuleRewardCardAnimatedView>();
			card.RewardCardInfo = new CapsuleRewardCardInfo(iconAssetId, cardType, name, type, status, isNew, rewardedQuantity, oldQuantity, newQuantity, levelMaxQuantity, rarity, isMaxLevel, isPrestiged);

			card.Init(TWEEN_DURATION);

			// Cards stay hidden until StartCardReveal shows them all at once.
			card.Hide();

			cardViews.Add(card);

			return card;
		}

		#endregion

		#region UI changes

		private void PopulateFields()
		{
			// Everything is switched off first, so only the parts set below stay visible. Types
			// not listed keep just an empty status bar.
			ResetBarUI();

			//WalletCurrency
			if (currentCard.RewardCardInfo.RewardCardType == CapsuleRewardCardInfo.CardType.SoftCurrency
					 || currentCard.RewardCardInfo.RewardCardType == CapsuleRewardCardInfo.CardType.HardCurrency)
			{
				currencyBar.SetActive(true);

				if (currentCard.RewardCardInfo.RewardCardType == CapsuleRewardCardInfo.CardType.HardCurrency)
				{
					hardIcon.SetActive(true);
				}
				else
				{
					softIcon.SetActive(true);
				}
				statusText.text = currentCard.RewardCardInfo.Status;
				
				currentCard.StartTextTween();
			}
			//Tactic/Equip
			else if (currentCard.RewardCardInfo.RewardCardType == CapsuleRewardCardInfo.CardType.Tactic
					 || currentCard.RewardCardInfo.RewardCardType == CapsuleRewardCardInfo.CardType.Equipment)
			{
				tacticBar.SetActive(true);
				tacticBarXPIcon.enabled = true;
				tacticBarFill.GetComponent<Image>().enabled = true;

				if (!currentCard.RewardCardInfo.IsMaxLevel)
				{
					tacticBarMaxFill.SetActive(false);

					// The fill is the share of the level already held; for example, 3 of 10 gives
					// 0.3. At or above the level cap, the complete fill is shown instead, and the
					// division is not reached.
					if (currentCard.RewardCardInfo.OldQuantity < currentCard.RewardCardInfo.LevelMaxQuantity)
					{
						slider.value = (float)currentCard.RewardCardInfo.OldQuantity / (float)currentCard.RewardCardInfo.LevelMaxQuantity;
					}
					else
					{
						tacticBarCompleteFill.SetActive(true);
					}
				}
				else
				{
					tacticBarMaxFill.SetActive(true);
				}
				statusText.text = currentCard.RewardCardInfo.Status;
				
				currentCard.StartTextTween();
				currentCard.ShowRevealFX();
			}
			//Emote
			else if (currentCard.RewardCardInfo.RewardCardType == CapsuleRewardCardInfo.CardType.Emote
					|| currentCard.RewardCardInfo.RewardCardType == CapsuleRewardCardInfo.CardType.EmoteText)
			{
				statusBar.SetActive(false);
			}
			//Dye
			else if (currentCard.RewardCardInfo.RewardCardType == CapsuleRewardCardInfo.CardType.Dye)
			{
				currentCard.ShowDyeIcon();
				statusBar.SetActive(false);
			}
		}

		private void ResetBarUI()
		{
			softIcon.SetActive(false);
			hardIcon.SetActive(false);
			currencyBarText.text = string.Empty;
			tacticBarXPText.text = string.Empty;
			statusText.text = string.Empty;
			tacticBarXPIcon.enabled = false;
			tacticBarFill.GetComponent<Image>().enabled = false;
			tacticBarCompleteFill.SetActive(false);
			tacticBarMaxFill.SetActive(false);
			currencyBar.SetActive(false);
			tacticBar.SetActive(false);
			statusBar.SetActive(true);

			dynamicNumber = 0;
		}

		#endregion

		#region Animation

		private void CreateCardSlotPositions()
		{
			slotPositions = new List<Vector3>();

			// With 4 cards, xMod is -1.25, so the slots run from (0.5, 0.8, 9) to (-3.25, 0.8,
			// 12). With no cards, the loop adds nothing.
			var xMod = -(FIELD_WIDTH / cardViews.Count);
			var zMod = 1f;

			for (var i = 0; i < cardViews.Count; i++)
			{
				var position = new Vector3(xMod * i, 0, zMod * i) + CARD_BASE_POSITION;
				slotPositions.Add(position);
			}
		}

		private GoTweenFlow CreateIntroAnimation()
		{
			var flow = new GoTweenFlow();

			for (var i = 0; i < cardViews.Count; i++)
			{
				var tween = cardViews[i].GetIntroAnim(slotPositions[i], CARD_ROTATION);
				// The deal sound plays as each card's intro tween begins.
				tween.setOnBeginHandler( CreateIntroAnimationBegin );
				flow.insert(i * DEAL_DELAY, tween);
			}

			flow.autoRemoveOnComplete = true;
			flow.setOnCompleteHandler(OnIntroAnimComplete);

			return flow;
		}

		private void CreateIntroAnimationBegin(AbstractGoTween tween)
		{
			AudioManager.TriggerAudioEvent("SFX_Crate_Card_next");
		}

		private void SetCurrentCardToNext()
		{
			// On an empty queue this does nothing and leaves currentCard as it was.
			if (cardViews.Count > 0)
			{
				currentCard = cardViews[0];
				cardViews.RemoveAt(0);
			}
		}

		private void SwitchOutDupCard()
		{
			// The panel and duplicate marker go away before SwitchCard swaps the card for the
			// second reveal.
			HideUI();
			currentCard.HideDupCardUI();
			currentCard.SwitchCard(TWEEN_DURATION);

		}

		private void RevealCurrentCard()
		{
			// Both flows start at time 0, so the move and the shuffle run side by side.
			var activeCardFlow = AnimateNewActiveCard();
			var shuffleFlow = ShuffleCardsForward();

			compositeFlow = new GoTweenFlow();
			compositeFlow.autoRemoveOnComplete = true;
			compositeFlow.setOnCompleteHandler(OnActiveAnimComplete);

			compositeFlow.insert(0, activeCardFlow);
			compositeFlow.insert(0, shuffleFlow);
			compositeFlow.play();
			// Set after play; until OnRevealAnimComplete a tap skips the move ahead (or, once
			// the move is done, does nothing) rather than advancing.
			cardTransitioning = true;
		}

		private void RevealDuplicateReward()
		{
		    var switchCardChain = AnimateDuplicateCard();
		    switchCardChain.autoRemoveOnComplete = true;
		    switchCardChain.setOnCompleteHandler(OnDuplicateAnimComplete);

		    switchCardChain.play();
		    // The interrupt path only jumps compositeFlow, which has finished by now, so a tap
		    // during this chain does nothing.
		    cardTransitioning = true;
		}

		private GoTweenFlow AnimateNewActiveCard()
		{
			var activeCardFlow = currentCard.GetMoveToActivePositionAnim(ACTIVE_CARD_POSITION, ACTIVE_CARD_SCALE);
			activeCardFlow.autoRemoveOnComplete = true;
			return activeCardFlow;
		}

		private GoTweenFlow ShuffleCardsForward()
		{
			var flow = new GoTweenFlow();
			for (var i = 0; i < cardViews.Count; i++)
			{
				var chain = cardViews[i].GetShuffleAnim(slotPositions[i]);
				flow.insert(i * (DEAL_DELAY / 1.5f), chain);
			}
			// The sound plays once for the whole shuffle, not per card.
			flow.setOnBeginHandler(OnShuffleCardsForwardBegin);
			flow.autoRemoveOnComplete = true;
			return flow;
		}

		private void OnShuffleCardsForwardBegin(AbstractGoTween tween)
		{
			AudioManager.TriggerAudioEvent("SFX_Crate_Card_next");
		}

		private GoTweenChain AnimateDuplicateCard()
		{
		    var switchCardChain = currentCard.GetDuplicateFlipAnim();
		    return switchCardChain;
		}

		private void OnIntroAnimComplete(AbstractGoTween tween)
		{
			// From here taps are accepted; the first card is popped and revealed without a tap.
			introAnimComplete = true;
			SetCurrentCardToNext();
			RevealCurrentCard();
		}

		private void OnActiveAnimComplete(AbstractGoTween tween)
		{
			// Cleared first, so a tap during the flip finds nothing to interrupt.
			compositeFlow = null;
			CapsuleRewardCardInfo.CardType eCardType = currentCard.RewardCardInfo.RewardCardType;
			// Dye and emote cards pass true to GetRevealAnim; every other type passes false.
			bool revealDuplicateCard = (eCardType == CapsuleRewardCardInfo.CardType.Dye || eCardType == CapsuleRewardCardInfo.CardType.Emote || eCardType == CapsuleRewardCardInfo.CardType.EmoteText);


			var switchRevealChain = currentCard.GetRevealAnim(revealDuplicateCard);
			switchRevealChain.autoRemoveOnComplete = true;
			switchRevealChain.setOnBeginHandler(OnRevealAnimBegin);
			switchRevealChain.setOnCompleteHandler(OnRevealAnimComplete);
			switchRevealChain.play();
		}

		private void OnRevealAnimBegin( AbstractGoTween tween )
		{
			AudioManager.TriggerAudioEvent("SFX_Crate_Card_Turned");
		}

		private void OnRevealAnimComplete(AbstractGoTween tween)
		{
			ShowUI();

			var cardType = currentCard.RewardCardInfo.RewardCardType;
			// A second reveal after a duplicate swap clears the duplicate state. A first reveal of
			// a non-new dye or emote sets it, so the next tap calls RevealDuplicateReward.
			if(dupCardTransitioning == true)
			{
				dupCardTransitioning = false;
			}
			else if (cardType == CapsuleRewardCardInfo.CardType.Dye || cardType == CapsuleRewardCardInfo.CardType.Emote || cardType == CapsuleRewardCardInfo.CardType.EmoteText)
			{
				if (currentCard.RewardCardInfo.IsNew == false)
				{
					dupCardTransitioning = true;
				}
			}

			cardTransitioning = false;
		}

		private void OnDuplicateAnimComplete(AbstractGoTween tween)
		{
			SwitchOutDupCard();

			// Same reveal choice as OnActiveAnimComplete, but no begin sound is attached here.
			bool revealDuplicateCard = currentCard.RewardCardInfo.RewardCardType == CapsuleRewardCardInfo.CardType.Dye
				|| currentCard.RewardCardInfo.RewardCardType == CapsuleRewardCardInfo.CardType.Emote
				|| currentCard.RewardCardInfo.RewardCardType == CapsuleRewardCardInfo.CardType.EmoteText;
			
			var switchRevealChain = currentCard.GetRevealAnim(revealDuplicateCard);
			switchRevealChain.autoRemoveOnComplete = true;
			// Completion returns to OnRevealAnimComplete, which finds dupCardTransitioning still
			// set and clears it.
			switchRevealChain.setOnCompleteHandler(OnRevealAnimComplete);
			switchRevealChain.play();
		}

		public void OnCardOutroComplete(AbstractGoTween tween)
		{
			// Destroys every card in deadViews at that moment, not only the one whose outro just
			// ended.
			foreach (var card in deadViews)
			{
				Destroy(card.gameObject);
			}
			deadViews.Clear();
		}

		private void RemoveCurrentCard()
		{
			currentCard.HideNameText();
			var outroFlow = currentCard.GetOutroAnim();
			outroFlow.setOnBeginHandler( OnOutroFlowBegin );
			// Parked before the outro plays; the caller reassigns currentCard right after.
			deadViews.Add(currentCard);
			outroFlow.autoRemoveOnComplete = true;
			outroFlow.setOnCompleteHandler(OnCardOutroComplete);
			outroFlow.play();
		}

		private void OnOutroFlowBegin(AbstractGoTween tween)
		{
			AudioManager.TriggerAudioEvent("SFX_Crate_Card_Disappear");
		}

		private void ShowUI()
		{
			sideUI.SetActive(true);

			GoTweenConfig scaleConfig = new GoTweenConfig();
			// PingPong over 2 iterations grows the panel to 1.05 and back.
			scaleConfig.loopType = GoLoopType.PingPong;
			scaleConfig.setIterations(2);
			scaleConfig.scale(1.05f, false);

			UIRevealTween = Go.to(sideUI.transform, 0.1f, scaleConfig);

			PopulateFields();
		}

		private void HideUI()
		{
			sideUI.SetActive(false);
		}
		#endregion
		/// <summary>
		/// Typically will be called via one tap to advance/skip card
		/// </summary>
		/// <returns><c>true</c> if one card was transitioned or started transition,
		/// <c>false</c> if there are no more cards to remove/reveal</returns>
		public bool TryTransition()
		{
			// Trying to transition us too fast could cause animation bugs
			if (!cardTransitioning)
			{
				// ignore reveal taps before the intro has finished
				if (!isCanOpening && introAnimComplete)
				{
					// A pending duplicate takes precedence: the tap plays its second flip instead
					// of retiring the card.
					if (!dupCardTransitioning)
					{
						// if all cards are revealed, tell mediator to exit
						if (AllRevealed)
						{
							return false;
						}

						if (cardViews.Count > 0)
						{
							// The current card must enter its outro before SetCurrentCardToNext
							// overwrites currentCard.
							HideUI();
							RemoveCurrentCard();

							SetCurrentCardToNext();
							RevealCurrentCard();
						}
					}
					else
					{
						RevealDuplicateReward();
					}
				}
			}
			else
			{
				InterruptCardTransition();
			}

			// Also returned when a tap is ignored, so the caller stops only on false.
			return true;
		}

		private void InterruptCardTransition()
		{
			// Jumps the composite to its full duration so the cards land in place; once
			// OnActiveAnimComplete has nulled it, this does nothing.
			if (compositeFlow != null)
				compositeFlow.goToAndPlay(compositeFlow.duration, true);
		}

		public bool LastCardRevealed()
		{
			// Unlike AllRevealed, this also waits for any running move or flip to finish.
			return cardViews.Count == 0 && !cardTransitioning;
		}

		#region Clean up

		private void ClearTweens()
		{
			if (UIRevealTween != null)
			{
				UIRevealTween.destroy();
				UIRevealTween = null;
			}
			if(animationFlow != null)
			{
				animationFlow.destroy();
				animationFlow = null;
			}

			if(cardStackTween != null)
			{
				cardStackTween.destroy();
				cardStackTween = null;
			}

			if (compositeFlow != null)
			{
				compositeFlow.destroy();
				compositeFlow = null;
			}
		}

		/// <summary>
		/// currentCard is in neither list once popped, so it is destroyed separately.
		/// </summary>
		private void ClearCards()
		{
			if (cardViews.Count > 0)
			{
				foreach (var card in cardViews)
				{
					Destroy(card.gameObject);
				}
			}

			if (deadViews.Count > 0)
			{
				foreach (var card in deadViews)
				{
					Destroy(card.gameObject);
				}
			}

			if (currentCard != null)
			{
				Destroy(currentCard.gameObject);
				currentCard = null;
			}
		}

		private void DestroyCapsule()
		{
			if (capsule != null)
			{
				Destroy(capsule.gameObject);
				capsule = null;
			}
		}

		public void SetCapsuleColor(Color colorA, Color colorB)
		{
			// Both setters forward to the capsule that Init creates only when hideCrate is false.
			capsule.SetColors(colorA, colorB);
		}

		public void SetCrateModel(string smRewardCrateModel, Texture crateTexture)
		{
			capsule.SetCrateModel(smRewardCrateModel, crateTexture);
		}


		#endregion

		private GoTweenFlow cardStackTween;
		/// <summary>
		/// Set by RevealCurrentCard and cleared on completion; it is the only tween a tap can skip.
		/// </summary>
		private GoTweenFlow compositeFlow;

		private TMPro.TextMeshProUGUI numberTarget;
		/// <summary>
		/// Set by DataReady and cleared again when the deal starts.
		/// </summary>
		private bool isDataReady;

		/// <summary>
		/// If the crate has already opened or was hidden, the deal starts within this call.
		/// </summary>
		public void DataReady()
		{
			isDataReady = true;

			CheckIfCanReveal();
		}
	}
}
