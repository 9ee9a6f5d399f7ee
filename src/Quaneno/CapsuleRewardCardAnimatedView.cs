/*
 * Shows one capsule reward card and animates it. Init fills the texts, card back, icon and reveal
 * effect from RewardCardInfo. The caller then runs the flows and chains returned by the Get...Anim
 * methods, and the reveal chains show the image and texts through tween callbacks partway through
 * the flip. StartTextTween counts dynamicNumber up to the new quantity while pulsing the bar
 * label, and SetAmountText redraws it on every update. For a duplicate, SwitchCard swaps in
 * DupRewardCardInfo and reruns Init. RewardCardInfo must be set before Init, and Init relies on
 * the card materials that Awake fetches.
 */
using System.Collections.Generic;
using System.Globalization;
using Pellabex.Assets;
using Pellabex.Audio;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Pellabex.Quaneno
{
	/// <summary>
	/// Holds the serialized card parts, the per-card tween state and the reward data that the Init,
	/// animation and count-up methods read.
	/// </summary>
	public class CapsuleRewardCardAnimatedView : MonoBehaviour
	{
		// Renderers
		[SerializeField] private SpriteRenderer equipmentCardImage = null;
		[SerializeField] private SpriteRenderer emoteCardImage = null;
		[SerializeField] private SpriteRenderer currencyCardImage = null;
		[SerializeField] private TextMeshPro cardQuantityText = null;
		[SerializeField] private MeshRenderer cardMesh = null;
		[SerializeField] private GameObject dyeImage = null;
		[SerializeField] private SpriteRenderer dyeAImage = null;
		[SerializeField] private SpriteRenderer dyeBImage = null;

		// Effects
		[SerializeField] private GameObject commonRevealFXPrefab = null;
		[SerializeField] private GameObject rareRevealFXPrefab = null;
		[SerializeField] private GameObject epicRevealFXPrefab = null;
		[SerializeField] private GameObject legendaryRevealFXPrefab = null;

		[SerializeField] private TextMeshPro ownedText = null;
		[SerializeField] private TextMeshPro newText = null;
		[SerializeField] private TextMeshPro emoteText = null;
		[SerializeField] private TextMeshPro cardNameText = null;
		[SerializeField] private TextMeshPro rarityText = null;
		[SerializeField] private TextMeshPro currentStatusText = null;
		[SerializeField] private GameObject currentStatusBar = null;
		[SerializeField] private TextMeshProUGUI tacticBarXPText = null;
		[SerializeField] private TextMeshProUGUI currencyBarText = null;
		[SerializeField] private Slider slider = null;
		[SerializeField] private GameObject tacticBarCompleteFill = null;
		[SerializeField] private GameObject tacticBarMaxFill = null;
		[SerializeField] private GameObject softIcon = null;
		[SerializeField] private GameObject hardIcon = null;
		[SerializeField] private GameObject tacticBar = null;
		[SerializeField] private GameObject currencyBar = null;
		[SerializeField] private GameObject prestigeBadge = null;
		[SerializeField] private MeshRenderer frontRenderer = null;
		[SerializeField] private MeshRenderer backRenderer = null;

		/// <summary>
		/// Base length in seconds that each animation scales by a fraction. It is set by Init and
		/// is zero until then.
		/// </summary>
		private float tweenDuration = 0.0f;
		/// <summary>
		/// Kept only so that OnDestroy can destroy it. Each new Get... call overwrites activeFlow
		/// or activeChain, so only the latest one is held.
		/// </summary>
		private GoTweenFlow introFlow = null;
		private GoTweenFlow activeFlow = null;
		private GoTweenChain activeChain = null;
		private GameObject revealFX = null;
		private Material frontCardMaterial = null;
		private Material backCardMaterial = null;

		/// <summary>
		/// Set by HandleStatusBarType only for currency, Tactic and Equipment cards. StartTextTween
		/// and SetAmountText write through it.
		/// </summary>
		private TextMeshProUGUI numberTarget;
		private GoTweenFlow countUpTweenFlow;

		/// <summary>
		/// Fixed count-up length, independent of the tweenDuration passed to Init.
		/// </summary>
		private static float TWEEN_DURATION = 0.5f;

		public CapsuleRewardCardInfo RewardCardInfo { get; set; }

		public CapsuleRewardCardInfo DupRewardCardInfo { get; set; }

		/// <summary>
		/// Public because the count-up tween in StartTextTween addresses this property by the
		/// string name "dynamicNumber". Renaming it means changing that string as well.
		/// </summary>
		public int dynamicNumber { get; set; }

		/// <summary>
		/// Runs before Init, which needs both materials for the CARD_ON keyword and the card-back
		/// sprite.
		/// </summary>
		private void Awake()
		{
			frontCardMaterial = TacticCard3DMaterialApplier.GetCardMaterial(frontRenderer);
			backCardMaterial = TacticCard3DMaterialApplier.GetCardMaterial(backRenderer);
		}

		/// <summary>
		/// Resets every reveal element to hidden so that a card reinitialised through SwitchCard
		/// starts clean. RewardedQuantity 5 gives "+ 5", and zero or a negative value gives an
		/// empty quantity text. Images stay disabled until RevealImage turns them on.
		/// </summary>
		public void Init(float tweenDuration)
		{
			this.tweenDuration = tweenDuration;

			HideTacticCard();

			currencyCardImage.enabled = false;
			equipmentCardImage.enabled = false;
			prestigeBadge.SetActive(false);
			emoteCardImage.enabled = false;
			cardQuantityText.enabled = false;
			ownedText.enabled = false;
			newText.enabled = false;
			cardNameText.enabled = false;
			rarityText.enabled = false;
			currentStatusText.enabled = false;
			currentStatusBar.SetActive(false);
			cardQuantityText.text = RewardCardInfo.RewardedQuantity > 0 ? string.Format("+ {0}", RewardCardInfo.RewardedQuantity) : string.Empty;
			ownedText.SetLocale("owned_label");
			newText.SetLocale("new_label");

			cardNameText.text = RewardCardInfo.CardName;
			rarityText.text = RewardCardInfo.TypeName;
			currentStatusText.text = RewardCardInfo.Status;
			SetCardBack(RewardCardInfo.Rarity);
			SetIconSprite();

			// A Rarity of -1 means no reveal effect, so ShowRevealFX later does nothing.
			if (RewardCardInfo.Rarity != -1)
			{
				LoadRevealFX();
			}

			HandleStatusBarType();
		}

		/// <summary>
		/// Currency cards show the currency bar with the gem or coin icon and hide the tactic bar.
		/// Tactic and Equipment cards show the tactic bar. Any other type leaves the bars and
		/// numberTarget untouched.
		/// </summary>
		private void HandleStatusBarType()
		{
			switch (RewardCardInfo.RewardCardType)
			{
				case CapsuleRewardCardInfo.CardType.SoftCurrency:
				case CapsuleRewardCardInfo.CardType.HardCurrency:
					numberTarget = currencyBarText;
					currencyBar.SetActive(true);
					tacticBar.SetActive(false);
					if (RewardCardInfo.RewardCardType == CapsuleRewardCardInfo.CardType.HardCurrency)
					{
						hardIcon.SetActive(true);
					}
					else
					{
						softIcon.SetActive(true);
					}

					break;
				case CapsuleRewardCardInfo.CardType.Tactic:
				case CapsuleRewardCardInfo.CardType.Equipment:
					numberTarget = tacticBarXPText;
					tacticBar.SetActive(true);
					break;
			}
		}

		/// <summary>
		/// The outer switch sends only Tactic cards to the rarity table. For example, Tactic with
		/// rarity 2 gives "cardback_epic" and rarity 7 gives "cardback_blank". Every other type
		/// picks its back by type alone, so Equipment gives "cardback_equip" whatever its rarity.
		/// </summary>
		private void SetCardBack(int rarity)
		{
			backCardMaterial.EnableKeyword(Utils.ShaderKeywords.CARD_ON);
			string cardBackFilePath = null;
			switch(RewardCardInfo.RewardCardType)
			{
				case CapsuleRewardCardInfo.CardType.Tactic:
					switch (rarity)
					{
						case 0:
							cardBackFilePath = "cardback_common";
							break;
						case 1:
							cardBackFilePath = "cardback_rare";
							break;
						case 2:
							cardBackFilePath = "cardback_epic";
							break;
						case 3:
							cardBackFilePath = "cardback_legendary";
							break;
						default:
							cardBackFilePath = "cardback_blank";
							break;
					}
					break;
				default:
					switch(RewardCardInfo.RewardCardType)
					{
						case CapsuleRewardCardInfo.CardType.Dye:
							cardBackFilePath = "cardback_dye";
							break;
						case CapsuleRewardCardInfo.CardType.Emote:
						case CapsuleRewardCardInfo.CardType.EmoteText:
							cardBackFilePath = "cardback_emote";
							break;
						case CapsuleRewardCardInfo.CardType.Equipment:
							cardBackFilePath = "cardback_equip";
							break;
						case CapsuleRewardCardInfo.CardType.SoftCurrency:
						case CapsuleRewardCardInfo.CardType.HardCurrency:
							cardBackFilePath = "cardback_currency";
							break;
						default:
							cardBackFilePath = "cardback_blank";
							break;
					}
					break;
			}

			// The chosen key is loaded as a sprite and applied to the back material, whose CARD_ON
			// keyword was enabled at the top.
			var cardBackSprite = KeyExtensions.ToUnityAsset<Sprite>(cardBackFilePath);
			TacticCard3DMaterialApplier.ApplyCardSprite(cardBackSprite, backCardMaterial);
		}

		/// <summary>
		/// Assigns the sprite for the card type without showing it; RevealImage enables it later.
		/// </summary>
		private void SetIconSprite()
		{
			// Cleared first so that an emote text from an earlier card does not stay after
			// SwitchCard.
			emoteText.text = string.Empty;
			if (RewardCardInfo.RewardCardType == CapsuleRewardCardInfo.CardType.HardCurrency || RewardCardInfo.RewardCardType == CapsuleRewardCardInfo.CardType.SoftCurrency)
			{
				SetCurrencyImage(RewardCardInfo.IconAssetId);
			}
			else if (RewardCardInfo.RewardCardType == CapsuleRewardCardInfo.CardType.Equipment)
			{
				SetEquipmentImage(RewardCardInfo.IconAssetId);
			}
			else if (RewardCardInfo.RewardCardType == CapsuleRewardCardInfo.CardType.Tactic)
			{
				SetTacticCardImage(RewardCardInfo.IconAssetId);
			}
			else if (RewardCardInfo.RewardCardType == CapsuleRewardCardInfo.CardType.Emote)
			{
				SetEmoteCardImage(RewardCardInfo.IconAssetId);
			}
			else if (RewardCardInfo.RewardCardType == CapsuleRewardCardInfo.CardType.EmoteText)
			{
				// For EmoteText cards, IconAssetId is a locale key rather than a sprite id, and it
				// is drawn over the blank "emote_empty" sprite.
				SetEmoteText(RewardCardInfo.IconAssetId);
			}
			else if (RewardCardInfo.RewardCardType == CapsuleRewardCardInfo.CardType.Dye)
			{
				// Dye cards show no front art layer; their icon comes from SetDyeColors and
				// ShowDyeIcon.
				HideTacticCard();
			}
		}

		/// <summary>
		/// Picks the effect prefab by rarity. Any value outside 0 to 3 keeps the common prefab that
		/// the variable starts with.
		/// </summary>
		public void LoadRevealFX()
		{
			GameObject fxPrefab = commonRevealFXPrefab;
			switch (RewardCardInfo.Rarity)
			{
				case 0:
					fxPrefab = commonRevealFXPrefab;
					break;
				case 1:
					fxPrefab = rareRevealFXPrefab;
					break;
				case 2:
					fxPrefab = epicRevealFXPrefab;
					break;
				case 3:
					fxPrefab = legendaryRevealFXPrefab;
					break;
			}

			revealFX = Instantiate(fxPrefab);
			// SetParent keeps the world position by default, so the prefab's local position,
			// rotation and scale are copied back afterwards to place the effect relative to the
			// card as authored.
			revealFX.transform.SetParent(transform);
			revealFX.transform.localPosition = fxPrefab.transform.localPosition;
			revealFX.transform.localEulerAngles = fxPrefab.transform.localEulerAngles;
			revealFX.transform.localScale = fxPrefab.transform.localScale;
			// Starts inactive and waits for ShowRevealFX.
			revealFX.SetActive(false);
		}

		public void ShowRevealFX()
		{
			// Null when Init skipped LoadRevealFX for Rarity -1.
			if (revealFX != null)
			{
				revealFX.SetActive(true);
			}
		}

		public void SetEquipmentImage(string assetId)
		{
			Sprite icon = AssetManager.GetUnityAsset<Sprite>(assetId);
			equipmentCardImage.sprite = icon;
		}

		public void SetTacticCardImage(string assetId)
		{
			Sprite icon = AssetManager.GetUnityAsset<Sprite>(assetId);
			TacticCard3DMaterialApplier.ApplyCardSprite(icon, frontCardMaterial);
		}

		private void SetEmoteCardImage(string iconAssetId)
		{
			Sprite icon = AssetManager.GetUnityAsset<Sprite>(iconAssetId);
			emoteCardImage.sprite = icon;
		}

		private void SetEmoteText(string localeId)
		{
			SetEmoteCardImage("emote_empty");
			emoteText.SetLocale(localeId);
		}

		public void SetCurrencyImage(string assetId)
		{
			Sprite icon = AssetManager.GetUnityAsset<Sprite>(assetId);
			currencyCardImage.sprite = icon;
		}

		/// <summary>
		/// The move, rotate and scale tweens are all inserted at time zero so they run in parallel.
		/// The rotation ends early: with a duration of 0.6 it finishes at 0.4, and the card keeps
		/// moving and shrinking until 0.6.
		/// </summary>
		public GoTweenFlow GetIntroAnim(Vector3 destination, Vector3 finalRotation)
		{
			float duration = this.tweenDuration;

			introFlow = new GoTweenFlow();

			// The path runs from the current local position through the fixed point (-3, 2, 6) to
			// the destination, with ExpoOut easing along it.
			var spline = new GoSpline(new List<Vector3>()
			{
				transform.localPosition,
				new Vector3(-3.0f, 2.0f, 6.0f),
				destination
			});

			var moveConfig = new GoTweenConfig()
				.setEaseType(GoEaseType.ExpoOut)
				.positionPath(spline, false);

			var scaleConfig = new GoTweenConfig()
				.setEaseType(GoEaseType.QuadIn)
				.scale(0.009f, false);

			var rotateConfig = new GoTweenConfig()
				.setEaseType(GoEaseType.Linear)
				.localRotation(finalRotation, false);

			var moveTween = Go.to(transform, duration, moveConfig);
			var scaleTween = Go.to(transform, duration, scaleConfig);
			var rotateTween = Go.to(transform, duration / 3 * 2, rotateConfig);

			introFlow.insert(0.0f, moveTween);
			introFlow.insert(0.0f, rotateTween);
			introFlow.insert(0.0f, scaleTween);

			return introFlow;
		}

		/// <summary>
		/// One tween moves the card to activePosition, clears its local rotation and sets a uniform
		/// scale of activeScale over the full tweenDuration.
		/// </summary>
		public GoTweenFlow GetMoveToActivePositionAnim(Vector3 activePosition, float activeScale)
		{
			activeFlow = new GoTweenFlow();
			var activeMoveConfig = new GoTweenConfig()
				.setEaseType(GoEaseType.ExpoOut)
				.localPosition(activePosition, false)
				.localRotation(Vector3.zero, false)
				.scale(activeScale, false);

			activeFlow.insert(0.0f, new GoTween(transform, tweenDuration, activeMoveConfig));
			return activeFlow;
		}

		/// <summary>
		/// Plays the same three-step flip as GetRevealAnim but triggers no text callback, and it
		/// hides the name and rarity at once. Every target is computed from the transform at call
		/// time, so the call should come when the card is at rest.
		/// </summary>
		public GoTweenChain GetDuplicateFlipAnim()
		{
			activeChain = new GoTweenChain();

			cardNameText.enabled = false;
			rarityText.enabled = false;

			var tweenConfig1st = new GoTweenConfig()
				.scale(transform.localScale.x * 0.8f, false)
				.rotation(transform.localRotation.eulerAngles - new Vector3(0, -30.0f, -30.0f), false)
				.setEaseType(GoEaseType.SineOut);

			var tweenConfig2nd = new GoTweenConfig()
				.scale(transform.localScale.x * 1.4f, false)
				.rotation(transform.localRotation.eulerAngles + new Vector3(0, 220.0f, 0), false)
				.setEaseType(GoEaseType.Linear);

			var tweenConfig3rd = new GoTweenConfig()
				.scale(transform.localScale.x, false)
				.rotation(transform.localRotation.eulerAngles + new Vector3(0, 180.0f, 0), false)
				.setEaseType(GoEaseType.QuadOut)
				.onInit(RevealImage);

			// The steps take 0.3, 0.4 and 0.2 of tweenDuration, so a duration of 1 gives a 0.9
			// second flip. Scale goes to 0.8 of the starting x scale, then 1.4, then back to the
			// start, while the card ends 180 degrees around y.
			activeChain.append(new GoTween(transform, tweenDuration * 0.3f, tweenConfig1st));
			activeChain.append(new GoTween(transform, tweenDuration * 0.4f, tweenConfig2nd));
			activeChain.append(new GoTween(transform, tweenDuration * 0.2f, tweenConfig3rd));

			return activeChain;
		}

		/// <summary>
		/// Flips the card and chooses which texts appear when the middle step ends.
		/// </summary>
		public GoTweenChain GetRevealAnim(bool hideQuantity)
		{
			activeChain = new GoTweenChain();
			var tweenConfig1st = new GoTweenConfig()
				.scale(transform.localScale.x * 0.8f, false)
				.rotation(transform.localRotation.eulerAngles - new Vector3(0, -30.0f, -30.0f) , false)
				.setEaseType(GoEaseType.SineOut);

			var tweenConfig2nd = new GoTweenConfig()
				.scale(transform.localScale.x * 1.4f, false)
				.rotation(transform.localRotation.eulerAngles + new Vector3(0, 220.0f, 0), false)
				.setEaseType(GoEaseType.Linear);
			// RevealText shows the quantity and texts, while ShowIsNew shows the owned or new
			// label and leaves the quantity hidden.
			if (!hideQuantity)
			{
				tweenConfig2nd.onComplete(RevealText);
			}
			else
			{
				tweenConfig2nd.onComplete(ShowIsNew);
			}

			var tweenConfig3rd = new GoTweenConfig()
				.scale(transform.localScale.x, false)
				.rotation(transform.localRotation.eulerAngles + new Vector3(0, 180.0f, 0), false)
				.setEaseType(GoEaseType.QuadOut)
				.onInit(RevealImage);

			activeChain.append(new GoTween(transform, tweenDuration * 0.3f, tweenConfig1st));
			activeChain.append(new GoTween(transform, tweenDuration * 0.4f, tweenConfig2nd));
			activeChain.append(new GoTween(transform, tweenDuration * 0.2f, tweenConfig3rd));

			return activeChain;
		}

		/// <summary>
		/// The NEW label appears only for new rewards; the owned label is never shown here.
		/// </summary>
		public void RevealText(AbstractGoTween tween)
		{
			cardQuantityText.enabled = true;
			if (RewardCardInfo.IsNew)
			{
				newText.enabled = true;
			}
			cardNameText.enabled = true;
			rarityText.enabled = true;
			// The status line and bar appear only for card types that have a progress or currency
			// bar.
			var showStatus = RewardCardInfo.RewardCardType == CapsuleRewardCardInfo.CardType.Tactic ||
							RewardCardInfo.RewardCardType == CapsuleRewardCardInfo.CardType.Equipment ||
							RewardCardInfo.RewardCardType == CapsuleRewardCardInfo.CardType.HardCurrency ||
							RewardCardInfo.RewardCardType == CapsuleRewardCardInfo.CardType.SoftCurrency;
			currentStatusText.enabled = showStatus;
			currentStatusBar.SetActive(showStatus);
		}

		/// <summary>
		/// Exactly one of the owned and new labels is shown, depending on IsNew.
		/// </summary>
		public void ShowIsNew(AbstractGoTween tween)
		{
			ownedText.enabled = !RewardCardInfo.IsNew;
			newText.enabled = RewardCardInfo.IsNew;
			cardNameText.enabled = true;
			rarityText.enabled = true;
			var showStatus = RewardCardInfo.RewardCardType == CapsuleRewardCardInfo.CardType.Tactic ||
							RewardCardInfo.RewardCardType == CapsuleRewardCardInfo.CardType.Equipment ||
							RewardCardInfo.RewardCardType == CapsuleRewardCardInfo.CardType.HardCurrency ||
							RewardCardInfo.RewardCardType == CapsuleRewardCardInfo.CardType.SoftCurrency;
			currentStatusText.enabled = showStatus;
			currentStatusBar.SetActive(showStatus);
		}

		/// <summary>
		/// Equipment cards also show the prestige badge according to IsPrestiged. Tactic cards show
		/// the front art through the material keyword. Dye cards enable nothing here.
		/// </summary>
		public void RevealImage(AbstractGoTween tween)
		{
			if (RewardCardInfo.RewardCardType == CapsuleRewardCardInfo.CardType.SoftCurrency
				|| RewardCardInfo.RewardCardType == CapsuleRewardCardInfo.CardType.HardCurrency)
			{
				currencyCardImage.enabled = true;
			}
			else if (RewardCardInfo.RewardCardType == CapsuleRewardCardInfo.CardType.Equipment)
			{
				equipmentCardImage.enabled = true;
				prestigeBadge.SetActive(RewardCardInfo.IsPrestiged);
			}
			else if (RewardCardInfo.RewardCardType == CapsuleRewardCardInfo.CardType.Emote ||
					RewardCardInfo.RewardCardType == CapsuleRewardCardInfo.CardType.EmoteText)
			{
				emoteCardImage.enabled = true;
			}
			else if (RewardCardInfo.RewardCardType == CapsuleRewardCardInfo.CardType.Tactic)
			{
				ShowTacticCard();
			}
		}

		/// <summary>
		/// Nudges the card 0.2 along local x and then returns it to the given position. With a
		/// tweenDuration of 0.5 this takes 0.2 seconds out and 0.125 seconds back.
		/// </summary>
		public GoTweenChain GetShuffleAnim(Vector3 position)
		{
			activeChain = new GoTweenChain();

			var tweenConfig1 = new GoTweenConfig()
				.localPosition(position + new Vector3(0.2f, 0.0f, 0.0f), false)
				.setEaseType(GoEaseType.SineOut);
			var tweenConfig2 = new GoTweenConfig()
				.localPosition(position, false)
				.setEaseType(GoEaseType.SineInOut);

			var tween1 = new GoTween(transform, tweenDuration * 0.4f, tweenConfig1);
			var tween2 = new GoTween(transform, tweenDuration * 0.25f, tweenConfig2);

			activeChain.append(tween1);
			activeChain.append(tween2);

			return activeChain;
		}

		/// <summary>
		/// Both targets are relative, so the card spins a further 360 degrees around y and slides
		/// 10 units along x from wherever it is.
		/// </summary>
		public GoTweenFlow GetOutroAnim()
		{
			activeFlow = new GoTweenFlow();
			var outroFlow = new GoTweenConfig()
				.rotation(new Vector3(0.0f, 360.0f, 0.0f), true)
				.setEaseType(GoEaseType.Linear)
				.localPosition(new Vector3(10.0f, 0.0f, 0.0f), true);

			activeFlow.insert(0.0f, Go.to(transform, tweenDuration, outroFlow));
			return activeFlow;
		}

		/// <summary>
		/// Activates the card first so that the tweens and label are live.
		/// </summary>
		public void StartTextTween()
		{
			gameObject.SetActive(true);
			dynamicNumber = RewardCardInfo.OldQuantity;

			// The bounce count is capped at 10. RewardedQuantity 25 gives 10 pulses of 0.05
			// seconds, and RewardedQuantity 3 gives 3 pulses of about 0.167 seconds, within the
			// 0.5 second count.
			int iterations = Mathf.Min(RewardCardInfo.RewardedQuantity, 10);
			float duration = TWEEN_DURATION;

			countUpTweenFlow = new GoTweenFlow();

			var tweenConfig = new GoTweenConfig()
				.onUpdate(OnNumberTweenUpdate)
				          .intProp("dynamicNumber", RewardCardInfo.NewQuantity);

			var bounceTweenConfig = new GoTweenConfig()
				.onUpdate(OnNumberTweenUpdate)
				                    .setLoopType(GoLoopType.PingPong)
				                    .setEaseType(GoEaseType.QuintOut)
							        .scale(1.1f)
							        .setIterations(iterations);

			// Targets this component, tweening dynamicNumber from OldQuantity up to NewQuantity.
			var numbPulseTween = Go.to(this, duration, tweenConfig);
			var numbBouncetween = Go.to(numberTarget.transform, duration / iterations, bounceTweenConfig);

			// The flow removes itself on completion, and its handler then destroys it and writes
			// the final value.
			countUpTweenFlow.autoRemoveOnComplete = true;
			countUpTweenFlow.setOnCompleteHandler(OnCountUpTweenComplete);
			countUpTweenFlow.insert(0, numbPulseTween);
			countUpTweenFlow.insert(0, numbBouncetween);
			countUpTweenFlow.play();

			//Audio
			switch (RewardCardInfo.RewardCardType)
			{
				case CapsuleRewardCardInfo.CardType.SoftCurrency:
					AudioManager.TriggerAudioEvent("SFX_Reward_Coins_Loop", string.Empty);
					break;
				case CapsuleRewardCardInfo.CardType.HardCurrency:
					AudioManager.TriggerAudioEvent("SFX_Reward_Gems_Loop", string.Empty);
					break;
			}
		}

		/// <summary>
		/// Destroys the finished flow and writes the end value once more, so the label shows the
		/// final number.
		/// </summary>
		private void OnCountUpTweenComplete(AbstractGoTween obj)
		{
			ClearTextTween();
			SetAmountText();
		}

		/// <summary>
		/// Both tweens call this on every update. Unity reports a destroyed GameObject as null, and
		/// in that case the tween destroys itself instead of writing to it.
		/// </summary>
		void OnNumberTweenUpdate(AbstractGoTween obj)
		{
			if (gameObject != null)
			{
				SetAmountText();
			}
			else
			{
				obj.destroy();
			}
		}

		/// <summary>
		/// Numbers use the N0 format with the invariant culture, giving comma thousands separators
		/// and no decimals.
		/// </summary>
		public void SetAmountText()
		{
			if (RewardCardInfo.RewardCardType == CapsuleRewardCardInfo.CardType.Tactic ||
				RewardCardInfo.RewardCardType == CapsuleRewardCardInfo.CardType.Equipment)
			{
				if (!RewardCardInfo.IsMaxLevel)
				{
					// For example, dynamicNumber 1250 with LevelMaxQuantity 2000 shows "1,250 /
					// 2000" and sets the slider to 0.625. The maximum is not passed through N0.
					numberTarget.text = string.Format("{0} / {1}", dynamicNumber.ToString("N0", CultureInfo.InvariantCulture), RewardCardInfo.LevelMaxQuantity);

					if (dynamicNumber < RewardCardInfo.LevelMaxQuantity)
					{
						slider.value = (float)dynamicNumber / (float)RewardCardInfo.LevelMaxQuantity;
					}
					else
					{
						tacticBarCompleteFill.SetActive(true);
					}
				}
				else
				{
					numberTarget.text = dynamicNumber.ToString("N0", CultureInfo.InvariantCulture);
					tacticBarMaxFill.SetActive(true);
				}
			}
			else
			{
				numberTarget.text = dynamicNumber.ToString("N0", CultureInfo.InvariantCulture);
			}
		}

		/// <summary>
		/// Shared by the count-up completion handler; the null check makes repeat calls harmless.
		/// </summary>
		private void ClearTextTween()
		{
			if (countUpTweenFlow != null)
			{
				countUpTweenFlow.destroy();
				countUpTweenFlow = null;
			}
		}

		public void HideNameText()
		{
			currentStatusText.enabled = false;
			currentStatusBar.SetActive(false);
			cardNameText.enabled = false;
			rarityText.enabled = false;
		}

		public void SetDyeColors(Color color0, Color color1)
		{
			dyeAImage.color = color0;
			dyeBImage.color = color1;
		}

		public void ShowDyeIcon()
		{
			dyeImage.SetActive(true);
		}

		public void DisableQuantityText()
		{
			cardQuantityText.gameObject.SetActive(false);
		}

		public void DisableMesh()
		{
			cardMesh.enabled = false;
		}

		/// <summary>
		/// The owned and new labels are deactivated as GameObjects, so enabling their components
		/// later in RevealText or ShowIsNew does not show them.
		/// </summary>
		public void HideDupCardUI()
		{
			HideTacticCard();
			currencyCardImage.enabled = false;
			cardQuantityText.enabled = false;
			// Starts a scale tween on the dye icon's transform.
			dyeImage.transform.scaleTo(0.3f, 0.0f);
			ownedText.gameObject.SetActive(false);
			newText.gameObject.SetActive(false);
		}

		/// <summary>
		/// Turns the mesh back on in case DisableMesh hid it, then reruns Init with
		/// DupRewardCardInfo, which must be set beforehand.
		/// </summary>
		public void SwitchCard(float tweenDuration)
		{
			cardMesh.enabled = true;
			RewardCardInfo = DupRewardCardInfo;
			Init(tweenDuration);
		}

		/// <summary>
		/// The CARD_ON keyword on the front material controls whether the tactic art is drawn.
		/// </summary>
		private void ShowTacticCard()
		{
			frontCardMaterial.EnableKeyword(Utils.ShaderKeywords.CARD_ON);
		}

		private void HideTacticCard()
		{
			frontCardMaterial.DisableKeyword(Utils.ShaderKeywords.CARD_ON);
		}

		/// <summary>
		/// Destroys any stored tweens so they stop driving this transform after the card is gone.
		/// </summary>
		private void OnDestroy()
		{
			if (introFlow != null)
			{
				introFlow.destroy();
				introFlow = null;
			}

			if (activeFlow != null)
			{
				activeFlow.destroy();
				activeFlow = null;
			}

			if (activeChain != null)
			{
				activeChain.destroy();
				activeChain = null;
			}

			if (countUpTweenFlow != null)
			{
				countUpTweenFlow.destroy();
				countUpTweenFlow = null;
			}
		}

		public void Hide()
		{
			gameObject.SetActive(false);
		}

		public void Show()
		{
			gameObject.SetActive(true);
		}

	}
}
