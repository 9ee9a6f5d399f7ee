/*
 * A Unity view for the user bar. It shows the user name and rank, the fighter level and XP, two
 * currency panels and a settings button, and turns each button click into an event raised with
 * itself as sender. What is visible is set either by the direct setters or by UpdateContent, which
 * reads a UserInfoHideFlags mask. FadeOut and DipFade tween the CanvasGroup alpha with Go tweens
 * and apply that mask before or during the fade. The single alphaTween field holds the running
 * tween, so each new fade, and OnDestroy, destroys the previous one first. ShowCurrencyAnim spawns
 * a CurrencyAddAnim aimed at the matching panel and, for XP, relays its level-up event through
 * FighterLevelUp.
 */
using Pellabex.Extensions;
using Pellabex.Quaneno.Controller;
using Pellabex.UI;
using UnityEngine;
using Zenject;

namespace Pellabex.Quaneno
{
    public delegate void LeaderboardSelectedEventHandler(UserBarView sender);

    public delegate void UserInfoSelectedEventHandler(UserBarView sender);

    public delegate void AddSoftCurrencySelectedEventHandler(UserBarView sender);

    public delegate void AddHardCurrencySelectedEventHandler(UserBarView sender);

    public delegate void SettingsSelectedEventHandler(UserBarView sender);

    public class UserBarView : ViewBase
    {
        /// <summary>
        /// Lets callers that only know IViewFactory build this view and receive it as an IView.
        /// </summary>
        public class Factory : GameObjectFactory<UserBarView>, IViewFactory
        {
            public IView Build()
            {
                return Create();
            }
        }

        public event LeaderboardSelectedEventHandler           LeaderboardSelected;
        public event UserInfoSelectedEventHandler              UserInfoSelected;
        public event AddSoftCurrencySelectedEventHandler       AddSoftCurrencySelected;
        public event AddHardCurrencySelectedEventHandler       AddHardCurrencySelected;
        public event SettingsSelectedEventHandler              SettingsSelected;
        public delegate void FighterLevelUpEventHandler(int prevXp, int newXp, int prevLevel, int nextLevel);
        public event FighterLevelUpEventHandler FighterLevelUp;

        [SerializeField]
        private UserInfoPanel       userInfoPanel;

        [SerializeField]
        private FighterLevelBar     fighterLevelBar;

        [SerializeField]
        private CurrencyPanel       softCurrencyPanel;

        [SerializeField]
        private CurrencyPanel       hardCurrencyPanel;

        [SerializeField]
        private CurrencyAddAnim     currencyAddAnim;

        [SerializeField]
        private GameObject          settingsButton;

        [SerializeField]
        private GameObject          userInfoContainer;

        /// <summary>
        /// Fetched in Awake, so the GameObject needs a CanvasGroup; every fade and
        /// SetAllButtonsInteractable go through it.
        /// </summary>
        private CanvasGroup canvasGroup;
        /// <summary>
        /// The one running alpha tween or chain; any new fade or OnDestroy destroys it before
        /// replacing it, so two fades never fight over alpha.
        /// </summary>
        private AbstractGoTween     alphaTween;

        /// <summary>
        /// Length of FadeOut and of DipFade's plain fade-in; the two halves of a dip use 0.25
        /// seconds each instead.
        /// </summary>
        private const float Duration = 0.5f;
        /// <summary>
        /// DipFade treats alpha below this as already hidden, and dips to exactly this value when
        /// the flags have not changed.
        /// </summary>
        private const float PartialFadeAlpha = 0.1f;

        /// <summary>
        /// Mask applied last by UpdateContent; DipFade compares the new mask against it to choose
        /// how deep to dip.
        /// </summary>
        private Controller.UserInfoHideFlags  userInfoHideFlags  = 0;

        /// <summary>
        /// Offsets used when RepositionedBar is set; without it the container gets left 0 and right
        /// NORMAL_RIGHT.
        /// </summary>
        private const float REDUCED_LEFT   = -75f;
        private const float REDUCED_RIGHT = - 635f;
        private const float NORMAL_RIGHT  = - 60f;

        private bool leaderboardButtonEnabled = true;

        public override ViewType ViewType
        {
            get
            {
                return ViewType.UserBar;
            }
        }

        public Vector3 CurrencyStartPosition
        {
            get; private set;
        }

        /// <summary>
        /// Shares the currency panels with SetCurrencyBarsVisibility and UpdateContent, so
        /// whichever call runs last decides their state.
        /// </summary>
        public void SetUserInfoVisibility(bool visible)
        {
            userInfoContainer.gameObject.SetActive(visible);
            softCurrencyPanel.gameObject.SetActive(visible);
            hardCurrencyPanel.gameObject.SetActive(visible);
        }

        public void SetAddButtonsVisibility(bool visible)
        {
            softCurrencyPanel.SetAddButtonVisibility(visible);
            hardCurrencyPanel.SetAddButtonVisibility(visible);
        }

        public void SetCurrencyBarsVisibility(bool visible)
        {
            softCurrencyPanel.gameObject.SetActive(visible);
            hardCurrencyPanel.gameObject.SetActive(visible);
        }

        public void SetSettingsButtonVisibility(bool visible)
        {
            settingsButton.gameObject.SetActive(visible);
        }

        /// <summary>
        /// The flag is kept here as well because OnLeaderboardClick checks it before raising
        /// LeaderboardSelected.
        /// </summary>
        public void EnableLeaderboardButton(bool isEnabled)
        {
            this.leaderboardButtonEnabled = isEnabled;
            userInfoPanel.EnableLeaderboardButton(isEnabled);
        }

        void Awake()
        {
            this.canvasGroup = this.GetComponent<CanvasGroup>();
        }

        protected override void OnDestroy()
        {
            if (alphaTween != null)
            {
                alphaTween.destroy();
            }

            base.OnDestroy();
        }

        /// <summary>
        /// Raises the event only when the button is enabled and there is at least one subscriber.
        /// </summary>
        public void OnLeaderboardClick()
        {
            if(this.leaderboardButtonEnabled && LeaderboardSelected != null)
            {
                LeaderboardSelected(this);
            }
        }

        public void OnUserInfoClick()
        {
            if (UserInfoSelected != null)
            {
                UserInfoSelected(this);
            }
        }

        public void OnAddSoftCurrencyClick()
        {
            if (AddSoftCurrencySelected != null)
            {
                AddSoftCurrencySelected(this);
            }
        }

        public void OnAddHardCurrencyClick()
        {
            if (AddHardCurrencySelected != null)
            {
                AddHardCurrencySelected(this);
            }
        }

        public void OnSettingsClick()
        {
            if (SettingsSelected != null)
            {
                SettingsSelected(this);
            }
        }

        /// <summary>
        /// Picks the target from currencyType: "gold" is the soft panel and "gems" the hard panel,
        /// and any other string is handled as XP, which also drives the level bar's slider. Each
        /// call creates a fresh animation instance and hands this transform to Init.
        /// </summary>
        public void ShowCurrencyAnim(int oldAmount, int newAmount, string currencyType, Vector3 startPosition)
        {
            CurrencyAddAnim currencyAnim = Object.Instantiate(currencyAddAnim);

            TMPro.TextMeshProUGUI textMesh;
            UnityEngine.UI.Slider slider;
            Vector3 endPosition;

            switch (currencyType)
            {
                case "gold":
                    textMesh = softCurrencyPanel.GetAmountText();
                    endPosition = softCurrencyPanel.GetCurrencyIcon().transform.position;
                    slider = null;
                    break;

                case "gems":
                    textMesh = hardCurrencyPanel.GetAmountText();
                    endPosition = hardCurrencyPanel.GetCurrencyIcon().transform.position;
                    slider = null;
                    break;

                default: //xp
                    textMesh = fighterLevelBar.GetAmountText();
                    endPosition = fighterLevelBar.GetLevelIcon().transform.position;
                    slider = fighterLevelBar.GetSlider();
                    // Only XP animations are subscribed, so FighterLevelUp can fire only from XP
                    // animations.
                    currencyAnim.FighterLevelUp += CurrencyAddAnim_OnFighterLevelUp;
                    break;
            }

            currencyAnim.Init(transform, oldAmount, newAmount, startPosition, endPosition, currencyType, textMesh, slider);
        }

        /// <summary>
        /// Passes the animation's level-up values on unchanged to FighterLevelUp subscribers.
        /// </summary>
        public void CurrencyAddAnim_OnFighterLevelUp(int prevXp, int newXp, int prevLevel, int newLevel)
        {
			if (FighterLevelUp != null)
            {
				FighterLevelUp(prevXp, newXp, prevLevel, newLevel);
            }
        }

        public void SetHardCurrency(int hardCurrency)
        {
            this.hardCurrencyPanel.SetAmount(hardCurrency);
        }

        public void SetSoftCurrency(int softCurrency)
        {
            this.softCurrencyPanel.SetAmount(softCurrency);
        }

        public void SetFighterLevel(int level)
        {
            this.fighterLevelBar.SetFighterLevel(level);
        }

        public void SetFighterXP(int xp, int nextLevelXp)
        {
            this.fighterLevelBar.SetFighterXP(xp, nextLevelXp);
        }

        public void SetUsername(string userName)
        {
            this.userInfoPanel.SetUserName(userName);
        }

        /// <summary>
        /// Re-reads the name from Global.User instead of taking it as an argument.
        /// </summary>
        public void UpdateUsername()
        {
            SetUsername(Global.User.Name);
        }

        public void SetUserRank(string rankId, int rankPoints)
        {
            this.userInfoPanel.SetRankInfo(rankId, rankPoints);
        }

        public void HideRank()
        {
            this.userInfoPanel.HideRank();
        }

        public void ShowRank()
        {
            this.userInfoPanel.ShowRank();
        }

        /// <summary>
        /// Applies the mask at once and then fades to the given alpha over 0.5 seconds with
        /// QuintOut.
        /// </summary>
        public void FadeOut(float alpha, UserInfoHideFlags userInfoHideFlags)
        {
            if (alphaTween != null)
            {
                alphaTween.destroy();
            }

            UpdateContent(userInfoHideFlags);

            GoTween fadeTween = canvasGroup.alphaTo(Duration, alpha);
            fadeTween.easeType = GoEaseType.QuintOut;
            alphaTween = fadeTween;

            // Must follow UpdateContent, which turns input back on; with the order swapped the
            // faded bar would stay clickable.
            SetAllButtonsInteractable(false);
        }

        /// <summary>
        /// Swaps content behind a short dip instead of a full fade. Input is left enabled, because
        /// UpdateContent turns it on.
        /// </summary>
        public void DipFade(UserInfoHideFlags userInfoHideFlags)
        {
            if (alphaTween != null)
            {
                alphaTween.destroy();
            }

            // When the bar is nearly invisible there is nothing to hide, so the mask is applied
            // immediately and alpha rises to 1 over 0.5 seconds.
            if (canvasGroup.alpha < PartialFadeAlpha)
            {
                UpdateContent(userInfoHideFlags);

                GoTween fadeTween = canvasGroup.alphaTo(Duration, 1);
                fadeTween.easeType = GoEaseType.QuintOut;
                alphaTween = fadeTween;
            }
            else
            {
                GoTweenChain chain = new GoTweenChain();
                // Stored before play so that a following fade call can destroy the whole chain.
                alphaTween = chain;

                // A changed mask dips to 0 so the swap is never seen; an unchanged one dips only
                // to 0.1. For example, with both old and new masks set to Settings, alpha goes to
                // 0.1 in 0.25 seconds, then back to 1 in 0.25 seconds.
                GoTween fadeOutTween = canvasGroup.alphaTo(0.25f, userInfoHideFlags != this.userInfoHideFlags ? 0 : PartialFadeAlpha);
                fadeOutTween.setOnCompleteHandler((AbstractGoTween t) =>
                {
                    // Runs at the bottom of the dip, between the two halves, so elements appear or
                    // vanish while alpha is lowest.
                    this.UpdateContent(userInfoHideFlags);
                });
                fadeOutTween.easeType = GoEaseType.QuintOut;

                GoTween fadeInTween = canvasGroup.alphaTo(0.25f, 1);
                fadeInTween.easeType = GoEaseType.QuintIn;

                chain.append(fadeOutTween);
                chain.append(fadeInTween);

                chain.play();
            }
        }

        /// <summary>
        /// Each set bit in the mask hides its element and each clear bit shows it; a mask of 0
        /// shows everything at normal layout.
        /// </summary>
        public void UpdateContent(UserInfoHideFlags userInfoHideFlags)
        {
            this.userInfoHideFlags = userInfoHideFlags;

            // Re-enables input, undoing an earlier FadeOut whenever content is reapplied.
            SetAllButtonsInteractable(true);

            fighterLevelBar.gameObject.SetActive((userInfoHideFlags & UserInfoHideFlags.FighterLevel) == 0);
            softCurrencyPanel.gameObject.SetActive((userInfoHideFlags & UserInfoHideFlags.SoftCurrency) == 0);
            hardCurrencyPanel.gameObject.SetActive((userInfoHideFlags & UserInfoHideFlags.HardCurrency) == 0);
            settingsButton.gameObject.SetActive((userInfoHideFlags & UserInfoHideFlags.Settings) == 0);

            if ((userInfoHideFlags & UserInfoHideFlags.ReducedBar) == 0)
            {
                fighterLevelBar.SetNormalBar();
            }
            else
            {
                fighterLevelBar.SetReducedBar();
            }

            // RepositionedBar overrides the currency bits and hides both panels even if their own
            // bits are clear.
            if ((userInfoHideFlags & UserInfoHideFlags.RepositionedBar) == 0)
            {
                SetUserInfoContainerSize(0, NORMAL_RIGHT);
            }
            else
            {
                SetUserInfoContainerSize(REDUCED_LEFT, REDUCED_RIGHT);
                softCurrencyPanel.gameObject. SetActive(false);
                hardCurrencyPanel.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Only the horizontal offsets change; a negative right offset pulls the right edge in, so
        /// the repositioned layout (-75, -635) narrows the container on both sides.
        /// </summary>
        public void SetUserInfoContainerSize(float left, float right)
        {
            RectTransform userInfoRectTransform = userInfoContainer.GetComponent<RectTransform>();
            userInfoRectTransform.offsetMin = new Vector2(left, 0);
            userInfoRectTransform.offsetMax = new Vector2(right, 0);
        }

        /// <summary>
        /// Both properties are set together: blocksRaycasts stops clicks from reaching the bar's
        /// children, and interactable disables its selectable controls.
        /// </summary>
        public void SetAllButtonsInteractable(bool isInteractable)
        {
            canvasGroup.blocksRaycasts = isInteractable;
            canvasGroup.interactable = isInteractable;
        }
    }
}
