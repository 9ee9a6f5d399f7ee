/*
 * Draws one tactic card: it colours the card by rarity, shows its icon, energy timer and lock
 * state, and fills the level and experience bar. SetCard records the card, applies the visuals
 * that depend on the card's state, then calls Refresh. Refresh can also be called alone to redraw
 * the level area from the card's current values. Icons come from the static iconCache, which
 * InitIconCache must fill before any SetCard. Otherwise the dictionary lookup throws
 * KeyNotFoundException. Clicks raise TacticCardSelect while clicks are enabled. AnimateXpFrom
 * tweens the CurrentXp property and redraws the bar on each update until it raises
 * PreviousXpAnimationComplete.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Pellabex.Assets;
using TMPro;

namespace Pellabex.Quaneno
{
    public class TacticCardView : MonoBehaviour, IPointerClickHandler
    {
        [SerializeField] private Image cardSlot;
        [SerializeField] private Image tacticImage;
        [SerializeField] private TextMeshProUGUI tacticNameText;
        [SerializeField] private TextMeshProUGUI currentLevelText;
        [SerializeField] private GameObject levelBarContainer;
        [SerializeField] private Slider progressFill;
        [SerializeField] private Image upgradableFill;
        [SerializeField] private Image maxLevelFill;
        [SerializeField] private TextMeshProUGUI currentLevelProgressText;
        /// <summary>
        /// Energy-cost timer, shown only for found or info-only cards that are not special.
        /// </summary>
        [SerializeField] private ColorTimer burnTimeIcon;
        [SerializeField] private Image swapHighlight;
        [SerializeField] private Image darkBackground;
        [SerializeField] private Image classLockIcon;
        [SerializeField] private Image rarityBackgroundBar;
        [SerializeField] private Color32 progressTextColor;
        [SerializeField] private Color32 upgradeReadyTextColor;
        [SerializeField] private Image cardNotFound;
        [SerializeField] private GameObject rankLockContainer;
        [SerializeField] private Image rankLockIcon;
        [SerializeField] private TextMeshProUGUI rankNumber;
        [SerializeField] private GumPulse pulseEffect;
        [SerializeField] private NewRooster newRooster;

        /// <summary>
        /// The live experience tween; it is non-null only between AnimateXpFrom and completion or
        /// destruction.
        /// </summary>
        private GoTween fillTween;
        /// <summary>
        /// Set by SetCard. When true, Refresh hides the level area and disables pressing whether or
        /// not the card is found.
        /// </summary>
        private bool showInfoOnly = false;
        private bool clickEnabled = true;

        public TacticCard Card { get; private set; }

        public delegate void TacticCardClickEventHandler(TacticCardView source);
        public event TacticCardClickEventHandler TacticCardSelect;

        public delegate void PreviousXpAnimationCompleteEventHandler(TacticCardView source);
        public event PreviousXpAnimationCompleteEventHandler PreviousXpAnimationComplete;

        /// <summary>
        /// Animated by name through the tween in AnimateXpFrom, so renaming it breaks the
        /// animation.
        /// </summary>
        public int CurrentXp { get; set; }

        /// <summary>
        /// Shared by all card views. Keys are tactic ids for normal icons and disabled-icon asset
        /// ids for greyed icons.
        /// </summary>
        public static Dictionary<string, Sprite> iconCache = new Dictionary<string, Sprite>();

        void Start ()
        {
            swapHighlight.gameObject.SetActive(false);
        }

        void OnDestroy()
        {
            // Destroys a running tween so it stops updating a view that no longer exists.
            if (fillTween != null)
            {
                fillTween.destroy();
                fillTween = null;
            }
        }

        public void SetCard(TacticCard tacticCard, bool isButton = true, bool showInfoOnly = false)
        {
            // Card must be set before ShowClassLockIcon, which reads it.
            Card = tacticCard;

            float[] rarityColor = tacticCard.rarity.RarityColor;
            // Takes the first three entries of the rarity float array as red, green and blue, with
            // alpha left at 1.
            Color rColor = new Color (rarityColor [0], rarityColor [1], rarityColor [2]);
            cardSlot.color = rColor;
            // The background bar uses the same hue at a quarter opacity.
            rarityBackgroundBar.color = new Color (rColor.r, rColor.g, rColor.b, 0.25f);
            tacticNameText.color = (Color) GumUtil.GetProportionalColor (rColor, Color.white, 0.5f);
            ShowClassLockIcon();

            this.showInfoOnly = showInfoOnly;

            newRooster.Init(RoosterMenuType.MovesMenu, tacticCard.Id);

            // The info-only and found branches both show the normal icon at full alpha. A card
            // that is neither gets its disabled icon at half alpha, no timer and a rank lock
            // check.
            if (showInfoOnly)
            {
                tacticImage.sprite = iconCache[tacticCard.Id];
                // A negative energy cost leaves the timer values unchanged, though its visibility
                // is still set below.
                if (tacticCard.EnergyCost >= 0)
                {
                    burnTimeIcon.SetMaxTime(StaticModelUtils.MaxTacticEnergyCost);
                    burnTimeIcon.UpdateTimer(tacticCard.EnergyCost);
                }
                burnTimeIcon.gameObject.SetActive(!Card.IsSpecial);
                tacticImage.color = new Color(tacticImage.color.r, tacticImage.color.g, tacticImage.color.b, 1f);
            }
            else if (tacticCard.IsFound)
            {
                tacticImage.sprite = iconCache[tacticCard.Id];
                if (tacticCard.EnergyCost >= 0)
                {
                    burnTimeIcon.SetMaxTime(StaticModelUtils.MaxTacticEnergyCost);
                    burnTimeIcon.UpdateTimer(tacticCard.EnergyCost);
                }
                burnTimeIcon.gameObject.SetActive(!Card.IsSpecial);
                tacticImage.color = new Color(tacticImage.color.r, tacticImage.color.g, tacticImage.color.b, 1f);
            }
            else
            {
                tacticImage.sprite = iconCache[tacticCard.DisabledId];
                tacticImage.color = new Color(tacticImage.color.r, tacticImage.color.g, tacticImage.color.b, 0.5f);
                burnTimeIcon.gameObject.SetActive(false);
                LockCard(!Card.IsUnlocked);
            }

            tacticNameText.SetLocale(tacticCard.TacticNameKey, false);

            // Adds GumPressable at most once. Later calls with isButton false do not remove it.
            if (isButton && gameObject.GetComponent<GumPressable>() == null)
            {
                gameObject.AddComponent<GumPressable>();
            }

            Refresh();
        }

        /// <summary>
        /// The rank lock shows only for a locked card that is not found. The lock icon is the small
        /// icon of the rank whose Rank equals the card's UnlockRank.
        /// </summary>
        private void LockCard(bool isLocked)
        {
            rankLockContainer.gameObject.SetActive(isLocked && !Card.IsFound);
            if (isLocked)
            {
                SMRank rank = (SMRank)StaticModelManager.GetStaticModelObjectByProperty("Pellabex.Quaneno.SMRank", "Rank", Card.UnlockRank);
                rankLockIcon.sprite = AssetManager.GetUnityAsset<Sprite>(rank.IconSmall.Id);
                rankNumber.text = Card.UnlockRank.ToString();
            }
        }

        public void ShowClassLockIcon()
        {
            // The class icon shows only for a found card restricted to a class.
            if (Card.limitedClass != null && Card.IsFound)
            {
                Sprite classIcon = AssetManager.GetUnityAsset<Sprite>(Card.limitedClass.TacticLockedIcon.Id);
                classLockIcon.sprite = classIcon;
                classLockIcon.gameObject.SetActive(true);
            }
            else
            {
                classLockIcon.gameObject.SetActive(false);
            }
        }

        public void ShowDarkBackground()
        {
            darkBackground.gameObject.SetActive(true);
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            // The new-item marker is removed on every click, even while clicks are disabled.
            newRooster.Remove();
            if (TacticCardSelect != null && clickEnabled)
            {
                TacticCardSelect(this);
            }
        }

        public void Disable()
        {
            clickEnabled = false;
        }

        public void Enable()
        {
            clickEnabled = true;
        }

        public void EnablePulse()
        {
            pulseEffect.enabled = true;
        }

        public void DisablePulse()
        {
            pulseEffect.enabled = false;
        }

        public void AddSwapHighlight()
        {
            // Skips the change when the highlight's game object compares equal to null, as a
            // destroyed Unity object does.
            if (!swapHighlight.gameObject.Equals(null))
            {
                swapHighlight.gameObject.SetActive(true);
            }
        }

        public void RemoveSwapHighlight()
        {
            if (!swapHighlight.gameObject.Equals(null))
            {
                swapHighlight.gameObject.SetActive(false);
            }
        }

        public void Refresh ()
        {
            // Repeats the visibility rules from SetCard so that a standalone Refresh stays
            // consistent.
            burnTimeIcon.gameObject.SetActive((Card.IsFound || showInfoOnly) && !Card.IsSpecial);
            LockCard(!Card.IsUnlocked);

            if (showInfoOnly)
            {
                currentLevelText.gameObject.SetActive(false);
                levelBarContainer.SetActive(false);

                if (gameObject.GetComponent<GumPressable>() != null)
                {
                    gameObject.GetComponent<GumPressable>().enabled = false;
                }
            }
            else if (Card.IsFound)
            {
                currentLevelText.gameObject.SetActive(true);
                levelBarContainer.SetActive(true);
                currentLevelText.SetLocale("tactic_current_level", false, new LocaleParam(Card.fighterTactic.Level.ToString()));
                
                bool isUpgradable = Card.CanUpgrade;
                bool isMaxLevel = Card.IsMaxLevel;

                // Exactly one bar variant shows: maxLevelFill at max level, otherwise
                // upgradableFill if upgradable, otherwise progressFill.
                upgradableFill.gameObject.SetActive(isUpgradable && !isMaxLevel);
                progressFill.gameObject.SetActive(!isUpgradable && !isMaxLevel);
                maxLevelFill.gameObject.SetActive(isMaxLevel);
                // The text uses the ready colour when the card can upgrade or is at max level.
                currentLevelProgressText.color = isUpgradable || isMaxLevel ? upgradeReadyTextColor : progressTextColor;

                if (Card.IsMaxLevel) {
					currentLevelProgressText.SetLocale("max_level", false);
                    // Fills the slider fully at max level instead of computing a ratio.
                    progressFill.value = 1;
                } else {
                    SetCurrentLevelXpProgressFill(Card.fighterTactic.XpRelativeToLevel);
                    SetCurrentLevelProgressText(Card.fighterTactic.XpRelativeToLevel);
                }
            }
            else
            {
                currentLevelText.gameObject.SetActive(false);
                levelBarContainer.SetActive(false);

                if (gameObject.GetComponent<GumPressable>() != null)
                {
                    gameObject.GetComponent<GumPressable>().enabled = false;
                }
            }
        }

        private void SetCurrentLevelProgressText(int amount)
        {
            // Formats as current over the level's maximum, for example 30 and 50 give 30/50.
            currentLevelProgressText.text = string.Format("{0}/{1}", amount, Card.fighterTactic.MaxXpRelativeToLevel);
        }

        private void SetCurrentLevelXpProgressFill(float amount)
        {
            // Clamped to at most 1: 30 of 50 gives 0.6, while 70 of 50 stays at 1.
            progressFill.value = Mathf.Min(1, amount / Card.fighterTactic.MaxXpRelativeToLevel);
        }

        public void AnimateXpFrom(int previousXp)
        {
            // Draws the starting value at once, so the bar does not show the old value for a frame
            // before the tween begins.
            CurrentXp = previousXp;
            SetCurrentLevelProgressText(CurrentXp);
            SetCurrentLevelXpProgressFill(CurrentXp);
            // Tweens CurrentXp over a duration of 1 to the card's current experience; the begin
            // and update handlers redraw from it.
            fillTween = Go.to(this, 1, new GoTweenConfig().intProp("CurrentXp", Card.fighterTactic.XpRelativeToLevel));
            fillTween.setOnBeginHandler(OnFillUpdate);
            fillTween.setOnUpdateHandler(OnFillUpdate);
            fillTween.setOnCompleteHandler(OnFillComplete);
        }

        private void OnFillComplete(AbstractGoTween obj)
        {
            // Drops the tween, then calls Refresh so the bar variant and text match the card's
            // final state before listeners are told.
            fillTween.destroy();
            fillTween = null;
            Refresh();
            if (PreviousXpAnimationComplete != null)
            {
                PreviousXpAnimationComplete(this);
            }
        }

        private void OnFillUpdate(AbstractGoTween obj)
        {
            SetXp(CurrentXp);
        }

        public void CancelAnimateXpFrom()
        {
            if (fillTween != null)
            {
                // Asks the running tween to complete; with no tween nothing happens.
                fillTween.complete();
            }
        }

        public void SetXp(int previousXp)
        {
            SetCurrentLevelProgressText(previousXp);
            SetCurrentLevelXpProgressFill(previousXp);
        }

        /// <summary>
        /// Loads each static tactic's normal and disabled icon once. The ContainsKey checks keep
        /// repeated calls, or tactics that share a disabled icon, from adding a duplicate key.
        /// </summary>
        public static void InitIconCache()
        {
            Dictionary<string, SMTactic> tactics = StaticModelManager.GetStaticModel<SMTactic>();

            foreach (SMTactic tactic in tactics.Values)
            {
                if (!iconCache.ContainsKey(tactic.Id))
                {
                    iconCache.Add(tactic.Id, AssetManager.GetUnityAsset<Sprite>(tactic.Icon.Id));
                }

                if (!iconCache.ContainsKey(tactic.DisabledIcon.Id))
                {
                    iconCache.Add(tactic.DisabledIcon.Id, AssetManager.GetUnityAsset<Sprite>(tactic.DisabledIcon.Id));
                }
            }
        }
    }
}
