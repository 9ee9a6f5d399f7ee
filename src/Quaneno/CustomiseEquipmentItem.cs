/*
 * A list entry for one piece of fighter equipment. It shows the item's name tinted by rarity, its
 * icon, its stat modifiers, its level and XP progress, and whichever upgrade or prestige button
 * applies. Initialise stores the item. For an acquired item it then builds the modifier labels and
 * the XP display; for one not yet acquired it hides all of these and shows the rank lock. Clicks
 * on the entry, the upgrade button and the info button are passed on as the Selected,
 * UpgradeEquipment and InfoSelected events, each carrying this entry. Select and Deselect also
 * change the item's selection for the user fighter's current class index.
 */
using Pellabex.Assets;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using TMPro;

namespace Pellabex.Quaneno
{
    public class CustomiseEquipmentItem : MonoBehaviour, IPointerClickHandler
    {
        public delegate void SelectedEventHandler(CustomiseEquipmentItem source);
        public event SelectedEventHandler Selected;

        public delegate void UpgradedEventHandler(CustomiseEquipmentItem source);
        public event UpgradedEventHandler UpgradeEquipment;

        public delegate void InfoSelectedEventHandler(CustomiseEquipmentItem source);
        public event InfoSelectedEventHandler InfoSelected;

        [SerializeField] TextMeshProUGUI nameText;
        [SerializeField] List<TextMeshProUGUI> descriptionTexts;
        [SerializeField] GameObject selectedImage;

        // Data
        [SerializeField] Image iconImage;
        [SerializeField] TextMeshProUGUI levelText;
        [SerializeField] TextMeshProUGUI xpText;
        [SerializeField] Slider progressFill;
        [SerializeField] Image maxLevelFill;
        [SerializeField] GameObject levelBarContainer;
        [SerializeField] Button infoButton;

        [SerializeField] TextMeshProUGUI upgradeButtonText;
        [SerializeField] Button upgradeButton;
        [SerializeField] GameObject prestigeBadge;

        // Prestige Items
        [SerializeField] TextMeshProUGUI prestigeButtonText;
        [SerializeField] Button prestigeButton;

        // Ranks
        [SerializeField] GameObject rankLock;
        [SerializeField] Image rankImage;
        [SerializeField] TextMeshProUGUI rankText;

        // Newroosters
        [SerializeField] NewRooster newRooster;

        public FighterEquipmentItem FighterEquipmentItem { get; set; }

        /// <summary>
        /// Set only by Refresh. Select and Deselect change the highlight and the item's selection
        /// but leave this flag as it was.
        /// </summary>
        public bool IsSelected { get; private set; }

        /// <summary>
        /// Filled in parallel by AddModifierText, so index i in both lists belongs to the same
        /// label.
        /// </summary>
        private List<string> labelTexts;
        private List<Color> labelColors;
        private Color badEffectColor = new Color(0.8f, 0.5f, 0.5f);
        private Color goodEffectColor = new Color(0.5f, 0.8f, 0.5f);

        private Color upgradeReadyTextColor = new Color(1f, 0.89f, 0.46f);
        private Color progressTextColor = new Color(0.99f, 0.85f, 0.99f, 0.51f);

        public void Initialise(FighterEquipmentItem fighterEquipmentItem, bool selected)
        {
            FighterEquipmentItem = fighterEquipmentItem;

            nameText.SetLocale(FighterEquipmentItem.EquipmentName );
            float[] rarityArray = fighterEquipmentItem.GetRarityColor();
            Color colorToSet = new Color(rarityArray[0], rarityArray[1], rarityArray[2]);
            // Blends halfway between the rarity color and white, which lightens it. The rarity
            // array supplies red, green and blue at indexes 0 to 2.
            nameText.color = GumUtil.GetProportionalColor(colorToSet, Color.white, 0.5f);
            iconImage.sprite = AssetManager.GetUnityAsset<Sprite>(FighterEquipmentItem.IconId);

            // Registers the entry's new-item indicator under its menu type and item id. A click on
            // the entry clears it.
            newRooster.Init(RoosterManager.GetEquipMenuType(FighterEquipmentItem.EquipmentType), FighterEquipmentItem.Id);

            if (fighterEquipmentItem.Acquired)
            {
                SetDescriptionText();
                SetXpText();
            }
            else
            {
                SetItemUnavailable(fighterEquipmentItem);
            }

            Refresh(selected);
        }

        private void SetItemUnavailable(FighterEquipmentItem fighterEquipmentItem)
        {
            HandleRankLock(fighterEquipmentItem);

            infoButton.gameObject.SetActive(false);
            upgradeButton.gameObject.SetActive(false);
            prestigeButton.gameObject.SetActive(false);
            levelText.gameObject.SetActive(false);
            levelBarContainer.gameObject.SetActive(false);
            xpText.gameObject.SetActive(false);
            prestigeBadge.SetActive(false);

            foreach (TextMeshProUGUI textMeshProUGUI in descriptionTexts)
            {
                textMeshProUGUI.gameObject.SetActive(false);
            }

            // The icon is dimmed to a quarter opacity to mark the item as unavailable.
            iconImage.color = new Color(1, 1, 1, 0.25f);
        }

        private void HandleRankLock(FighterEquipmentItem fighterEquipmentItem)
        {
            int unlockRank = fighterEquipmentItem.SmEquipment.UnlockRank;
            // The lock is hidden when the user fighter's rank is at most the item's unlock rank.
            // The rank icon and number are filled in either way.
            bool isUnlocked = Global.User.Fighter.Rank <= unlockRank;

            SMRank rank = (SMRank)StaticModelManager.GetStaticModelObjectByProperty("Pellabex.Quaneno.SMRank", "Rank", unlockRank);

            Sprite iconSmall = AssetManager.GetUnityAsset<Sprite>(rank.IconSmall.Id);
            rankImage.sprite = iconSmall;
            rankText.text = unlockRank.ToString();

            rankLock.SetActive(!isUnlocked && !fighterEquipmentItem.Acquired);
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            // The new-item indicator is removed even when nothing listens for Selected.
            newRooster.Remove();

            if (Selected != null)
            {
                Selected(this);
            }
        }

        public void OnUpgradeClick()
        {
            if (UpgradeEquipment != null)
            {
                UpgradeEquipment(this);
            }
        }

        public void OnInfoButtonClick()
        {
            if (InfoSelected != null)
            {
                InfoSelected(this);
            }
        }

        public void Refresh(bool selected)
        {
            IsSelected = selected;
            selectedImage.SetActive(selected);
        }

        public void Select()
        {
            selectedImage.SetActive(true);

            FighterEquipmentItem.Select(Global.User.Fighter.ClassIndex);
        }

        public void Deselect()
        {
            selectedImage.SetActive(false);

            FighterEquipmentItem.Deselect(Global.User.Fighter.ClassIndex);
        }

        private void SetDescriptionText()
        {
            GetAllModifierText();

            // Every description field is cleared first, so fields beyond the number of modifier
            // labels end up blank. A field past the end of labelColors keeps its previous color.
            for (int i = 0; i < descriptionTexts.Count; i++)
            {
                descriptionTexts[i].text = string.Empty;

                if (labelTexts.Count > i)
                {
                    descriptionTexts[i].text = labelTexts[i];
                }

                if(labelColors.Count > i)
                {
                    descriptionTexts[i].color = labelColors[i];
                }
            }
        }

        private void SetXpText()
        {
            bool isUpgradeReady = FighterEquipmentItem.CanUpgrade;
            bool isMaxLevel = FighterEquipmentItem.IsMaxLevel;

            // Default-type items hide their level text, level bar and info button. The level text
            // and the XP text also hide once an upgrade is ready, leaving room for the upgrade or
            // prestige button.
            levelText.gameObject.SetActive(!FighterEquipmentItem.IsTypeDefault && !isUpgradeReady);
            levelBarContainer.gameObject.SetActive(!FighterEquipmentItem.IsTypeDefault);
            infoButton.gameObject.SetActive(!FighterEquipmentItem.IsTypeDefault);
            xpText.gameObject.SetActive(!isUpgradeReady);

            int prestigeLevel = FighterEquipmentItem.SmEquipment.Levels[FighterEquipmentItem.LevelIndex].PrestigeLevel;
            // A prestige level replaces the plain level number: an entry with PrestigeLevel 2
            // shows 2 and the prestige badge, while 0 shows Level.
            int levelTextValue = (prestigeLevel > 0) ? prestigeLevel : FighterEquipmentItem.Level;

            levelText.text = LocalisationManager.GetFormattedLocale("tactic_current_level", levelTextValue);
            prestigeBadge.SetActive(prestigeLevel > 0);

            // Reads the level entry at index Level, not LevelIndex, and counts it as a prestige
            // step when its PrestigeLevel is 1. At max level this is false without reading the
            // array.
            bool isPrestigeReady = !isMaxLevel && FighterEquipmentItem.SmEquipment.Levels[FighterEquipmentItem.Level].PrestigeLevel == 1;

            progressFill.gameObject.SetActive(!isUpgradeReady && !isMaxLevel);
            maxLevelFill.gameObject.SetActive(isMaxLevel);

            // When an upgrade is ready, exactly one of the two buttons shows: prestige if
            // isPrestigeReady, upgrade otherwise.
            upgradeButton.gameObject.SetActive(isUpgradeReady && !isPrestigeReady);
            prestigeButton.gameObject.SetActive(isUpgradeReady && isPrestigeReady);

            xpText.color = (isUpgradeReady || isMaxLevel) ? upgradeReadyTextColor : progressTextColor;

            // Max level overrides the level text set above and shows the raw current XP with a
            // full bar.
            if (isMaxLevel)
            {
                levelText.text = LocalisationManager.GetLocale("max_level");
                xpText.text = FighterEquipmentItem.CurrentXpAtLevel.ToString();
                progressFill.value = 1;
            }
            else if (isUpgradeReady)
            {
                // The locale string is uppercased and formatted with a line break plus an inline
                // sprite tag as argument 0 and the upgrade cost as argument 1.
                string upgradeString = string.Format(LocalisationManager.GetLocale("upgrade_button_label").ToUpper(), "\n<sprite=1>", FighterEquipmentItem.UpgradeCost.ToString());

                if (isPrestigeReady)
                {
                    upgradeString = string.Format(LocalisationManager.GetLocale("prestige_button_label").ToUpper(), "\n<sprite=1>", FighterEquipmentItem.UpgradeCost.ToString());
                    prestigeButtonText.text = upgradeString;
                }

                // Both buttons get the same text, with the prestige wording when isPrestigeReady,
                // even though only one of them is visible.
                upgradeButtonText.text = upgradeString;
            }
            else
            {
                SetCurrentLevelXpProgressFill(FighterEquipmentItem.CurrentXpAtLevel);
                SetCurrentLevelProgressText(FighterEquipmentItem.CurrentXpAtLevel);
            }
        }

        private void SetCurrentLevelProgressText(int amount)
        {
            // XP is shown relative to the current level's span: with current 30, MinXpAtLevel 100
            // and MaxXpAtLevel 150, the text is 30/50.
            xpText.text = string.Format("{0}/{1}", amount, FighterEquipmentItem.MaxXpAtLevel - FighterEquipmentItem.MinXpAtLevel);
        }

        private void SetCurrentLevelXpProgressFill(float amount)
        {
            // Uses the same span as the text and caps the result at 1: 30 of 50 gives 0.6, and 60
            // of 50 gives 1.
            progressFill.value = Mathf.Min(1, (amount / (FighterEquipmentItem.MaxXpAtLevel - FighterEquipmentItem.MinXpAtLevel)));
        }

        private void GetAllModifierText()
        {
            // Rebuilt on every call, so labels from a previous item do not carry over. Each
            // modifier property is listed only when it is non-zero, in a fixed order. The flag
            // passed with it says whether a higher value helps the fighter, and health alone is
            // shown as a plain number rather than a percentage.
            labelTexts = new List<string>();
            labelColors = new List<Color>();

            // Blocking Damage
            if (FighterEquipmentItem.BlockingDamageModifier != 0)
                AddModifierText(FighterEquipmentItem.BlockingDamageModifier, "modifier_blocking_damage", false);

            // Block Duration
            if (FighterEquipmentItem.BlockDurationModifier != 0)
                AddModifierText(FighterEquipmentItem.BlockDurationModifier, "modifier_block_duration", true);

            // Block Stun Duration
            if (FighterEquipmentItem.BlockStunDurationModifier != 0)
                AddModifierText(FighterEquipmentItem.BlockStunDurationModifier, "modifier_block_stun_duration", false);

            // Defensive Tactic Duration
            if (FighterEquipmentItem.DefensiveTacticDurationModifier != 0)
                AddModifierText(FighterEquipmentItem.DefensiveTacticDurationModifier, "modifier_defensive_tactic_duration", true);

            // Parry Chance
            if (FighterEquipmentItem.ParryChanceModifier != 0)
                AddModifierText(FighterEquipmentItem.ParryChanceModifier, "modifier_parry_chance", true);

            // Special Charge
            if (FighterEquipmentItem.SpecialChargeModifier != 0)
                AddModifierText(FighterEquipmentItem.SpecialChargeModifier, "modifier_special_charge", false);

            // Speed
            if (FighterEquipmentItem.SpeedModifier != 0)
                AddModifierText(FighterEquipmentItem.SpeedModifier, "modifier_movement_speed", true);

            // Health
            if (FighterEquipmentItem.HealthModifier != 0)
                AddModifierText(FighterEquipmentItem.HealthModifier, "modifier_health", true, false);

            // Bot
            if (FighterEquipmentItem.BotModifier != 0)
                AddModifierText(FighterEquipmentItem.BotModifier, "modifier_bot", true);

            // Damage
            float damage = FighterEquipmentItem.SmEquipment.Levels[FighterEquipmentItem.LevelIndex].Damage;
            // Damage and resistance come from the item's current level entry rather than from a
            // modifier property.
            if (damage != 0)
            {
                string[] damageTags = FighterEquipmentItem.SmEquipment.Levels[FighterEquipmentItem.LevelIndex].DamageTags;

                if (damageTags != null)
                {
                    // Only the first tag decides the wording. A first tag of "projectile" picks
                    // the projectile label and any other first tag picks the melee label, while a
                    // missing tag array picks the general label.
                    if (damageTags[0] == "projectile")
                    {
                        AddModifierText(damage, "modifier_bonus_projectile", true);
                    }
                    else
                    {
                        AddModifierText(damage, "modifier_bonus_melee", true);
                    }
                }
                else
                {
                    AddModifierText(damage, "modifier_bonus_damage", true);
                }
            }

            // Resistance
            float resistance = FighterEquipmentItem.SmEquipment.Levels[FighterEquipmentItem.LevelIndex].Resistance;
            // Resistance is passed with invertValues, so a stored 0.2 is shown as -20% and, with
            // increaseIsGood also set, gets the bad color. A stored -0.2 shows +20% in the good
            // color.
            if (resistance != 0)
            {
                string[] resistanceTags = FighterEquipmentItem.SmEquipment.Levels[FighterEquipmentItem.LevelIndex].ResistanceTags;

                if (resistanceTags != null)
                {

                    if (resistanceTags[0] == "projectile")
                    {
                        AddModifierText(resistance, "modifier_resistance_projectile", true, true, true);

                    }
                    else
                    {
                        AddModifierText(resistance, "modifier_resistance_melee", true, true, true);
                    }
                }
                else
                {
                    AddModifierText(resistance, "modifier_resistance", true, true, true);
                }
            }
        }

        private void AddModifierText(float modifierValue, string spriteLocale, bool increaseIsGood, bool isPercentage = true, bool invertValues = false)
        {
            string label = string.Empty;
            string addition = string.Empty;

            label = LocalisationManager.GetLocale(spriteLocale);

            // Flips the sign: a negative value becomes its absolute value and any other value is
            // negated, leaving 0 as 0.
            if (invertValues)
            {
                if (modifierValue < 0)
                {
                    modifierValue = Mathf.Abs(modifierValue);
                }
                else
                {
                    modifierValue *= (-1);
                }
            }

            // Only positive values get an explicit plus sign; negative values keep their own minus
            // sign.
            if (modifierValue > 0)
            {
                addition = "+";
            }

            if (isPercentage)
            {
                // Percentages are stored as fractions and rounded to a whole number by
                // Convert.ToInt32, so 0.15 becomes +15%. Halfway cases round to the even number,
                // so 12.5 becomes 12.
                label = string.Format("{0} {1}{2}{3}", label, addition, Convert.ToInt32(modifierValue * 100), "%");
            }
            else
            {
                label = string.Format("{0} {1}{2}", label, addition, modifierValue);
            }

            labelTexts.Add(label);

            if (increaseIsGood)
            {
                // Subtracting twice the value negates it. When increaseIsGood is set, a positive
                // value therefore becomes negative and gets the good color below, so 0.1 shows
                // +10% in the good color.
                modifierValue -= (modifierValue * 2);
            }

            // Zero gets the good color, because only a value that is strictly positive after the
            // sign handling counts as bad.
            if (modifierValue > 0)
            {
                labelColors.Add(badEffectColor);
            }
            else
            {
                labelColors.Add(goodEffectColor);
            }
        }
    }
}
