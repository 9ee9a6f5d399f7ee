/*
 * Drives the popup that shows one equipment item's details. Populate takes either a list row view,
 * which is kept so the upgrade event can pass it on, or a bare item, which hides the action
 * buttons. Both overloads fill the general info and then hand the item to
 * EquipmentInfoStatsView.Init. The click handlers raise EquipmentUpgraded with the stored row
 * view, raise EquipmentSelected with the item, or destroy the popup. The nested Factory creates
 * the view and makes it the active view of the popup layer.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using Zenject;
using TMPro;
using Pellabex.UI;
using Pellabex.Assets;


namespace Pellabex.Quaneno
{
    public class EquipmentInfoView : ViewBase
    {
        public delegate void EquipmentUpgradedEventHandler(CustomiseEquipmentItem equipmentItemView);
        public delegate void EquipmentSelectedEventHandler(FighterEquipmentItem fighterEquipmentItem);

        [SerializeField] private TextMeshProUGUI equipmentName;
        [SerializeField] private TextMeshProUGUI equipmentDescription;
        [SerializeField] private TextMeshProUGUI typeTitle;
        [SerializeField] private TextMeshProUGUI typeText;
        [SerializeField] private TextMeshProUGUI rarityTitle;
        [SerializeField] private TextMeshProUGUI rarityText;
        [SerializeField] private Image equipmentImage;
        [SerializeField] private GameObject prestigeBadge;
        [SerializeField] private TextMeshProUGUI xpText;
        [SerializeField] private TextMeshProUGUI levelText;
        [SerializeField] private Slider progressFill;
        [SerializeField] private Image upgradeFill;
        [SerializeField] private Image maxFill;
        [SerializeField] private Button upgradeButton;
        [SerializeField] private TextMeshProUGUI upgradeButtonText;
        [SerializeField] private Button equipButton;
        [SerializeField] private TextMeshProUGUI equipButtonText;
        [SerializeField] private Button prestigeButton;
        [SerializeField] private TextMeshProUGUI prestigeButtonText;
        [SerializeField] private EquipmentInfoStatsView equipmentStats;
        [SerializeField] private TextMeshProUGUI notFoundText;

        /// <summary>
        /// Only set by the Populate overload that takes a row view, and it is the value passed to
        /// EquipmentUpgraded.
        /// </summary>
        private CustomiseEquipmentItem equipmentItemView;
        private FighterEquipmentItem fighterEquipmentItem;

        public override ViewType ViewType
        {
            get { return ViewType.EquipmentInfoView; }
        }

        public event EquipmentUpgradedEventHandler EquipmentUpgraded;
        public event EquipmentSelectedEventHandler EquipmentSelected;

        public override void Initialise()
        { }

        public override void Activate()
        { }

        public void Populate(CustomiseEquipmentItem equipmentItemView)
        {
            this.equipmentItemView = equipmentItemView;
            fighterEquipmentItem = equipmentItemView.FighterEquipmentItem;

            PopulateGeneralInfo();
            equipmentStats.Init(fighterEquipmentItem);
        }

        /// <summary>
        /// Passes hideButtons so the equip, upgrade and prestige buttons are not shown for a bare
        /// item.
        /// </summary>
        public void Populate(FighterEquipmentItem fighterEquipmentItem)
        {
            this.fighterEquipmentItem = fighterEquipmentItem;

            PopulateGeneralInfo(true);
            equipmentStats.Init(fighterEquipmentItem);
        }

        /// <summary>
        /// Among the three fills, progressFill shows when the item can neither upgrade nor is at
        /// max level, upgradeFill shows when it can upgrade below max, and maxFill shows at max
        /// level.
        /// </summary>
        private void PopulateGeneralInfo(bool hideButtons = false)
        {
            notFoundText.SetLocale("equip_not_found");
            notFoundText.gameObject.SetActive(!fighterEquipmentItem.Acquired);
            equipButton.gameObject.SetActive(fighterEquipmentItem.Acquired && !hideButtons);

            progressFill.gameObject.SetActive(!fighterEquipmentItem.CanUpgrade && !fighterEquipmentItem.IsMaxLevel);
            upgradeFill.gameObject.SetActive(fighterEquipmentItem.CanUpgrade && !fighterEquipmentItem.IsMaxLevel);
            maxFill.gameObject.SetActive(fighterEquipmentItem.IsMaxLevel);

            // The equip button is disabled when the item is already selected for the current
            // user's fighter class.
            equipButton.interactable = !fighterEquipmentItem.IsSelected(Global.User.Fighter.ClassIndex);

            equipmentName.SetText(LocalisationManager.GetLocale(fighterEquipmentItem.EquipmentName));
            equipmentDescription.text = fighterEquipmentItem.EquipmentDescription;

            // A positive PrestigeLevel on the current level entry shows the badge and replaces the
            // displayed level number. For example, a PrestigeLevel of 2 shows level 2 whatever
            // Level is. The max-level branch below overwrites this text.
            var prestigeLevelOrigin = fighterEquipmentItem.SmEquipment.Levels[fighterEquipmentItem.LevelIndex].PrestigeLevel;
            prestigeBadge.SetActive(prestigeLevelOrigin > 0);
            var finalLevel =  prestigeLevelOrigin > 0 ? prestigeLevelOrigin : fighterEquipmentItem.Level;
            levelText.text = LocalisationManager.GetFormattedLocale("tactic_current_level", finalLevel);


            rarityTitle.text = LocalisationManager.GetLocale("rarity_label");
            rarityText.text = LocalisationManager.GetLocale(fighterEquipmentItem.SmEquipmentRarity.Name.Id);

            // The first three components are used as RGB. The three-argument Color constructor
            // sets alpha to 1.
            var rarityColorArray = fighterEquipmentItem.GetRarityColor();
            Color rarityColor = new Color(rarityColorArray[0],
                                     rarityColorArray[1],
                                     rarityColorArray[2]);

            rarityText.color = GumUtil.GetProportionalColor(rarityColor,
                                                             Color.white,
                                                             0.5f);

            typeTitle.text = LocalisationManager.GetLocale("equipment_type_label");

            // Type values other than 0, 1 and 2 leave typeText unchanged.
            switch (fighterEquipmentItem.EquipmentType)
            {
                case 0: typeText.SetText(LocalisationManager.GetLocale("equipment_head_label"));
                    break;

                case 1: typeText.SetText(LocalisationManager.GetLocale("equipment_armor_label"));
                    break;

                case 2: typeText.SetText(LocalisationManager.GetLocale("equipment_weapon_label"));
                    break;
            }

            equipmentImage.sprite = AssetManager.GetUnityAsset<Sprite>(fighterEquipmentItem.IconId);

            // Since Level is one-based, Levels[Level] is the next level's entry, and it is read
            // only when the item is not at max level. If that entry has a PrestigeLevel of 1, the
            // prestige button is filled instead of the upgrade button. Each localised template
            // receives the sprite tag as {0} and the cost as {1}.
            if (fighterEquipmentItem.CanUpgrade)
            {
                var upgradeIsPrestige = !fighterEquipmentItem.IsMaxLevel
                    && fighterEquipmentItem.SmEquipment.Levels[fighterEquipmentItem.Level].PrestigeLevel == 1;
                if (upgradeIsPrestige)
                {
                    var formatPrestigeButton = string.Format(LocalisationManager.GetLocale("prestige_button_label").ToUpper(), "\n<sprite=1>", fighterEquipmentItem.UpgradeCost.ToString());
                    prestigeButtonText.text = formatPrestigeButton;
                    prestigeButton.gameObject.SetActive(upgradeIsPrestige && !hideButtons);
                }
                else
                {
                    var formatUpgradeButton = string.Format(LocalisationManager.GetLocale("upgrade_button_label").ToUpper(), "<sprite=1>", fighterEquipmentItem.UpgradeCost.ToString());
                    upgradeButtonText.text = formatUpgradeButton;
                    upgradeButton.gameObject.SetActive(!upgradeIsPrestige && !hideButtons);
                }
            }
            else
            {
                // The slider value is set only in this branch, which matches the progressFill
                // visibility rule above.
                SetCurrentLevelXpProgressFill(fighterEquipmentItem.CurrentXpAtLevel);
            }

            // At max level, the label replaces the level number and the XP is shown without a
            // denominator.
            if (fighterEquipmentItem.IsMaxLevel)
            {
                levelText.text = LocalisationManager.GetLocale("max_level");
                xpText.text = fighterEquipmentItem.CurrentXpAtLevel.ToString();
            }
            else
            {
                SetCurrentLevelProgressText(fighterEquipmentItem.CurrentXpAtLevel);
            }
        }

        /// <summary>
        /// Shows XP within the current level over that level's span. For example, Min 100, Max 250
        /// and amount 40 give "40/150".
        /// </summary>
        private void SetCurrentLevelProgressText(int amount)
        {
            xpText.text = string.Format("{0}/{1}",
                                        amount.ToString(),
                                        (fighterEquipmentItem.MaxXpAtLevel - fighterEquipmentItem.MinXpAtLevel));
        }

        private void SetCurrentLevelXpProgressFill(float amount)
        {
            // Amount is a float, so the division is fractional. For example, 40 / 150 gives about
            // 0.267, and the result is capped at 1.
            progressFill.value = Mathf.Min(1f, amount / (fighterEquipmentItem.MaxXpAtLevel - fighterEquipmentItem.MinXpAtLevel));
        }

        public void OnCloseClick()
        {
            Hide();
        }

        /// <summary>
        /// Passes the stored row view, which stays null if the view was populated with a bare item.
        /// </summary>
        public void OnUpgradeClick()
        {
            if (EquipmentUpgraded != null)
                EquipmentUpgraded(equipmentItemView);
        }

        public void OnEquipClick()
        {
            if (EquipmentSelected != null)
                EquipmentSelected(fighterEquipmentItem);
        }

        /// <summary>
        /// Destroys the whole popup object rather than deactivating it.
        /// </summary>
        public void Hide()
        {
            Destroy(gameObject);
        }

        public override void Deactivate()
        { }

        public class Factory : GameObjectFactory<EquipmentInfoView>, IViewFactory
        {
            [Inject("PopupLayer")]
            private IViewContainer popupLayerContainer;

            /// <summary>
            /// Registers each newly created view as the popup layer's active view before returning
            /// it. Build exposes this through IViewFactory.
            /// </summary>
            public override EquipmentInfoView Create()
            {
                var view = base.Create();

                // Set this view as the active view of the popup layer:
                popupLayerContainer.SetActiveView(view);

                return view;
            }

            public IView Build()
            {
                return Create();
            }
        }
    }
}
