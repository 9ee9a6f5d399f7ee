/*
 * Plays the reveal animation for an upgraded piece of equipment: a card intro, a level counter
 * that ticks to the new level, then one counting row per changed stat. Initialize resets the
 * visuals, builds a fresh tween chain, appends the intro flow and starts it. OnUpgradeSuccess
 * later appends the level-text flow and each stat row's count flow to that same chain. When the
 * whole chain completes, the OK button appears and tweensComplete lets OnClick raise OnClose.
 * Deactivate removes the stat rows and the back-button registration made by OnUpgradeSuccess.
 */
using System;
using Pellabex.Assets;
using Pellabex.Quaneno.Controller;
using Pellabex.UI;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

namespace Pellabex.Quaneno
{
    public class EquipmentUpgradeView : ViewBase
    {
        [SerializeField] private TextMeshProUGUI equipmentNameText;
        [SerializeField] private TextMeshProUGUI levelTitleText;
        [SerializeField] private TextMeshProUGUI levelAmountText;
        [SerializeField] private TextMeshProUGUI okButtonText;
        [SerializeField] private GameObject okButton;
        [SerializeField] private Slider xpFill;
        [SerializeField] private GameObject levelBurst;
        [SerializeField] private GameObject xpEffects;
        [SerializeField] private GameObject levelPulse;
        [SerializeField] private GameObject levelUpGlow;
        [SerializeField] private GameObject prestigeBadge;
        [SerializeField] private GameObject statsContainer;
        [SerializeField] private UpgradedStatView upgradedStatViewPrefab;
        [SerializeField] private GameObject card;
        [SerializeField] private SpriteRenderer equipmentCardImage;

        [Inject] private PopupFactory popupFactory;
        [Inject] private ViewLauncher viewLauncher;
        [Inject] private User user;
        [Inject] private Signals.MainViewChangedSignal.Trigger mainViewChangedTrigger;

        /// <summary>
        /// Level number shown in levelAmountText. It must stay a public property with this exact
        /// name, because SetUpLevelTextTweens animates it by the string "CurrentLevel";
        /// SetLevelText copies it into the text on each tween update.
        /// </summary>
        public int CurrentLevel
        {
            get;
            set;
        }
        
        /// <summary>
        /// One chain holds every animation of an upgrade; Reset replaces it, and its completion
        /// handler unlocks the OK button.
        /// </summary>
        private GoTweenChain upgradeTweenChain;
        private FighterEquipmentItem data;
        private EquipmentUpgradeData upgradeData;
        /// <summary>
        /// False until the chain finishes; OnClick ignores clicks while it is false.
        /// </summary>
        private bool tweensComplete;

        /// <summary>
        /// Prestige level of the current level entry; when non-zero it is the level counter's
        /// target instead of the upgrade's new level.
        /// </summary>
        private int prestigeLevel;
        private int nextPrestigeLevel;
        
        /// <summary>
        /// Pairs a customise-screen item with the FighterEquipmentItem it wraps, which is read from
        /// that item at construction.
        /// </summary>
        public class Data
        {
            public CustomiseEquipmentItem EquipmentItemView
            {
                get;
                private set;
            }

            public FighterEquipmentItem FighterEquipmentItem
            {
                get;
                private set;
            }

            public Data(CustomiseEquipmentItem equipmentItem)
            {
                FighterEquipmentItem = equipmentItem.FighterEquipmentItem;
                EquipmentItemView = equipmentItem;
            }
        }
        
		/// <summary>
		/// Builds the view and makes it the active view of the container bound as "UpperLayer";
		/// Build offers the same path through IViewFactory.
		/// </summary>
		public class Factory : GameObjectFactory<EquipmentUpgradeView>, IViewFactory
		{
			[Inject("UpperLayer")]
			private IViewContainer parent;
			
			public override EquipmentUpgradeView Create()
			{
				var view = base.Create();
				parent.SetActiveView(view);
				return view;
			}

			public IView Build()
			{
				return this.Create();
			}
		}
        
        public void Initialize(FighterEquipmentItem data)
		{
            // Stored first, because Reset and SetUpCard both read data.
            this.data = data;

            prestigeLevel = data.SmEquipment.Levels[data.LevelIndex].PrestigeLevel;
            // At max level the Levels entry at data.Level is not read, and 0 is used.
            nextPrestigeLevel = !data.IsMaxLevel ? data.SmEquipment.Levels[data.Level].PrestigeLevel : 0;
            
            // Reset overwrites this value before anything displays it.
            var currentLevel = prestigeLevel > 1 ? prestigeLevel : data.LevelIndex;
            CurrentLevel = currentLevel;
            
            // Reset must come before StartIntroCardTweens, because it creates the chain that the
            // intro flow is appended to.
            Reset();
            SetUpCard();
            levelTitleText.gameObject.SetActive(true);
            
            levelTitleText.text = LocalisationManager.GetLocale("level_abbrev_label");
            levelAmountText.text = CurrentLevel.ToString();
            okButtonText.text = LocalisationManager.GetLocale("ok").ToUpper();
            
            xpEffects.SetActive(true);
            levelPulse.SetActive(true);
            
            // At this point the chain holds only the intro and a 0.5 s pause; the level and stat
            // flows are appended when OnUpgradeSuccess arrives.
            StartIntroCardTweens();
            upgradeTweenChain.play();
		}
		
        /// <summary>
        /// upgradeData is stored before any tweens are built, because SetUpLevelTextTweens and
        /// SetEquipmentStatsText both read it. The level flow is appended first, so the counter
        /// animates before any stat row counts.
        /// </summary>
        public void OnUpgradeSuccess(EquipmentUpgradeData upgradeData)
        {
            this.upgradeData = upgradeData;
            SetUpLevelTextTweens();
            SetEquipmentStatsText();
            // Matched by the Unregister call in Deactivate.
            BackButtonManager.Register(OnBackButton, 2);
        }

        private void OnBackButton()
        {

        }

		/// <summary>
		/// Returns every element to its starting state: effects and OK button hidden, XP bar full
		/// (the intro drains it to 0), stats hidden until the level flow completes, and the
		/// prestige badge shown only for a prestige level above 0. It also builds a new chain with
		/// the completion handler attached.
		/// </summary>
		private void Reset()
		{
            tweensComplete = false;
		    levelPulse.SetActive(false);
		    levelUpGlow.SetActive(false);
		    xpEffects.SetActive(false);
            levelBurst.SetActive(false);
            xpFill.value = 1f;
            okButton.SetActive(false);
            statsContainer.SetActive(false);
            prestigeBadge.SetActive(prestigeLevel > 0);
		    
            upgradeTweenChain = new GoTweenChain();
            upgradeTweenChain.setOnCompleteHandler(OnStatTweenChainComplete);
            // The counter starts one below its target: prestigeLevel 3 gives 2, and the level
            // tween later counts to 3. Without a prestige level above 1 it starts at LevelIndex.
            var currentLevel = prestigeLevel > 1 ? prestigeLevel - 1 : data.LevelIndex;
            CurrentLevel = currentLevel;
        }

        private void SetUpCard()
        {
            var cardSprite = AssetManager.GetUnityAsset<Sprite>(data.IconId);
            equipmentCardImage.sprite = cardSprite;
            
            equipmentNameText.text = LocalisationManager.GetLocale(data.EquipmentName);
        }
        
        /// <summary>
        /// Intro timeline: the XP bar drains from 1 to 0 over 2 s; from 1.5 s the card grows to
        /// 1.2x over 1.5 s; at 3 s it pops to 1.3x in 0.07 s, which turns on levelUpGlow; at 3.07 s
        /// it returns to its original scale, finishing at 3.12 s. A 0.5 s pause follows before
        /// later flows.
        /// </summary>
        private void StartIntroCardTweens()
		{
			var flow = new GoTweenFlow();
			
			var xpTween = Go.to(xpFill, 2f, new GoTweenConfig().floatProp("value", 0f).setEaseType(GoEaseType.CubicIn));
			// The card's x scale is the base for all three scale steps.
			var originalScaleX = card.transform.localScale.x;
			var currentCardTween = Go.to(card.transform, 1.5f, new GoTweenConfig().scale(originalScaleX * 1.2f).setEaseType(GoEaseType.CircIn));
			var currentCardTween2 = Go.to(card.transform, 0.07f, new GoTweenConfig().scale(originalScaleX * 1.3f).setEaseType(GoEaseType.ExpoOut));
            currentCardTween2.setOnBeginHandler(OnCardScaleUpBegin);
            var currentCardTween3 = Go.to(card.transform, 0.05f, new GoTweenConfig().scale(originalScaleX).setEaseType(GoEaseType.ExpoIn));
			
			//Insert Tweens into Flows
			flow.insert(0, xpTween);
			flow.insert(1.5f, currentCardTween);
            flow.insert(3f, currentCardTween2);
            flow.insert(3.07f, currentCardTween3);

			//Insert Flows into Chain
			upgradeTweenChain.append(flow);
			upgradeTweenChain.appendDelay(0.5f);
		}

		/// <summary>
		/// Builds a flow in which CurrentLevel tweens to its target in 0.1 s, the number grows to
		/// 2x and ping-pongs back, and the level label scales to 2 and then back to 1 starting at
		/// 0.1 s. The flow's start hides the XP effects and shows the burst, and its end reveals
		/// the stats container.
		/// </summary>
		private void SetUpLevelTextTweens()
		{
			var levelTextTweenFlow = new GoTweenFlow();
            levelTextTweenFlow.setOnBeginHandler(OnLevelUpTweenStart);
			levelTextTweenFlow.setOnCompleteHandler(OnLevelUpTweenComplete);

			var levelTextTweenConfig = new GoTweenConfig();
			levelTextTweenConfig.onUpdate(SetLevelText);
		    // With prestigeLevel 0 and newEquipmentLevel 5, the counter tweens to 5.
		    var prestigeLevelText = prestigeLevel != 0 ? prestigeLevel : upgradeData.newEquipmentLevel;
			levelTextTweenConfig.intProp("CurrentLevel", prestigeLevelText);

			var levelTweenConfig = new GoTweenConfig();
			levelTweenConfig.onUpdate(SetLevelText);
            // PingPong with 2 iterations plays the scale-up and then the same tween in reverse, so
            // the number ends at its starting scale.
            levelTweenConfig.loopType = GoLoopType.PingPong;
            levelTweenConfig.scale(2f);
            levelTweenConfig.setIterations(2);

			var levelUpTween = Go.to(this, 0.1f, levelTextTweenConfig);
            var levelPulseScaleTween = Go.to(levelAmountText.transform, 0.1f, levelTweenConfig);
            var labelRt = (RectTransform)levelTitleText.GetComponent(typeof(RectTransform));
            var labelScale = labelRt.lossyScale;
		    // The label keeps the z value taken from its lossyScale, while x and y go to 2 and
		    // then back to 1.
		    var levelTitleScaleUp = labelRt.scaleTo(0.1f, new Vector3(2f, 2f, labelScale.z));
		    var levelTitleScaleDown = labelRt.scaleTo(0.1f, new Vector3(1f, 1f, labelScale.z));
		    
			levelTextTweenFlow.insert(0, levelUpTween);
			levelTextTweenFlow.insert(0, levelPulseScaleTween);
		    levelTextTweenFlow.insert(0, levelTitleScaleUp);
		    levelTextTweenFlow.insert(0.1f, levelTitleScaleDown);

			upgradeTweenChain.append(levelTextTweenFlow);
		}
		
		private void SetLevelText(AbstractGoTween tween)
		{
		    levelAmountText.text = CurrentLevel.ToString();
		}

        private void OnCardScaleUpBegin(AbstractGoTween tween)
        {
            levelUpGlow.SetActive(true);
        }
        
		private void OnLevelUpTweenStart(AbstractGoTween tween)
		{
			xpEffects.SetActive(false);
			levelBurst.SetActive(true);
		}
		
		/// <summary>
		/// The stats container is shown only after the level flow, so stat rows appear once the
		/// counter has finished.
		/// </summary>
		private void OnLevelUpTweenComplete(AbstractGoTween tween)
		{
		    tween?.destroy();
		    statsContainer.SetActive(true);
		}
		
		/// <summary>
		/// Adds one row for each stat that is non-zero at the new level and differs from the
		/// previous level, appending each row's count flow to the chain in the order checked below.
		/// Levels are 1-based in upgradeData, so level n reads Levels[n - 1]. Most stats are
		/// fractions scaled by 100 and rounded with Convert.ToInt32: block duration going from 0.25
		/// to 0.30 gives a row showing 30 with a change of 5.
		/// </summary>
		private void SetEquipmentStatsText()
		{
			var item = this.data;
			var smEquipment = StaticModelManager.GetStaticModelObject<SMEquipment>(item.Id);

			var previousEquipmentLevel = smEquipment.Levels[upgradeData.previousEquipmentLevel - 1];

			var newEquipmentLevel = smEquipment.Levels[upgradeData.newEquipmentLevel - 1];

			var currentBlockingDamageValue = Convert.ToInt32(newEquipmentLevel.BlockingDamage * 100);
			var previousBlockingDamageValue = Convert.ToInt32(previousEquipmentLevel.BlockingDamage * 100);
			var blockingDamageUpgradeValue = currentBlockingDamageValue - previousBlockingDamageValue;
            
			if (currentBlockingDamageValue != 0 && blockingDamageUpgradeValue != 0)
			{
			    var bdStat = Instantiate(upgradedStatViewPrefab, statsContainer.transform);
                bdStat.Init(LocalisationManager.GetLocale("modifier_blocking_damage"), 
                    LocalisationManager.GetLocale("blocking_damage_label"), currentBlockingDamageValue, 
                    blockingDamageUpgradeValue, true);
                bdStat.SetStatColor(false, currentBlockingDamageValue > 0, blockingDamageUpgradeValue > 0);
			    upgradeTweenChain.append(bdStat.StatCountTweenFlow);
			}

			var currentBlockDurationValue = Convert.ToInt32(newEquipmentLevel.BlockDuration * 100);
			var previousBlockDurationValue = Convert.ToInt32(previousEquipmentLevel.BlockDuration * 100);
			var blockDurationUpgradeValue = currentBlockDurationValue - previousBlockDurationValue;

			if (currentBlockDurationValue != 0 && blockDurationUpgradeValue != 0)
			{
			    var bdStat = Instantiate(upgradedStatViewPrefab, statsContainer.transform);
                bdStat.Init(LocalisationManager.GetLocale("modifier_block_duration"), 
                    LocalisationManager.GetLocale("block_duration_label"), currentBlockDurationValue, 
                    blockDurationUpgradeValue, true);
                bdStat.SetStatColor(true, currentBlockDurationValue > 0, blockDurationUpgradeValue > 0);
			    upgradeTweenChain.append(bdStat.StatCountTweenFlow);
			}

			var currentBlockStunValue = Convert.ToInt32(newEquipmentLevel.BlockStunDuration * 100);
			var previousBlockStunValue = Convert.ToInt32(previousEquipmentLevel.BlockStunDuration * 100);
			var blockStunUpgradeValue = currentBlockStunValue - previousBlockStunValue;
            
			if (currentBlockStunValue != 0 && blockStunUpgradeValue != 0)
			{
			    var bdStat = Instantiate(upgradedStatViewPrefab, statsContainer.transform);
                bdStat.Init(LocalisationManager.GetLocale("modifier_block_stun_duration"), 
                    LocalisationManager.GetLocale("block_stun_duration_label"), currentBlockStunValue, 
                    blockStunUpgradeValue, true);
                bdStat.SetStatColor(false, currentBlockStunValue > 0, blockStunUpgradeValue > 0);
			    upgradeTweenChain.append(bdStat.StatCountTweenFlow);
			}

			var currentParryChanceValue = Convert.ToInt32(newEquipmentLevel.ParryChance * 100);
			var previousParryChanceValue = Convert.ToInt32(previousEquipmentLevel.ParryChance * 100);
			var parryChanceUpgradeValue = currentParryChanceValue - previousParryChanceValue;
            
			if (currentParryChanceValue != 0 && parryChanceUpgradeValue != 0)
			{
			    var pcStat = Instantiate(upgradedStatViewPrefab, statsContainer.transform);
                pcStat.Init(LocalisationManager.GetLocale("modifier_parry_chance"), 
                    LocalisationManager.GetLocale("parry_chance_label"), currentParryChanceValue, 
                    parryChanceUpgradeValue, true);
                pcStat.SetStatColor(true, currentParryChanceValue > 0, parryChanceUpgradeValue > 0);
			    upgradeTweenChain.append(pcStat.StatCountTweenFlow);
			}
			
			var currentDefensiveTacticDurationValue = Convert.ToInt32(newEquipmentLevel.DefensiveTacticDuration * 100);
			var previousDefensiveTacticDurationValue = Convert.ToInt32(previousEquipmentLevel.DefensiveTacticDuration * 100);
			var defensiveTacticDurationUpgradeValue = currentDefensiveTacticDurationValue - previousDefensiveTacticDurationValue;
            
			if (currentDefensiveTacticDurationValue != 0 && defensiveTacticDurationUpgradeValue != 0)
			{
			    var sdsStat = Instantiate(upgradedStatViewPrefab, statsContainer.transform);
                sdsStat.Init(LocalisationManager.GetLocale("modifier_defensive_tactic_duration"), 
                    LocalisationManager.GetLocale("defensive_tactic_duration_label"), currentDefensiveTacticDurationValue, 
                    defensiveTacticDurationUpgradeValue, true);
                sdsStat.SetStatColor(true, currentDefensiveTacticDurationValue > 0, defensiveTacticDurationUpgradeValue > 0);
			    upgradeTweenChain.append(sdsStat.StatCountTweenFlow);
			}

			var currentSpecialChargeValue = Convert.ToInt32(newEquipmentLevel.SpecialCharge * 100);
			var previousSpecialChargeValue = Convert.ToInt32(previousEquipmentLevel.SpecialCharge * 100);
			var specialChargeUpgradeValue = currentSpecialChargeValue - previousSpecialChargeValue;
            
			if (currentSpecialChargeValue != 0 && specialChargeUpgradeValue != 0)
			{
			    var tkcStat = Instantiate(upgradedStatViewPrefab, statsContainer.transform);
                tkcStat.Init(LocalisationManager.GetLocale("modifier_special_charge"), 
                    LocalisationManager.GetLocale("total_special_charge_label"), currentSpecialChargeValue, 
                    specialChargeUpgradeValue, true);
                tkcStat.SetStatColor(false, currentSpecialChargeValue > 0, specialChargeUpgradeValue > 0);
			    upgradeTweenChain.append(tkcStat.StatCountTweenFlow);
			}

			var currentMovementSpeedValue = Convert.ToInt32(newEquipmentLevel.Speed * 100);
			var previousMovementSpeedValue = Convert.ToInt32(previousEquipmentLevel.Speed * 100);
			var movementSpeedUpgradeValue = currentMovementSpeedValue - previousMovementSpeedValue;

			if (currentMovementSpeedValue != 0 && movementSpeedUpgradeValue != 0)
			{
			    var msStat = Instantiate(upgradedStatViewPrefab, statsContainer.transform);
                msStat.Init(LocalisationManager.GetLocale("modifier_movement_speed"), 
                    LocalisationManager.GetLocale("movement_speed_label"), currentMovementSpeedValue, 
                    movementSpeedUpgradeValue, true);
                msStat.SetStatColor(true, currentMovementSpeedValue > 0, movementSpeedUpgradeValue > 0);
			    upgradeTweenChain.append(msStat.StatCountTweenFlow);
			}

			// Health is used unscaled, and it passes false as the last Init argument where the
			// scaled stats pass true.
			var currentHealthValue = newEquipmentLevel.Health;
			var previousHealthValue = previousEquipmentLevel.Health;
			var healthUpgradeValue = currentHealthValue - previousHealthValue;

			if (currentHealthValue != 0 && healthUpgradeValue != 0)
			{
			    var hbStat = Instantiate(upgradedStatViewPrefab, statsContainer.transform);
                hbStat.Init(LocalisationManager.GetLocale("modifier_health"), 
                    LocalisationManager.GetLocale("health_bonus_label"), currentHealthValue, 
                    healthUpgradeValue, false);
                hbStat.SetStatColor(true, currentHealthValue > 0, healthUpgradeValue > 0);
			    upgradeTweenChain.append(hbStat.StatCountTweenFlow);
			}

			var currentBotValue = Convert.ToInt32(newEquipmentLevel.Bot * 100);
			var previousBotValue = Convert.ToInt32(previousEquipmentLevel.Bot * 100);
			var botUpgradeValue = currentBotValue - previousBotValue;

			if (currentBotValue != 0 && botUpgradeValue != 0)
			{
			    var bbStat = Instantiate(upgradedStatViewPrefab, statsContainer.transform);
                bbStat.Init(LocalisationManager.GetLocale("modifier_bot"), 
                    LocalisationManager.GetLocale("bot_bonus_label"), currentBotValue, 
                    botUpgradeValue, true);
                bbStat.SetStatColor(true, currentBotValue > 0, botUpgradeValue > 0);
			    upgradeTweenChain.append(bbStat.StatCountTweenFlow);
			}

			var currentDamageValue = Convert.ToInt32(newEquipmentLevel.Damage * 100);
			var previousDamageValue = Convert.ToInt32(previousEquipmentLevel.Damage * 100);
			var damageUpgradeValue = currentDamageValue - previousDamageValue;

			if (currentDamageValue != 0 && damageUpgradeValue != 0)
			{
			    var dbStat = Instantiate(upgradedStatViewPrefab, statsContainer.transform);
                var modifierKey = string.Empty;

                // A first damage tag of "projectile" picks the projectile label, any other first
                // tag picks the melee label, and a null tag list picks the generic one.
                if (newEquipmentLevel.DamageTags != null)
                {
                    modifierKey = newEquipmentLevel.DamageTags[0] == "projectile" ? "modifier_bonus_projectile" : "modifier_bonus_melee";
                }
                else
                {
                    modifierKey = "modifier_bonus_damage";
                }
                
                dbStat.Init(LocalisationManager.GetLocale(modifierKey), 
                    LocalisationManager.GetLocale("damage_bonus_label"), currentDamageValue, 
                    damageUpgradeValue, true);
                dbStat.SetStatColor(true, currentDamageValue > 0, damageUpgradeValue > 0);
			    upgradeTweenChain.append(dbStat.StatCountTweenFlow);
			}

			// Resistance is scaled by -100, so a stored -0.2 shows as 20, and a previous -0.1
			// gives 10 and a change of 10. The colour checks here therefore test for values below
			// zero, unlike the other stats.
			var currentResistanceValue = Convert.ToInt32(newEquipmentLevel.Resistance * -100);
			var previousResistanceValue = Convert.ToInt32(previousEquipmentLevel.Resistance * -100);
			var resistanceUpgradeValue = currentResistanceValue - previousResistanceValue;

			if (currentResistanceValue != 0 && resistanceUpgradeValue != 0)
			{
                var rbStat = Instantiate(upgradedStatViewPrefab, statsContainer.transform);
                var modifierKey = string.Empty;
                
			    if (newEquipmentLevel.ResistanceTags != null)
			    {
			        modifierKey = newEquipmentLevel.ResistanceTags[0] == "projectile" ? "modifier_resistance_projectile" : "modifier_resistance_melee";
			    }
                else
                {
                    modifierKey = "modifier_resistance";
                }
                
                rbStat.Init(LocalisationManager.GetLocale(modifierKey), 
                    LocalisationManager.GetLocale("resistance_label"), currentResistanceValue, 
                    resistanceUpgradeValue, true);
                rbStat.SetStatColor(false, currentResistanceValue < 0, resistanceUpgradeValue < 0);
			    upgradeTweenChain.append(rbStat.StatCountTweenFlow);
			}
		}
        
        public override void Deactivate()
        {
            // Destroy takes effect at the end of the frame, so the children stay in place and
            // indexing up to childCount visits each one. The rows were parented here by
            // SetEquipmentStatsText.
            for (int i = 0; i < statsContainer.transform.childCount; i++)
            {
                Destroy(statsContainer.transform.GetChild(i).gameObject);
            }
            
            BackButtonManager.Unregister(OnBackButton);
        }

        /// <summary>
        /// Runs after the whole chain (intro, level and stat flows) has played; it destroys the
        /// chain, stops the level pulse and shows the OK button.
        /// </summary>
        private void OnStatTweenChainComplete(AbstractGoTween tween)
        {
            tween?.destroy();
            levelPulse.SetActive(false);
            okButton.SetActive(true);
            tweensComplete = true;
        }

        /// <summary>
        /// Clicks before the animation completes are ignored; after that, OnClose receives this
        /// view.
        /// </summary>
        public void OnClick()
        {
            if (tweensComplete)
            {
                OnClose?.Invoke(this);
            }
        }

        public override ViewType ViewType => ViewType.EquipmentUpgradeView;
        public event CloseButtonClickEventHandler<EquipmentUpgradeView> OnClose;
    }
}
