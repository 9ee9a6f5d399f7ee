/*
 * Plays a fighter-unlock popup as a sequence driven by frame counts in Update. First the locked
 * portrait drains while a fire element follows its edge. Then the title and name appear with a
 * pulse tween and a burst effect, PlayVictoryAnimation is raised, and a second delay ends with
 * VictoryAnimationComplete. After that the OK button appears once the reward card view reports its
 * last card revealed. StartCardReveal slides the portrait in and starts the card reveal, and
 * OnOKClick steps through the cards until none remain, then closes the view.
 */
using System.Collections.Generic;
using System.Linq;
using Pellabex.Assets;
using Pellabex.Extensions;
using Pellabex.UI;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

namespace Pellabex.Quaneno
{
    public class FighterUnlockView : ViewBase
    {
        #region Serialized Fields
        
        [SerializeField]
        private TextMeshProUGUI fighterUnlockTitle;
        [SerializeField]
        private Button okButton;
        [SerializeField]
        private TextMeshProUGUI okButtonText;
        [SerializeField]
        private GameObject blocker;
        [SerializeField]
        private CapsuleRewardCardInfoView rewardCardInfo;
        [SerializeField]
        private RectTransform fighterPortraitContainer;
        [SerializeField]
        private GameObject fighterPortrait;
        [SerializeField]
        private TextMeshProUGUI fighterNameText;
        [SerializeField]
        private GameObject unlockedGO;
        [SerializeField]
        private GameObject lockedGO;
        [SerializeField]
        private Image unlockedPortrait;
        [SerializeField]
        private Image lockedPortrait;
        [SerializeField]
        private GameObject burstEffect;
        [SerializeField]
        private RectTransform fireRectTransform;

        #endregion

        #region Events

        /// <summary>
        /// Raised with this view just before OnOKClick destroys the view's GameObject.
        /// </summary>
        public event CloseButtonClickEventHandler<FighterUnlockView> Close;

        public delegate void AnimEventHandler();
        public event AnimEventHandler VictoryAnimationComplete;
        public event AnimEventHandler PlayVictoryAnimation;

        #endregion

        #region Types

        /// <summary>
        /// Carries the fighter being unlocked; Initialize copies it into unlockedFighterSM.
        /// </summary>
        public class Data
        {
            #region Constructors
            public Data(SMFighterClass unlockedFighterSM)
            {
                UnlockedFighterSM = unlockedFighterSM;
            }
            #endregion
            #region Public Properties
            public SMFighterClass UnlockedFighterSM { get; private set; }
            #endregion
        }

        /// <summary>
        /// Creates the view and makes it the active view of the container injected under
        /// "UpperLayer"; Build goes through the same Create path for IViewFactory callers.
        /// </summary>
        public class Factory : GameObjectFactory<FighterUnlockView>, IViewFactory
        {
            [Inject("UpperLayer")]
            private IViewContainer parent;

            public override FighterUnlockView Create()
            {
                var view = base.Create();
                parent.SetActiveView(view);

                return view;
            }

            public IView Build()
            {
                return Create();
            }
        }
        #endregion

        #region Private Properties
        private SMFighterClass unlockedFighterSM;
        #endregion

        #region Constants

        /// <summary>
        /// These are frame counts, so real time depends on frame rate: at 60 fps, 120 frames is
        /// about two seconds.
        /// </summary>
        const int TEXT_APPEAR_DELAY = 120; //in frames
        const int VICTORY_ANIM_COMPLETE_DELAY = 140; //in frames

        #endregion

        #region Private fields

        /// <summary>
        /// Shared by both timed phases of Update; it is reset to zero when the first phase ends, so
        /// the second phase counts from zero.
        /// </summary>
        private int delayCounter;
        bool textAppearComplete;
        bool victoryAnimComplete;
        RectTransform titleRectTransform;

        #endregion //Private fields

        public override ViewType ViewType
        {
            get { return ViewType.FighterUnlockView; }
        }

        #region Public methods

        /// <summary>
        /// Resets the counter and both phase flags, so calling it again restarts the sequence. It
        /// also caches titleRectTransform, which ShowFighterUnlockTitle needs.
        /// </summary>
        public void Initialize(Data data)
        {
            textAppearComplete = false;
            victoryAnimComplete = false;
            delayCounter = 0;

            unlockedFighterSM = data.UnlockedFighterSM;

            fighterUnlockTitle.SetLocale("fighter_unlocked_title");            
            fighterNameText.SetLocale(unlockedFighterSM.Name.Id);
            fighterNameText.gameObject.SetActive(false);
            lockedPortrait.sprite = AssetManager.GetUnityAsset<UnityEngine.Sprite>(unlockedFighterSM.PortraitLockedAsset.Id);
            unlockedPortrait.sprite = AssetManager.GetUnityAsset<UnityEngine.Sprite>(unlockedFighterSM.PortraitAsset.Id);
            // Starts the portrait offset to the left; StartCardReveal tweens it back to the origin
            // over half a second.
            fighterPortraitContainer.anchoredPosition = new Vector2(-667, 0);
            burstEffect.SetActive(false);
            lockedGO.SetActive(true);
            fighterPortrait.SetActive(true);
            
            okButtonText.SetLocale("ok");

            fireRectTransform.gameObject.SetActive(true);
            rewardCardInfo.Init(true);
            rewardCardInfo.DataReady();

            // The title, blocker and OK button stay hidden until later steps turn them on.
            fighterUnlockTitle.gameObject.SetActive(false);
            blocker.SetActive(false);
            okButton.gameObject.SetActive(false);

            AddRewardedCards();

            titleRectTransform = fighterUnlockTitle.rectTransform;
        }

        void ShowFighterUnlockTitle()
        {
            lockedGO.SetActive(false);
            fighterUnlockTitle.gameObject.SetActive(true);
            fighterNameText.gameObject.SetActive(true);
            GoTweenFlow flow = new GoTweenFlow();

            // One config drives both tweens: a ping-pong over two iterations scales to 2 and back.
            // Both tweens are inserted at time zero, so the title and the portrait pulse together.
            GoTweenConfig confg = new GoTweenConfig();
            confg.loopType = GoLoopType.PingPong;
            confg.scale(2, false);
            confg.setIterations(2);
            GoTween flashFighterName = Go.to(titleRectTransform.transform, 0.100f, confg);
            GoTween flashFighter = Go.to(fighterPortrait.transform, 0.100f, confg);
            flow.insert(0,flashFighterName);
            flow.insert(0, flashFighter);
            flow.play();

            burstEffect.SetActive(true);

            // Skipped when no listener is subscribed.
            if (PlayVictoryAnimation != null)
            {
                PlayVictoryAnimation();
            }

        }

        public void StartCardReveal()
        {
            var moveToCenter = fighterPortraitContainer.anchoredPositionTo(0.5f, Vector2.zero);
            moveToCenter.easeType = GoEaseType.ExpoIn;
            moveToCenter.play();
            rewardCardInfo.StartCardReveal();

            blocker.SetActive(true);
        }

        private void AddRewardedCards()
        {
            SMTactic[] backendTactics = unlockedFighterSM.UnlockTactics;
            // Sorted by ascending rarity value. OrderBy is stable, so tactics with equal rarity
            // keep their backend order.
            List<SMTactic> tactics = backendTactics.OrderBy(t => t.Rarity.Rarity).ToList();

            foreach (var tactic in tactics)
            {
                AddTacticCard(tactic);
            }
        }

        private void AddTacticCard(SMTactic smTactic)
        {
            // The localized tactic name is used as the card title and is also inserted into the
            // status label. The second text is the localized rarity name and the default card
            // label joined by a space.
            rewardCardInfo.AddCard(
                smTactic.Icon.Id,
                CapsuleRewardCardInfo.CardType.Tactic,
                LocalisationManager.GetLocale(smTactic.Name.Id),
                string.Format("{0} {1}", LocalisationManager.GetLocale(smTactic.Rarity.Name.Id), LocalisationManager.GetLocale("default_card_label")),
                LocalisationManager.GetFormattedLocale("tactic_status_label", LocalisationManager.GetLocale(smTactic.Name.Id)), true, 0, 0, 0, 2, smTactic.Rarity.Rarity);
        }

        void OnAllCardsRevealed()
        {
            okButton.gameObject.SetActive(true);
        }

        public void OnOKClick()
        {
            // If TryTransition returns false, the view raises Close and destroys itself; otherwise
            // the click only advances the card view.
            var noMoreCards = !rewardCardInfo.TryTransition();

            if (noMoreCards)
            {
                Close?.Invoke(this);
                Destroy(gameObject);
            }
        }



        #endregion //Public methods


        public void Update()
        {
            if(!textAppearComplete)
            {
                // The check uses >, so the counter climbs to 121 before the switch happens on the
                // following frame.
                if (delayCounter > TEXT_APPEAR_DELAY)
                {
                    textAppearComplete = true;
                    delayCounter = 0;
                    fireRectTransform.gameObject.SetActive(false);
                    ShowFighterUnlockTitle();
                    
                }
                else
                {
                    delayCounter++;
                    // Fill is computed after the increment. A counter of 1 gives 119/120, 60 gives
                    // 0.5, and 120 gives 0, so the image drains to empty.
                    float fill = (float)(TEXT_APPEAR_DELAY - delayCounter) / (float)TEXT_APPEAR_DELAY;
                    lockedGO.GetComponent<Image>().fillAmount = fill;
                    // Places the fire at height × fill, so it tracks the top edge of the shrinking
                    // locked image.
                    fireRectTransform.anchoredPosition = new Vector3(0, lockedGO.GetComponent<RectTransform>().rect.height * fill, 0);
                }
            }
            else if(!victoryAnimComplete)
            {
                // Setting victoryAnimComplete first means the event is raised only once per
                // Initialize.
                if (delayCounter > VICTORY_ANIM_COMPLETE_DELAY)
                {
                    victoryAnimComplete = true;
                    VictoryAnimationComplete?.Invoke();
                }
                else
                {
                    delayCounter++;
                }
            }
            else if(!okButton.gameObject.activeSelf)
            {
                // Polled every frame until the button is active; after that this branch stops
                // querying LastCardRevealed.
                okButton.gameObject.SetActive(rewardCardInfo.LastCardRevealed());
            }


        }

    }
}
