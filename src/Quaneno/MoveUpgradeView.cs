/*
 * Plays a tactic card level-up sequence and then waits for the player to confirm. The Factory
 * builds the view and makes it the active view of the injected UpperLayer container. Initialize
 * resets the effects, loads the card art, shows the current level and starts upgradeTweenChain
 * with the intro tweens; OnUpgradeSuccess, which must come after Initialize, appends the level
 * count-up and one row tween per changed stat to that same chain. When the chain completes, the OK
 * button appears and OnClick can raise OnClose; Deactivate clears the stat rows and the
 * back-button registration.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Zenject;
using Pellabex.Assets;
using Pellabex.Quaneno.Controller;
using Pellabex.UI;

namespace Pellabex.Quaneno
{

    /// <summary>
    /// Shows a tactic card levelling up and the stats it gained
    /// </summary>
    public class MoveUpgradeView : ViewBase
    {
        /// <summary>
        /// Creates the view through the base factory and hands it straight to the UpperLayer
        /// container; Build returns the same object typed as IView.
        /// </summary>
        public class Factory : GameObjectFactory<MoveUpgradeView>, IViewFactory
        {
            [Inject("UpperLayer")]
            IViewContainer parent;

            public override MoveUpgradeView Create()
            {
                var retval = base.Create();
                parent.SetActiveView(retval);
                return retval;
            }

            public IView Build()
            {
                return Create();
            }
        }

        /// <summary>
        /// Carries a source position, a scroll offset and a card; the setters are private, so
        /// outside code cannot change the values after construction.
        /// </summary>
        public class Data
        {
            public Vector3 SourcePosition { get; private set; }
            public float ScrollXPosition { get; private set; }
            public TacticCard UpgradedTacticCard { get; private set; }

            public Data(Vector3 sourcePosition, float scrollXPosition, TacticCard tacticCard)
            {
                this.UpgradedTacticCard = tacticCard;
                this.SourcePosition = sourcePosition;
                this.ScrollXPosition = scrollXPosition;
            }
        }

        [SerializeField]
        TextMeshProUGUI tacticNameText;
        [SerializeField]
        private TextMeshProUGUI levelTitleText;
        [SerializeField]
        private TextMeshProUGUI levelAmountText;
        [SerializeField]
        private TextMeshProUGUI okButtonText;
        [SerializeField]
        private GameObject okButton;
        [SerializeField]
        private Slider xpFill;
        [SerializeField]
        private GameObject levelBurst;
        [SerializeField]
        private GameObject xpEffects;
        [SerializeField]
        private GameObject levelPulse;
        [SerializeField]
        private GameObject levelUpGlow;
        [SerializeField]
        private GameObject statsContainer;
        [SerializeField]
        private UpgradedStatView upgradedStatViewPrefab;
        [SerializeField]
        private GameObject card;
        [SerializeField]
        private MeshRenderer frontMesh;

        /// <summary>
        /// One sequence holding every tween in the view; it is replaced on each Initialize and
        /// destroyed by its own complete handler.
        /// </summary>
        GoTweenChain upgradeTweenChain;

        TacticCard tacticCard;
        TacticUpgradeData upgradeData;

        /// <summary>
        /// Public with a setter because the level tween animates it by name through
        /// intProp("CurrentLevel"); renaming it breaks the count-up.
        /// </summary>
        public int CurrentLevel { get; set; }
        Material cardMaterial;
        /// <summary>
        /// Gates OnClick so OnClose cannot fire before the whole chain has played.
        /// </summary>
        bool tweensComplete;

        public event CloseButtonClickEventHandler<MoveUpgradeView> OnClose;

        public override ViewType ViewType { get { return ViewType.MoveUpgradeView; } }

        void Awake()
        {
            // Enables the _CARD_ON keyword on the front mesh's card material; SetUpCard later
            // applies the art to this same material.
            cardMaterial = TacticCard3DMaterialApplier.GetCardMaterial(frontMesh);
            cardMaterial.EnableKeyword("_CARD_ON");
        }

        public void Initialize(TacticCard tacticCard)
        {
            this.tacticCard = tacticCard;

            // Reset must run before SetUpCard and the tweens, because it creates the chain that
            // StartIntroCardTweens appends to and reads CurrentLevel from the card.
            Reset();
            SetUpCard();

            levelTitleText.gameObject.SetActive(true);
            levelTitleText.SetLocale("level_abbrev_label");
            levelAmountText.text = this.CurrentLevel.ToString();
            okButtonText.SetLocale("ok", true);
            xpEffects.SetActive(true);
            levelPulse.SetActive(true);

            StartIntroCardTweens();

            upgradeTweenChain.play();
            // Registers with priority argument 2; Deactivate unregisters the same handler.
            BackButtonManager.Register(OnBackButton, 2);
        }
            
        public void OnUpgradeSuccess(TacticUpgradeData upgradeData)
        {
            this.upgradeData = upgradeData;
            SetUpLevelTextTweens();
            SetMoveStatsText();
        }

        void OnBackButton() {}

        void Reset()
        {
            tweensComplete = false;
            levelPulse.SetActive(false);
            levelUpGlow.SetActive(false);
            xpEffects.SetActive(false);
            levelBurst.SetActive(false);

            // The XP bar starts full, and the intro tween drains it to zero.
            xpFill.value = 1;

            okButton.SetActive(false);

            statsContainer.SetActive(false);

            upgradeTweenChain = new GoTweenChain();
            upgradeTweenChain.setOnCompleteHandler(OnStatTweenChainComplete);

            this.CurrentLevel = tacticCard.fighterTactic.Level;
        }

        private void SetUpCard()
        {
            var art = AssetManager.GetUnityAsset<Sprite>(tacticCard.ImagePath);
            TacticCard3DMaterialApplier.ApplyCardSprite(art, cardMaterial);
            tacticNameText.SetLocale(tacticCard.TacticNameKey);
        }

        /// <summary>
        /// Intro timeline in one flow: from 0 to 2 s the XP bar drains; from 1.5 to 3 s the card
        /// grows to 1.2×; at 3 s it pops to 1.3× in 0.07 s and turns on the glow as that tween
        /// begins; at 3.07 s it drops back to its original scale in 0.05 s, ending near 3.12 s. The
        /// chain then waits 0.5 s before any tween appended later.
        /// </summary>
        private void StartIntroCardTweens()
        {
            GoTweenFlow tweenFlow = new GoTweenFlow();

            GoTween xpTween = Go.to(xpFill, 2f, new GoTweenConfig().floatProp("value", 0).setEaseType(GoEaseType.CubicIn));

            // Only the x scale is read, and it serves as the base for all three card scale tweens.
            var originalCardScale = card.transform.localScale.x;

            GoTween cardTween = Go.to(card.transform, 1.5f, new GoTweenConfig()
                .scale(originalCardScale * 1.2f).setEaseType(GoEaseType.CircIn));

            GoTween cardScaleTween = Go.to(card.transform, 0.07f, new GoTweenConfig()
                .scale(originalCardScale * 1.3f).setEaseType(GoEaseType.ExpoOut));

            cardScaleTween.setOnBeginHandler(OnCardScaleUpBegin);

            GoTween cardScaleDownTween = Go.to(card.transform, 0.05f, new GoTweenConfig()
                .scale(originalCardScale).setEaseType(GoEaseType.ExpoIn));

            tweenFlow.insert(0f, xpTween);
            tweenFlow.insert(1.5f, cardTween);
            tweenFlow.insert(3f, cardScaleTween);
            tweenFlow.insert(3.07f, cardScaleDownTween);

            upgradeTweenChain.append(tweenFlow);

            upgradeTweenChain.appendDelay(0.5f);
        }

        /// <summary>
        /// Level flow: CurrentLevel counts up to the new level in 0.1 s while the number scales
        /// toward 2× with two ping-pong iterations, and the title scales to 2× and then back to 1×
        /// in two 0.1 s steps, ending at 0.2 s.
        /// </summary>
        private void SetUpLevelTextTweens()
        {
            GoTweenFlow tweenFlow = new GoTweenFlow();
            tweenFlow.setOnBeginHandler(OnLevelUpTweenStart);
            tweenFlow.setOnCompleteHandler(OnLevelUpTweenComplete);

            var numericalTweenConfig = new GoTweenConfig();
            // Both numeric tweens call SetLevelText on each update so the label follows
            // CurrentLevel.
            numericalTweenConfig.onUpdate(SetLevelText);
            numericalTweenConfig.intProp("CurrentLevel", upgradeData.newTacticLevel);

            var numericalScaleTweenConfig = new GoTweenConfig();
            numericalScaleTweenConfig.onUpdate(SetLevelText);
            numericalScaleTweenConfig.loopType = GoLoopType.PingPong;
            numericalScaleTweenConfig.scale(2);
            numericalScaleTweenConfig.setIterations(2);

            var numericalTween = Go.to(this, 0.1f, numericalTweenConfig);

            var numericalScaleTween = Go.to(levelAmountText.transform, 0.1f, numericalScaleTweenConfig);

            RectTransform levelTransform = levelTitleText.GetComponent<RectTransform>();
            // The z value comes from the title's world-space z scale, while x and y are set
            // directly to 2 and then to 1.
            var scale = levelTransform.lossyScale;
            var tween = levelTransform.scaleTo(0.1f, new Vector3(2f, 2f, scale.z));

            var scaleTween = levelTransform.scaleTo(0.1f, new Vector3(1, 1, scale.z));

            tweenFlow.insert(0f, numericalTween);
            tweenFlow.insert(0f, numericalScaleTween);

            tweenFlow.insert(0f, tween);
            tweenFlow.insert(0.1f, scaleTween);

            upgradeTweenChain.append(tweenFlow);
        }

        private void SetLevelText(AbstractGoTween tween)
        {
            this.levelAmountText.text = this.CurrentLevel.ToString();
        }

        private void OnCardScaleUpBegin(AbstractGoTween tween)
        {
            this.levelUpGlow.SetActive(true);
        }

        private void OnLevelUpTweenStart(AbstractGoTween tween)
        {
            this.xpEffects.SetActive(false);
            this.levelBurst.SetActive(true);
        }

        /// <summary>
        /// Destroys the finished flow and reveals the stat rows that SetMoveStatsText created under
        /// the hidden container.
        /// </summary>
        private void OnLevelUpTweenComplete(AbstractGoTween tween)
        {
            if (tween != null)
            {
                tween.destroy();
            }
            this.statsContainer.SetActive(true);
        }

        /// <summary>
        /// Builds stat rows by comparing parameters at the card's current fighterTactic.Level with
        /// the level below it. A row is added only when both the new value and its change are
        /// non-zero, and each row's count-up flow is appended to the chain, so the rows animate in
        /// order: duration, special charge, one damage row, then stun.
        /// </summary>
        private void SetMoveStatsText()
        {
            var oldTactic = TacticManager.GetTacticParameters(tacticCard.Id, tacticCard.fighterTactic.Level - 1);
            var newTactic = TacticManager.GetTacticParameters(tacticCard.Id, tacticCard.fighterTactic.Level);

            var newDurationCount = newTactic.Duration;
            var durationIncreasedAmount = newDurationCount - oldTactic.Duration;
            if (newDurationCount != 0 && durationIncreasedAmount != 0)
            {
                UpgradedStatView durationStatView = Instantiate(upgradedStatViewPrefab, this.statsContainer.transform);
                // Fixed-count tactics show the duration as a hit count; others divide it by 60, so
                // a change from 180 to 240 shows 4 with an increase of 1.
                if (tacticCard.smTactic.FixedCount)
                {
                    durationStatView.Init("hitsnumber_icon", LocalisationManager.GetLocale("hit_count_label"), 
                                          newDurationCount, durationIncreasedAmount);
                }
                else
                {
                    durationStatView.Init("timer", LocalisationManager.GetLocale("duration_label"), 
                                          newDurationCount / 60f, durationIncreasedAmount / 60f);
                }

                upgradeTweenChain.append(durationStatView.StatCountTweenFlow);
            }

            var newSpecialCount = newTactic.SpecialCharge;
            var specialIncreasedAmount = newSpecialCount - oldTactic.SpecialCharge;
            if (newSpecialCount != 0 && specialIncreasedAmount != 0)
            {
                UpgradedStatView specialStatView = Instantiate(upgradedStatViewPrefab, this.statsContainer.transform);
                specialStatView.Init("special_icon", LocalisationManager.GetLocale("special_charge_label"), newSpecialCount,
                                     specialIncreasedAmount);

                upgradeTweenChain.append(specialStatView.StatCountTweenFlow);
            }

            var newBaseDamageCount = TacticManager.GetTacticBaseDamage(tacticCard.Id, tacticCard.fighterTactic.Level);
            var baseDamageIncreasedAmount =  newBaseDamageCount - TacticManager.GetTacticBaseDamage(tacticCard.Id, tacticCard.fighterTactic.Level - 1);
            // Only one damage row is shown, tried in this order: base damage, reflected damage,
            // damage multiplier, health drained.
            bool baseDamageDefined = newBaseDamageCount != 0 && baseDamageIncreasedAmount != 0;
            if (baseDamageDefined)
            {
                var baseDamageStatView = Instantiate(upgradedStatViewPrefab, this.statsContainer.transform);
                baseDamageStatView.Init("damage_icon", LocalisationManager.GetLocale("base_damage_label"), 
                                        newBaseDamageCount, baseDamageIncreasedAmount);
                upgradeTweenChain.append(baseDamageStatView.StatCountTweenFlow);
            }
            else
            {
                // Reflected damage is shown as a whole percentage: 0.25 becomes 25, and against an
                // old 0.2 (20) the increase is 5. Convert.ToInt32 rounds to the nearest integer,
                // and only this row passes the extra true argument to Init.
                int newReflectedDamageCount = Convert.ToInt32(newTactic.ReflectedDamage * 100);
                int reflectedDamageIncreasedAmount = newReflectedDamageCount - Convert.ToInt32(oldTactic.ReflectedDamage * 100);
                if (newReflectedDamageCount != 0 && reflectedDamageIncreasedAmount != 0)
                {
                    var reflectedDamageView = Instantiate(upgradedStatViewPrefab, this.statsContainer.transform);
                    reflectedDamageView.Init("damage_icon", LocalisationManager.GetLocale("reflected_damage_label"),
                                             newReflectedDamageCount, reflectedDamageIncreasedAmount, true);
                    upgradeTweenChain.append(reflectedDamageView.StatCountTweenFlow);
                }	
                else
                {
                    var newDamageMultiplierCount = newTactic.DamageMultiplier;
                    var damageMultiplierIncreasedAmount = newDamageMultiplierCount - oldTactic.DamageMultiplier;
                    if (newDamageMultiplierCount != 0 && damageMultiplierIncreasedAmount != 0)
                    {
                        var multiplierStatView = Instantiate(upgradedStatViewPrefab, this.statsContainer.transform);
                        multiplierStatView.Init("damage_icon", LocalisationManager.GetLocale("damage_multiplier_label"), 
                                                newDamageMultiplierCount, damageMultiplierIncreasedAmount);
                        upgradeTweenChain.append(multiplierStatView.StatCountTweenFlow);
                    }
                    else
                    {
                        var healthDrainedCount = newTactic.HealthDrained;
                        // Unlike the other rows, health drained is shown whenever its new value is
                        // non-zero, even if it did not change.
                        if (healthDrainedCount != 0)
                        {
                            var healthDrainedView = Instantiate(upgradedStatViewPrefab, this.statsContainer.transform);
                            healthDrainedView.Init("damage_icon", LocalisationManager.GetLocale("health_drained_label"), 
                                                   healthDrainedCount, healthDrainedCount - oldTactic.HealthDrained);
                            upgradeTweenChain.append(healthDrainedView.StatCountTweenFlow);
                        }
                    }
                }
            }

            var newStunTimeCount = TacticManager.GetTacticStunTime(tacticCard.Id, tacticCard.fighterTactic.Level);
            var stunTimeIncreasedAmount = newStunTimeCount - TacticManager.GetTacticStunTime(tacticCard.Id, tacticCard.fighterTactic.Level - 1);

            // When the stun-time lookup returns zero, StunDuration divided by 60 is used instead.
            if (newStunTimeCount == 0)
            {
                newStunTimeCount = newTactic.StunDuration / 60f;
            }

            // The lookup is repeated because newStunTimeCount may already hold the fallback.
            // Example: stun time 0 at both levels with StunDuration going from 120 to 180 gives a
            // value of 3 and an increase of 1.
            if (stunTimeIncreasedAmount == 0 && TacticManager.GetTacticStunTime(tacticCard.Id, tacticCard.fighterTactic.Level) == 0)
            {
                stunTimeIncreasedAmount = (newTactic.StunDuration - oldTactic.StunDuration) / 60f;
            }

            if (newStunTimeCount != 0 && stunTimeIncreasedAmount != 0)
            {
                UpgradedStatView StunStatView = Instantiate(upgradedStatViewPrefab, this.statsContainer.transform);
                StunStatView.Init("stuntime_icon", LocalisationManager.GetLocale("stun_time_label"), 
                                  newStunTimeCount, stunTimeIncreasedAmount);
                upgradeTweenChain.append(StunStatView.StatCountTweenFlow);
            }
        }

        public override void Deactivate()
        {
            // Unity defers Destroy to the end of the frame, so the child count stays stable while
            // this loop indexes through it.
            for (int i = 0; i < statsContainer.transform.childCount; i++)
            {
                Destroy(statsContainer.transform.GetChild(i).gameObject);
            }
            BackButtonManager.Unregister(OnBackButton);
        }

        /// <summary>
        /// Runs once the last appended tween ends: it destroys the chain, stops the pulse and shows
        /// the OK button.
        /// </summary>
        private void OnStatTweenChainComplete(AbstractGoTween tween)
        {
            if (tween != null) tween.destroy();
            this.levelPulse.SetActive(false);
            this.okButton.SetActive(true);
            this.tweensComplete = true;
        }

        /// <summary>
        /// Does nothing until the chain has completed, or when OnClose has no subscribers.
        /// </summary>
        public void OnClick()
        {
            if (this.tweensComplete && this.OnClose != null)
            {
                this.OnClose(this);
            }
        }
    }
}
