/*
 * Plays a staged level-up sequence. Initialize loads the previous and new level models, fills in
 * the stats and starts draining the XP slider, while Update counts frames and raises the camera
 * events. When the count finishes, the level number, icon and title tweens run together as one
 * flow. When the flow finishes, a chain counts health and then block up to their new values and
 * finally shows the OK button. CurrentLevel, CurrentMaxHealth and CurrentBlockCapacity are both
 * tween targets and display sources, so each tween writes a property and its update handler copies
 * the value into text.
 */
using Pellabex.UI;
using Zenject;
using TMPro;
using Pellabex.Audio;
using Pellabex.Quaneno.Controller;
using UnityEngine;
using UnityEngine.UI;

namespace Pellabex.Quaneno
{
	public class UserLevelUpView : ViewBase
	{
		/// <summary>
		/// Payload for Initialize, which reads newLevel and previousLevel; the starting level on
		/// screen is newLevel − 1 rather than previousLevel.
		/// </summary>
		public class Data
		{
			public readonly int previousXP;
			public readonly int newXP;
			public readonly int previousLevel;
			public readonly int newLevel;
			public readonly ViewType backViewType;

            public Data(int previousXP, int newXP, int previousLevel, int newLevel, ViewType backViewType)
			{
				this.previousXP = previousXP;
				this.newXP = newXP;
				this.previousLevel = previousLevel;
				this.newLevel = newLevel;
                this.backViewType = backViewType;
			}
		}

        private const float TWEEN_DURATION = 1f;
        /// <summary>
        /// The three DELAY values count Update calls, one per frame, not milliseconds: shake on the
        /// 30th call, camera close on the 190th, completion on the 250th.
        /// </summary>
        private const int CAMERA_SHAKE_DELAY = 30;
        private const int CLOSE_CAM_DELAY = 190;
        /// <summary>
        /// StartAnimCompleteTimer also divides this by 100, so the XP slider drains over 2.5
        /// seconds.
        /// </summary>
        private const int LEVEL_UP_ANIM_DELAY = 250;

        [SerializeField] private TextMeshProUGUI levelUpTitle;
        [SerializeField] private TextMeshProUGUI fighterLevelText;
        [SerializeField] private TextMeshProUGUI totalHealthText;
        [SerializeField] private TextMeshProUGUI addedHealthText;
        [SerializeField] private TextMeshProUGUI totalBlockText;
        [SerializeField] private TextMeshProUGUI addedBlockText;
        [SerializeField] private TextMeshProUGUI healthTitleText;
        [SerializeField] private TextMeshProUGUI blockTitleText;
        [SerializeField] private TextMeshProUGUI okButtonText;
        [SerializeField] private TextMeshProUGUI userNameText;
        [SerializeField] private GameObject levelUpIcon;
        [SerializeField] private GameObject healthPanel;
        [SerializeField] private GameObject blockPanel;
        [SerializeField] private GameObject okButton;
        [SerializeField] private GameObject clickHit;
        [SerializeField] private GameObject xpBurstEffect;
        [SerializeField] private GameObject levelUpGlow;
        [SerializeField] private GameObject xpBar;
        [SerializeField] private Slider xpFill;
        [SerializeField] private GameObject xpEffects;
       
		/// <summary>
		/// Target values for the stat count-up, read from the new level model in Initialize.
		/// </summary>
		private int newMaxHealth;
		private int newBlockCapacity;
		/// <summary>
		/// The differences shown as the "+n" labels, computed once in SetStatText.
		/// </summary>
		private int addedHealth;
		private int addedBlock;
        private GoTweenFlow levelUpTweenFlow;
		private GoTweenChain statTweenChain;
        /// <summary>
        /// Frame counter advanced by Update. It is reset to 0 in StartAnimCompleteTimer and stops
        /// at LEVEL_UP_ANIM_DELAY.
        /// </summary>
        private int animTimer;
        /// <summary>
        /// closeCam and shaking make each camera event fire once per Initialize; Initialize clears
        /// both.
        /// </summary>
        private bool closeCam;
        private bool shaking;

		public override ViewType ViewType
		{
			get
			{
				return ViewType.UserLevelUpView;
			}
		}

        public event CloseButtonClickEventHandler<UserLevelUpView> OnClose;
        public event ChangeCameraCloseEventHandler ChangeCameraClose;
        public event LevelAnimCompleteEventHandler LevelAnimComplete;
        public event CameraShakeEventHandler OnCameraShake;

        /// <summary>
        /// These are tweened through intProp by property name, so renaming them breaks the tweens
        /// at the strings in StartLevelUpTweens and StartStatTweens.
        /// </summary>
        public int CurrentMaxHealth { get; set; }
		public int CurrentBlockCapacity { get; set; }
        public int CurrentLevel { get; set; }

        public void SetUserName(string userName)
        {
            userNameText.text = userName;
        }

        public void Initialize(Data data)
		{
            closeCam = false;
            shaking = false;
			this.levelUpTitle.gameObject.SetActive(false);
            userNameText.gameObject.SetActive(false);
            xpBar.gameObject.SetActive(true);
            healthPanel.SetActive(false);
            blockPanel.SetActive(false);
            okButton.SetActive(false);
            xpEffects.SetActive(true);
            levelUpGlow.SetActive(true);
            xpBurstEffect.SetActive(false);
            // The bar starts full, and StartAnimCompleteTimer tweens it down to 0.
            xpFill.value = 1f;
            levelUpTitle.SetLocale("level_up");
            userNameText.text = Global.User.Name;
            // Example: newLevel 5 shows "4" here, and tween1 in StartLevelUpTweens later counts it
            // to 5.
            CurrentLevel = data.newLevel - 1;
            fighterLevelText.text = CurrentLevel.ToString();
            // Both level rows are found by matching their Level property and cast to SMLevel.
            SMLevel newLevel = (SMLevel)StaticModelManager.GetStaticModelObjectByProperty("Pellabex.Quaneno.SMLevel", "Level", data.newLevel);
            SMLevel previousLevel = (SMLevel)StaticModelManager.GetStaticModelObjectByProperty("Pellabex.Quaneno.SMLevel", "Level", data.previousLevel);
            healthTitleText.SetLocale("health_label", false);
            blockTitleText.SetLocale("block_label", false);
            // Current values come from the previous level and targets from the new one. With
            // health 100 → 120, SetStatText shows "100" and "+20".
            CurrentMaxHealth = previousLevel.Health;
            newMaxHealth = newLevel.Health;
            CurrentBlockCapacity = previousLevel.BlockCapacity;
            newBlockCapacity = newLevel.BlockCapacity;
			SetStatText();

            levelUpIcon.SetActive(true);
            fighterLevelText.gameObject.SetActive(true);
            xpBar.SetActive(true);
            StartAnimCompleteTimer();
            // OnBackButton is registered here and unregistered only in OnOKSelected.
            BackButtonManager.Register(OnBackButton, 2);
            AudioManager.TriggerAudioEvent("SFX_UI_LevelUp");
        }

        private void OnBackButton()
        {
        }

		private void SetStatText()
		{
			addedHealth = newMaxHealth - CurrentMaxHealth;
			addedBlock = newBlockCapacity - CurrentBlockCapacity;

            totalHealthText.text = CurrentMaxHealth.ToString();
            addedHealthText.text = "+" + addedHealth.ToString();
            totalBlockText.text = CurrentBlockCapacity.ToString();
            addedBlockText.text = "+" + addedBlock.ToString();
		}

        private void StartAnimCompleteTimer()
        {
            animTimer = 0;

            // Drains the slider from its current value to 0 with a CubicIn ease, so it starts
            // slowly and speeds up. The tween removes itself on completion.
            var tween = Go.to(xpFill, LEVEL_UP_ANIM_DELAY / 100f, new GoTweenConfig()
				.floatProp("value", 0)
				.setEaseType(GoEaseType.CubicIn)
			);
            tween.autoRemoveOnComplete = true;
            tween.play();
        }

        void Update()
        {
            // Once animTimer reaches 250 this guard stops further counting, so
            // OnLevelUpAnimComplete runs on exactly that one call.
            if (animTimer < LEVEL_UP_ANIM_DELAY)
            {
                animTimer++;

                // Each event has its own flag, so it fires once even though its threshold check
                // stays true on later frames.
                if (!closeCam && animTimer >= CLOSE_CAM_DELAY)
                {
                    closeCam = true;
                    if (ChangeCameraClose != null)
                    {
                        ChangeCameraClose();
                    }
                }
                if (!shaking && animTimer >= CAMERA_SHAKE_DELAY)
                {
                    shaking = true;
                    if (OnCameraShake != null)
                    {
                        OnCameraShake();
                    }
                }
                if (animTimer >= LEVEL_UP_ANIM_DELAY)
                {
                    OnLevelUpAnimComplete();
                }
            }
        }

        /// <summary>
        /// Stops the looping XP effects and glow before the level tweens take over.
        /// </summary>
        private void OnLevelUpAnimComplete()
        {
            if (LevelAnimComplete != null)
            {
                LevelAnimComplete();
            }
            xpEffects.SetActive(false);
            levelUpGlow.SetActive(false);
            StartLevelUpTweens();
        }

        public void StartLevelUpTweens()
        {
            levelUpTweenFlow = new GoTweenFlow();
            levelUpTweenFlow.setOnCompleteHandler(OnLevelUpTweenComplete);

            GoTweenConfig levelTweenConfig = new GoTweenConfig();
            levelTweenConfig.onUpdate(SetLevelText);
			// Adds 1 to CurrentLevel over 0.1 s; onUpdate rewrites the level text on each step.
			levelTweenConfig.intProp("CurrentLevel", CurrentLevel + 1);

            GoTweenConfig iconConfig = new GoTweenConfig();
            iconConfig.onUpdate(SetLevelText);
            // Scaling to 2 with PingPong over two iterations grows and then shrinks back, giving
            // one pulse. tween2 and tween3 share this config.
            iconConfig.loopType = GoLoopType.PingPong;
            iconConfig.scale(2f);
            iconConfig.setIterations(2); // mirroring animations, so have to double iterations
			
            var tween1 = Go.to(this, 0.1f, levelTweenConfig);
            tween1.setOnCompleteHandler(OnLevelAmountTweenComplete);
            var tween2 = Go.to(fighterLevelText.transform, 0.1f, iconConfig);
            var tween3 = Go.to(levelUpIcon.transform, 0.1f, iconConfig);
			var levelUpTitleRT = levelUpTitle.GetComponent<RectTransform>();
			// Only the z scale is carried over; x and y go to 2 and then back to 1.
			var initLocalScale = levelUpTitleRT.lossyScale;
            var tween4 = levelUpTitleRT.scaleTo(0.2f, new Vector3(2f, 2f, initLocalScale.z));
            var tween5 = levelUpTitleRT.scaleTo(0.05f, new Vector3(1f, 1f, initLocalScale.z));
			// Everything starts at 0 except tween5, inserted at 0.2 s to follow tween4's 0.2 s
			// grow. tween1 completing swaps the XP bar for the title and user name.
			levelUpTweenFlow.insert(0f, tween1);
			levelUpTweenFlow.insert(0f, tween2);
            levelUpTweenFlow.insert(0f, tween3);
			levelUpTweenFlow.insert(0f, tween4);
			levelUpTweenFlow.insert(0.2f, tween5);

            levelUpTweenFlow.play();
            xpBurstEffect.SetActive(true);
        }

        /// <summary>
        /// Reads CurrentLevel, which tween1 updates as it runs.
        /// </summary>
        private void SetLevelText(AbstractGoTween tween)
        {
            fighterLevelText.text = CurrentLevel.ToString();
        }

        private void OnLevelAmountTweenComplete(AbstractGoTween tween)
        {
            xpBar.SetActive(false);
			this.levelUpTitle.gameObject.SetActive(true);
            userNameText.gameObject.SetActive(true);
		}

        /// <summary>
        /// Runs when the whole level flow has finished; it destroys the flow, then begins the stat
        /// count-up.
        /// </summary>
        private void OnLevelUpTweenComplete(AbstractGoTween tween)
        {
            if (tween != null)
            {
                tween.destroy();
            }
            StartStatTweens();
        }

        public void StartStatTweens()
		{
			// Chain order: a 0.5 s pause, then 1 s of health counting, then 1 s of block counting
			// if that tween was added.
			statTweenChain = new GoTweenChain();
			statTweenChain.setOnCompleteHandler(OnStatTweenComplete);

			GoTween fightCapadityTween = Go.to(this, TWEEN_DURATION, new GoTweenConfig()
				.intProp("CurrentMaxHealth", newMaxHealth)
				.setEaseType(GoEaseType.QuadOut));
			fightCapadityTween.setOnUpdateHandler(t => { SetHealthText(); });
			fightCapadityTween.setOnCompleteHandler(OnHealthTweenComplete);
            fightCapadityTween.setOnBeginHandler(OnHealthTweenBegin);

			statTweenChain.appendDelay(0.5f);
			statTweenChain.append(fightCapadityTween);

			// Tests the starting block value, not the target. With previous block 0 and new block
			// 10, no block tween runs and the block panel stays hidden.
			if (CurrentBlockCapacity != 0)
			{
				GoTween blockTween = Go.to(this, TWEEN_DURATION, new GoTweenConfig()
					.intProp("CurrentBlockCapacity", newBlockCapacity)
					.setEaseType(GoEaseType.QuadOut));
                blockTween.setOnUpdateHandler(t => { SetBlockText(); } );
				blockTween.setOnCompleteHandler(OnBlockTweenComplete);
				statTweenChain.append(blockTween);
			}

			statTweenChain.play();
		}

        private void SetHealthText()
        {
            // Shows the panel on the first update where the value is non-zero. Once active it is
            // never hidden again here.
            if (!healthPanel.activeSelf)
            {
                healthPanel.gameObject.SetActive(CurrentMaxHealth != 0);
            }
            totalHealthText.text = CurrentMaxHealth.ToString();
        }

        private void OnHealthTweenBegin(AbstractGoTween tween)
        {
            // The health tween's begin and complete handlers bracket the count-up with a loop
            // sound and an end sound.
            AudioManager.TriggerAudioEvent("SFX_UI_LevelUp_Health_Loop");
        }

        private void OnHealthTweenComplete(AbstractGoTween tween)
        {
            AudioManager.TriggerAudioEvent("SFX_Level_Up_Health_End");
            if (tween != null)
            {
                tween.destroy();
            }
        }

        private void SetBlockText()
        {
            if (!blockPanel.activeSelf)
            {
                blockPanel.gameObject.SetActive(CurrentBlockCapacity != 0);
            }
            totalBlockText.text = CurrentBlockCapacity.ToString();
        }

        private void OnBlockTweenComplete(AbstractGoTween tween)
        {
            if (tween != null)
            {
                tween.destroy();
            }
        }

		private void OnStatTweenComplete(AbstractGoTween tween)
		{
            // Showing okButton is what lets OnOKSelected act.
            clickHit.SetActive(true);
            okButton.SetActive(true);
			if (tween != null)
			{
				tween.destroy();
			}
		}

        public void OnOKSelected()
        {
            // Clicks before the stat chain finishes are ignored, because the button is inactive
            // until then.
            if (okButton.activeSelf)
            {
                BackButtonManager.Unregister(OnBackButton);
                if (OnClose != null)
                {
                    OnClose(this);
                }
            }
        }

        public delegate void ChangeCameraCloseEventHandler();
        public delegate void LevelAnimCompleteEventHandler();
        public delegate void CameraShakeEventHandler();

        public class Factory : GameObjectFactory<UserLevelUpView>, IViewFactory
        {
			[Inject("UpperLayer")]
			private IViewContainer parent;

            /// <summary>
            /// Creates the view and makes it the active view of the container injected as
            /// "UpperLayer"; Build returns the same result through IViewFactory.
            /// </summary>
            public override UserLevelUpView Create()
			{
				var newView = base.Create();
				parent.SetActiveView(newView);
				return newView;
			}

			public IView Build()
			{
				return Create();
			}
        }
    }
}
