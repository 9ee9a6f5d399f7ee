/*
 * Shows one fight-reward card for an equipment item or a tactic: an Init overload works out the XP
 * gained, the XP to start counting from and the target, then draws the starting state and slides
 * the card in. When the slide finishes, the "new" label is shown if RoosterManager holds the item
 * or the item is new, and the XP counter then counts up while its text pulses. OnComplete fires
 * after the count-up ends, so a caller can move on to the next card. Each Init must run before the
 * slide completes, because the later callbacks read the fields it sets.
 */
using System;
using Pellabex.Assets;
using Pellabex.Extensions;
using Pellabex.Quaneno.Net;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Pellabex.Quaneno
{
    public class FightResultCardRewardView : MonoBehaviour
    {
        /// <summary>
        /// Raised once, from OnCountUpTweenComplete, after the count-up flow has finished and the
        /// final amount text is written.
        /// </summary>
        public event Action OnComplete;

        /// <summary>
        /// Length in seconds of the count-up; the slide-in uses its own literal 0.5 s.
        /// </summary>
        private static float TWEEN_DURATION = 0.5f;

        /// <summary>
        /// Public with a setter because the count-up tween drives it by name through
        /// intProp(nameof(dynamicNumber)), and SetAmountText reads it on every tween update.
        /// </summary>
        public int dynamicNumber
        {
            get;
            set;
        }

        [SerializeField] private TextMeshProUGUI itemNameText;
        [SerializeField] private Image tacticImage;
        [SerializeField] private Image equipmentImage;
        [SerializeField] private TextMeshProUGUI newText;
        [SerializeField] private TextMeshProUGUI quantityText;
        [SerializeField] private TextMeshProUGUI xpAmountText;
        [SerializeField] private TextMeshProUGUI levelText;        
        [SerializeField] private GameObject maxProgressBar;
        [SerializeField] private GameObject upgradableProgressBar;
        [SerializeField] private Slider xpProgressBar;
        [SerializeField] private Image rarityBackgroundBar;

        /// <summary>
        /// Held only while a count-up runs; ClearTextTween destroys it and sets it back to null.
        /// </summary>
        private GoTweenFlow countUpTweenFlow;
        private string itemId;
        private bool isMaxLevel;
        private int currentXpAtLevel;
        private int maxXpAtLevel;
        /// <summary>
        /// Value the counter starts from, within the current level.
        /// </summary>
        private int oldQuantity;
        private int rewardedXp;
        /// <summary>
        /// Forces the "new" label for an item the user did not own before, even if RoosterManager
        /// has no entry for it.
        /// </summary>
        private bool overrideNew;

        /// <summary>
        /// Reads the user's equipment as it is after the reward, so currentXpAtLevel is the
        /// count-up target. For example, 80 XP at the level with 30 rewarded starts the counter at
        /// 50 and counts to 80.
        /// </summary>
        public void Init(SMEquipment smEquipment, int rewardedXp)
        {
            overrideNew = false;
            FighterEquipmentItem equipmentItem = Global.User.Fighter.GetEquipment(smEquipment.Id);

            itemId = smEquipment.Id;
            itemNameText.SetLocale(equipmentItem.EquipmentName);
            equipmentImage.sprite = AssetManager.GetUnityAsset<Sprite>(equipmentItem.IconId);
            tacticImage.gameObject.SetActive(false);
            equipmentImage.gameObject.SetActive(true);
            isMaxLevel = equipmentItem.IsMaxLevel;
            currentXpAtLevel = equipmentItem.CurrentXpAtLevel;
            maxXpAtLevel = equipmentItem.MaxXpAtLevel;

            this.rewardedXp = rewardedXp;
            // Held at zero when the reward crossed a level boundary, because currentXpAtLevel has
            // already been reset for the new level.
            oldQuantity = Mathf.Max(0, currentXpAtLevel - rewardedXp);

            SetRarityBackground(smEquipment.Rarity.RarityColor);
            SetNewText();
            SetInitialLevelProgress(equipmentItem.Level);
            SlideIn();
        }

        /// <summary>
        /// Builds a temporary equipment item from the reward data to get its name, icon, level and
        /// XP after the gain, then compares the reward total with the user's stored total to find
        /// the gain.
        /// </summary>
        public void Init(FighterRewardEquipmentData fighterRewardEquipmentData)
        {
            overrideNew = false;
            SMEquipment staticModelObject = StaticModelManager.GetStaticModelObject<SMEquipment>(fighterRewardEquipmentData.id);
            FighterEquipmentItem fighterEquipmentItem = new FighterEquipmentItem(fighterRewardEquipmentData, staticModelObject, 1);

            itemId = fighterRewardEquipmentData.id;
            itemNameText.SetLocale(fighterEquipmentItem.EquipmentName);
            equipmentImage.sprite = AssetManager.GetUnityAsset<Sprite>(fighterEquipmentItem.IconId);
            tacticImage.gameObject.SetActive(false);
            equipmentImage.gameObject.SetActive(true);
            isMaxLevel = fighterEquipmentItem.IsMaxLevel;
            // The item is built from the reward data, so it already holds the XP after the gain.
            currentXpAtLevel = fighterEquipmentItem.CurrentXpAtLevel;
            maxXpAtLevel = fighterEquipmentItem.MaxXpAtLevel;

            if (Global.User.Fighter.HasEquipment(itemId))
            { 
                int oldTotalEquipmentXp = Global.User.Fighter.GetEquipment(itemId).TotalXp;
                // The gain is the difference in total XP. For example, a reward total of 260
                // against a stored total of 200 gives +60.
                rewardedXp = fighterRewardEquipmentData.xp - oldTotalEquipmentXp;
                oldQuantity = fighterEquipmentItem.CurrentXpAtLevel;
            }
            else
            {
                // An item the user did not own before counts its whole total XP as the gain and
                // starts the counter from 0.
                rewardedXp = fighterEquipmentItem.TotalXp;
                overrideNew = true;
                oldQuantity = 0;
            }
      
            SetNewText();
            SetInitialLevelProgress(fighterEquipmentItem.Level);
            SetRarityBackground(staticModelObject.Rarity.RarityColor);
            SlideIn();
        }

        /// <summary>
        /// Like the equipment overload, reads the user's tactic after the reward. For example, 40
        /// XP at the level with 15 rewarded starts the counter at 25.
        /// </summary>
        public void Init(SMTactic smTactic, int rewardedXp)
        {
            overrideNew = false;
            FighterTactic fighterTactic = Global.User.Fighter.GetTactic(smTactic.Id);
            
            itemId = smTactic.Id;
            itemNameText.SetLocale(smTactic.Name.Id);
            tacticImage.sprite = AssetManager.GetUnityAsset<Sprite>(smTactic.Icon.Id);
            tacticImage.gameObject.SetActive(true);
            equipmentImage.gameObject.SetActive(false);
            isMaxLevel = fighterTactic.IsMaxLevel;
            currentXpAtLevel = fighterTactic.XpRelativeToLevel;
            maxXpAtLevel = fighterTactic.MaxXpRelativeToLevel;
           
            this.rewardedXp = rewardedXp;
            // No clamp at zero here, unlike the equipment overload.
            oldQuantity = currentXpAtLevel - rewardedXp;

            SetNewText();
            SetInitialLevelProgress(fighterTactic.Level);
            SetRarityBackground(smTactic.Rarity.RarityColor);
            SlideIn();
        }

        /// <summary>
        /// Works from the user's tactic before the reward, adding the gain on top, so
        /// SetInitialLevelProgress runs inside each branch with the level that branch knows.
        /// </summary>
        public void Init(FighterRewardTacticData fighterRewardTacticData)
        {
            overrideNew = false;
            SMTactic smTactic = StaticModelManager.GetStaticModelObject<SMTactic>(fighterRewardTacticData.id);

            itemId = fighterRewardTacticData.id;
            itemNameText.SetLocale(smTactic.Name.Id);
            tacticImage.sprite = AssetManager.GetUnityAsset<Sprite>(smTactic.Icon.Id);
            tacticImage.gameObject.SetActive(true);
            equipmentImage.gameObject.SetActive(false);

            if (Global.User.Fighter.HasTactic(itemId))
            {
                FighterTactic fighterTactic = Global.User.Fighter.GetTactic(itemId);
                int oldTacticTotalXp = fighterTactic.TotalXp;
                rewardedXp = fighterRewardTacticData.xp - oldTacticTotalXp;
                isMaxLevel = fighterTactic.IsMaxLevel;
                // Target is the old XP at the level plus the gain. For example, an old total of
                // 140 with 40 at the level and a reward total of 160 gives +20, counting from 40
                // to 60. The target may pass maxXpAtLevel, and SetAmountText then shows the
                // upgradable bar.
                currentXpAtLevel = fighterTactic.XpRelativeToLevel + rewardedXp;
                maxXpAtLevel = fighterTactic.MaxXpRelativeToLevel;
                oldQuantity = fighterTactic.XpRelativeToLevel;
                overrideNew = false;
                SetInitialLevelProgress(fighterTactic.Level);
            }
            else
            {
                rewardedXp = fighterRewardTacticData.xp;
                isMaxLevel = false;
                currentXpAtLevel = rewardedXp;
                // A tactic the user did not own before is drawn at level 1, measured against the
                // rarity's LevelXp entry at index 1, and counts from 0 up to the whole reward.
                maxXpAtLevel = smTactic.Rarity.LevelXp[1];
                overrideNew = true;
                oldQuantity = 0;
                SetInitialLevelProgress(1);
            }
           
            SetNewText();
            SetRarityBackground(smTactic.Rarity.RarityColor);
            SlideIn();
        }

        /// <summary>
        /// Takes the first three entries as red, green and blue, so the array needs at least three
        /// values, and draws them at 25% alpha.
        /// </summary>
        private void SetRarityBackground(float[] rarityColor)
        {
            var rarityColour = new Color(rarityColor[0], rarityColor[1], rarityColor[2]);
            rarityBackgroundBar.color = new Color(rarityColour.r, rarityColour.g, rarityColour.b, 0.25f);
        }

        private void SetNewText()
        {
            newText.SetLocale("new_label");
            // The label stays hidden until OnNewTextAnim shows it after the slide-in.
            newText.gameObject.SetActive(false);
        }

        /// <summary>
        /// Reads rewardedXp, oldQuantity, maxXpAtLevel and isMaxLevel, so every Init assigns those
        /// before calling it.
        /// </summary>
        private void SetInitialLevelProgress(int level)
        {
            // Shows "+20" for a gain of 20 and nothing for a gain of zero or less.
            quantityText.text = rewardedXp > 0 ? "+" + rewardedXp.ToString() : string.Empty;
            levelText.SetLocale("tactic_current_level", new LocaleParam(level.ToString()));
            xpAmountText.text = oldQuantity.ToString() + "/" + maxXpAtLevel.ToString();
            maxProgressBar.SetActive(isMaxLevel);
            // The upgradable bar shows when the item is below max level but the starting XP
            // already fills the level.
            upgradableProgressBar.SetActive(!isMaxLevel && !(oldQuantity < maxXpAtLevel));

            if (!isMaxLevel && oldQuantity < maxXpAtLevel)
            {
                xpProgressBar.gameObject.SetActive(true);
                // For example, 25 of 100 sets the slider to 0.25.
                xpProgressBar.value = (float)oldQuantity / (float)maxXpAtLevel;             
            }
            else
            {
                xpProgressBar.gameObject.SetActive(false);
            }
        }

        private void SlideIn()
        {
            // Assumes the card sits under a UI canvas, since the cast to RectTransform is used
            // without a null check.
            RectTransform rectTransform = this.transform as RectTransform;
            // Puts x back at 0 while keeping y, so the slide always ends in the same column.
            rectTransform.anchoredPosition = new Vector2(0, rectTransform.anchoredPosition.y);
            // A "from" tween runs from (-900, 0) to the position just set, over 0.5 s.
            var slideTween = rectTransform.anchoredPositionFrom(0.5f, new Vector2(-900, 0));
            slideTween.easeType = GoEaseType.SineOut;
            slideTween.setOnCompleteHandler(OnSlideInComplete);
        }

        private void OnSlideInComplete(AbstractGoTween tween)
        {
            // Frees the finished slide tween before the next stage starts.
            tween.destroy();          

            if (RoosterManager.HasRooster(itemId) || overrideNew)
            {
                OnNewTextAnim();
            }
            else
            {
                StartProgressTween();
            }           
        }

        private void OnNewTextAnim()
        {
            newText.gameObject.SetActive(true);             
            StartProgressTween();
        }

        private void StartProgressTween()
        {
            // Makes sure the card is active while its tweens run.
            gameObject.SetActive(true);

            // Resets the counter first, because the int tween runs from the property's current
            // value to currentXpAtLevel.
            dynamicNumber = oldQuantity;
            // Pulses at most 10 times; a gain of 3 gives 3 pulses of 0.5/3 s each. A gain of 0 or
            // less still pulses once.
            var iterations = Mathf.Max(1, Mathf.Min(rewardedXp, 10));

            var mainTweenDuration = TWEEN_DURATION;
            countUpTweenFlow = new GoTweenFlow();

            var mainTweenConfig = new GoTweenConfig();
            mainTweenConfig.onUpdate(OnNumberTweenUpdate);
            mainTweenConfig.intProp(nameof(dynamicNumber), currentXpAtLevel);

            var pulseTweenConfig = new GoTweenConfig();
            pulseTweenConfig.onUpdate(OnNumberTweenUpdate);
            pulseTweenConfig.loopType = GoLoopType.PingPong;
            pulseTweenConfig.easeType = GoEaseType.QuintOut;
            pulseTweenConfig.scale(1.1f);
            pulseTweenConfig.setIterations(iterations);

            var mainTween = Go.to(this, mainTweenDuration, mainTweenConfig);
            // Each pulse lasts the count-up time divided by the number of pulses, so both tweens
            // end together.
            var pulseTween = Go.to(xpAmountText.transform, mainTweenDuration / iterations, pulseTweenConfig);

            countUpTweenFlow.autoRemoveOnComplete = true;
            countUpTweenFlow.setOnCompleteHandler(OnCountUpTweenComplete);
            // Both tweens go in at time 0, so the count and the pulse run side by side and the
            // flow completes when both have ended.
            countUpTweenFlow.insert(0, mainTween);
            countUpTweenFlow.insert(0, pulseTween);

            countUpTweenFlow.play();
        }

        private void OnNumberTweenUpdate(AbstractGoTween obj)
        {
            SetAmountText();
        }

        /// <summary>
        /// Called on every tween update and once more at the end. "N0" with the invariant culture
        /// adds thousands separators, so 1234 shows as "1,234".
        /// </summary>
        private void SetAmountText()
        {
            if (!isMaxLevel)
            {
                xpAmountText.text = string.Format("{0} / {1}", dynamicNumber.ToString("N0", System.Globalization.CultureInfo.InvariantCulture), 
                    maxXpAtLevel);

                // Once the count reaches the level's limit, the slider stops moving and the
                // upgradable bar appears.
                if (dynamicNumber < maxXpAtLevel)
                {
                    xpProgressBar.value = (float)dynamicNumber / (float)maxXpAtLevel;                   
                }
                else
                {
                    upgradableProgressBar.SetActive(true);
                }
            }
            else
            {
                // At max level only the number is shown, with no limit after it.
                xpAmountText.text = dynamicNumber.ToString("N0", System.Globalization.CultureInfo.InvariantCulture);
                maxProgressBar.SetActive(true);
            }
        }

        private void OnCountUpTweenComplete(AbstractGoTween obj)
        {
            // Destroys the flow before writing the final value and raising OnComplete, so a
            // listener that starts new work finds no flow left running.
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
