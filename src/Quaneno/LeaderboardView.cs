/*
 * Drives a leaderboard panel that switches between a rank-progression list and a leaderboard list,
 * each filled through a pooled vertical layout group. It also shows a preview of the user's next
 * rank and can pin an entry for the current user. Initialise must run first: it localises the
 * labels, builds two looping pulse tweens for the arrow images, and subscribes to the main
 * category tab group and both sub-tab groups. Tab changes are passed outward as events and are not
 * acted on here, though a category change first resets the sub-tabs, the next-rank panel and the
 * pinned entry. AddEntries chooses which layout group is current, and the scrolling, refresh and
 * clear methods all act on that last choice.
 */
using System.Collections.Generic;
using Pellabex.Assets;
using Pellabex.Extensions;
using Pellabex.Quaneno.Controller;
using Pellabex.Quaneno.Model;
using Pellabex.Quaneno.Net;
using Pellabex.UI;
using Pellabex.Utils;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

namespace Pellabex.Quaneno
{
    public class LeaderboardView : ViewBase
    {
        public override ViewType ViewType
        {
            get
            {
                return ViewType.LeaderboardPanel;
            }
        }

        [SerializeField] private GameObject rankProgressionGO;
        [SerializeField] private GameObject leaderboardGO;
        [SerializeField] private RectTransform rankProgressionEntryContainer;
        [SerializeField] private RectTransform leaderboardEntryContainer;
        [SerializeField] private LoadingSpinnerView loadingSpinnerView;
        [SerializeField] private ScrollRect progressionScrollRect;
        [SerializeField] private RadioButtonGroup rankSubTabs;
        [SerializeField] private RadioButtonGroup topUsersSubTabs;
        [SerializeField] private TextMeshProUGUI yourRankText;
        [SerializeField] private TextMeshProUGUI progressionText;
        [SerializeField] private TextMeshProUGUI leagueText;
        [SerializeField] private TextMeshProUGUI playerButtonText;
        [SerializeField] private TextMeshProUGUI guildButtonText;
        [SerializeField] private TextMeshProUGUI hallOfFameButtonText;
        [SerializeField] private GameObject nextRankPanel;
        [SerializeField] private Image arrow0;
        [SerializeField] private Image arrow1;
        [SerializeField] private TextMeshProUGUI unlocksText;
        [SerializeField] private Image nextRankIcon;
        [SerializeField] private TextMeshProUGUI nextRankNumber;
        [SerializeField] private TextMeshProUGUI amountUnlocksNumber;
        [SerializeField] private MenuRankStarsView rankStarPanel;
        [SerializeField] private Image yourRankIcon;
        [SerializeField] private TextMeshProUGUI rankNumber;
        [SerializeField] private LeaderboardEntry userLeaderboardEntry;
        [SerializeField] private Button closeButton;
        [SerializeField] private RadioButtonGroup radioButtonGroup;

        /// <summary>
        /// Null until AddEntries first runs. ClearEntries checks for null, but Refresh,
        /// SnapToUserEntry and ScrollToRankEntry use it directly, so they need AddEntries to have
        /// been called.
        /// </summary>
        private VerticalPooledLayoutGroup layoutGroup;
        /// <summary>
        /// Holds the rank one number below the user's own, which counts as the next rank.
        /// SetRankIcon sets it only when the user's rank is above 1 and leaves it unchanged
        /// otherwise. OnNextRankPanelClick reads it.
        /// </summary>
        private SMRank nextRankSM;

        public event CloseButtonClickEventHandler<LeaderboardView> CloseButtonClick;
        public event LeaderBoardCategoryChangeEventHandler OnLeaderBoardCategoryChange;
        public event LeaderBoardCategoryChangeEventHandler OnSubTabChange;
        public event GoToNextRankEventHandler OnGoToNextRank;

        public delegate void GoToNextRankEventHandler(int nextRank);

        /// <summary>
        /// Both tweens are created in Initialise and started by EnableNextRankPanel(true). Hiding
        /// the panel leaves them as they are.
        /// </summary>
        private GoTween alphaTween0;
        private GoTween alphaTween1;

        public override void Initialise()
        {
            yourRankText.SetLocale("your_rank", false);
            progressionText.SetLocale("progression_label", false);
            leagueText.SetLocale("league_label", false);
            playerButtonText.SetLocale("leaderboard_player_title", false);
            guildButtonText.SetLocale("leaderboard_guild_title", false);
            hallOfFameButtonText.SetLocale("leaderboard_hof_title", false);

            // Each tween fades the arrow's colour to white over one second and loops forever (-1
            // iterations) back and forth. It runs independently of Time.timeScale.
            Color tColor = Color.white;
            var tConfig = new GoTweenConfig();
            tConfig.colorProp("color", tColor);
            tConfig.setUpdateType(GoUpdateType.TimeScaleIndependentUpdate);
            tConfig.setEaseType(GoEaseType.QuadInOut);
            tConfig.setDelay(0.25f);
            tConfig.setIterations(-1, GoLoopType.PingPong);
            var tConfig1 = new GoTweenConfig();
            tConfig1.colorProp("color", tColor);
            tConfig1.setUpdateType(GoUpdateType.TimeScaleIndependentUpdate);
            tConfig1.setEaseType(GoEaseType.QuadInOut);
            // The two delays differ by 0.2 seconds, so the second arrow pulses slightly behind the
            // first.
            tConfig1.setDelay(0.45f);
            tConfig1.setIterations(-1, GoLoopType.PingPong);
            alphaTween0 = Go.to(arrow0, 1.0f, tConfig);
            alphaTween1 = Go.to(arrow1, 1.0f, tConfig1);

            // Both sub-tab groups feed the same handler, so OnSubTabChange listeners receive only
            // an index and cannot tell which group raised it.
            rankSubTabs.RadioButtonGroupChanged += OnSubTabChanged;
            rankSubTabs.EnableAll();
            rankSubTabs.SetActiveButton(0);

            topUsersSubTabs.RadioButtonGroupChanged += OnSubTabChanged;
            topUsersSubTabs.EnableAll();

            radioButtonGroup.RadioButtonGroupChanged += RadioButtonGroupRadioButtonGroupChanged;
            radioButtonGroup.EnableAll();

            // The next-rank panel and the rank sub-tabs start hidden. Visibility of the top-users
            // sub-tabs is left as set in the scene.
            EnableNextRankPanel(false);
            EnableRankSubTabs(false);
        }

        /// <summary>
        /// Shows or hides the panel, and starts both arrow tweens only when showing it.
        /// </summary>
        public void EnableNextRankPanel(bool isEnabled)
        {
            if (isEnabled)
            {
                alphaTween0.play();
                alphaTween1.play();
            }
            nextRankPanel.SetActive(isEnabled);
        }

        /// <summary>
        /// Rank numbers count downward, so the next rank is Rank - 1 and rank 1 has none. For
        /// example, a user at rank 5 looks up the SMRank with Rank 4 and shows its icon and number.
        /// If three selectable tactics have UnlockRank 4, the method shows "x3".
        /// </summary>
        public void SetRankIcon()
        {
            var tSM = Global.User.Fighter.GetRankSM();
            yourRankIcon.sprite = AssetManager.GetUnityAsset<Sprite>(tSM.IconSmall.Id);
            rankNumber.text = tSM.Rank.ToString();

            //Handle the stars and next rank        
            HandleRankStars(tSM);

            if (tSM.Rank > 1)
            {
                nextRankSM = (SMRank)StaticModelManager.GetStaticModelObjectByProperty("Pellabex.Quaneno.SMRank", "Rank", tSM.Rank - 1);
                nextRankIcon.sprite = AssetManager.GetUnityAsset<Sprite>(nextRankSM.IconSmall.Id);
                nextRankNumber.text = nextRankSM.Rank.ToString();
                unlocksText.SetLocale(nextRankSM.Name.Id, true);

                var tAmount = 0;
                var tTacticsSM = StaticModelManager.GetStaticModel<SMTactic>();
                foreach (var tTactic in tTacticsSM.Values)
                {
                    if (tTactic.Selectable && tTactic.UnlockRank == nextRankSM.Rank)
                    {
                        tAmount++;
                    }
                }
                amountUnlocksNumber.text = "x" + tAmount;
                // Shows the panel directly rather than through EnableNextRankPanel, so the arrow
                // tweens are not started here.
                nextRankPanel.SetActive(true);
            }
            else
            {
                nextRankPanel.SetActive(false);
            }
        }

        /// <summary>
        /// The star panel gets the points span between the current rank and the next, plus how far
        /// the user is into it. For example, current Points 100, next Points 160 and user
        /// RankPoints 130 give a gap of 60 and progress of 30. The stars are hidden at rank 1.
        /// </summary>
        private void HandleRankStars(SMRank smRank)
        {
            if (smRank.Rank != 1)
            {
                var tNextRank = (SMRank)StaticModelManager.GetStaticModelObjectByProperty("Pellabex.Quaneno.SMRank", "Rank", smRank.Rank - 1);
                int tGap = tNextRank.Points - smRank.Points;
                var tProgress = Global.User.Fighter.RankPoints - smRank.Points;

                rankStarPanel.gameObject.SetActive(true);
                rankStarPanel.Initialize(tGap, tProgress);
            }
            else
            {
                rankStarPanel.gameObject.SetActive(false);
            }
        }

        public void OnNextRankPanelClick()
        {
            // Does nothing with no subscriber or before SetRankIcon has found a next rank.
            if (OnGoToNextRank != null && nextRankSM != null)
                OnGoToNextRank(nextRankSM.Rank);
        }

        public void EnableTopUsersSubTabs(bool enableTabs)
        {
            topUsersSubTabs.gameObject.SetActive(enableTabs);
        }

        public void EnableRankSubTabs(bool enableTabs)
        {
            rankSubTabs.gameObject.SetActive(enableTabs);
        }

        /// <summary>
        /// With executeCallback false, the highlighted tab changes without running the group's
        /// change handler. The same holds for the two sub-tab setters below.
        /// </summary>
        public void SetTab(int index, bool executeCallback = true)
        {
            radioButtonGroup.SetActiveButton(index, executeCallback);
        }

        public void SetRankSubTab(int index, bool executeCallback = true)
        {
            rankSubTabs.SetActiveButton(index, executeCallback);
        }

        public void SetUsersSubTab(int index, bool executeCallback = true)
        {
            topUsersSubTabs.SetActiveButton(index, executeCallback);
        }

        /// <summary>
        /// Shared by both sub-tab groups. It only forwards the index.
        /// </summary>
        private void OnSubTabChanged(int index)
        {
            if (OnSubTabChange != null)
            {
                OnSubTabChange(index);
            }
        }

        /// <summary>
        /// Before forwarding the category, this handler hides the next-rank panel, both sub-tab
        /// groups and the pinned user entry. It also silently resets both sub-tabs to 0, so no
        /// OnSubTabChange fires during the reset. Listeners must re-enable whatever the new
        /// category needs.
        /// </summary>
        private void RadioButtonGroupRadioButtonGroupChanged(int index)
        {
            EnableNextRankPanel(false);
            EnableRankSubTabs(false);
            EnableTopUsersSubTabs(false);

            SetRankSubTab(0, false);
            SetUsersSubTab(0, false);

            userLeaderboardEntry.gameObject.SetActive(false);

            if (OnLeaderBoardCategoryChange != null)
            {
                OnLeaderBoardCategoryChange(index);
            }
        }

        public void ShowLoadingSpinner()
        {
            loadingSpinnerView.gameObject.SetActive(true);
        }

        public void HideLoadingSpinner()
        {
            loadingSpinnerView.gameObject.SetActive(false);
        }

        public void ClearEntries()
        {
            if (layoutGroup != null)
            {
                layoutGroup.ClearEntries();
            }
        }

        /// <summary>
        /// Disable and Enable switch the close button and all three tab groups together.
        /// </summary>
        public void Disable()
        {
            closeButton.interactable = false;
            radioButtonGroup.DisableAll();
            rankSubTabs.DisableAll();
            topUsersSubTabs.DisableAll();
        }

        public void Enable()
        {
            closeButton.interactable = true;
            radioButtonGroup.EnableAll();
            rankSubTabs.EnableAll();
            topUsersSubTabs.EnableAll();
        }

        /// <summary>
        /// RankProgression uses the progression container and every other category uses the
        /// leaderboard container. Only the matching root object is active, and the chosen
        /// container's layout group becomes the current one for later calls.
        /// </summary>
        public void AddEntries(List<object> entries, LeaderboardCategory leaderboardCategory)
        {
            if (leaderboardCategory == LeaderboardCategory.RankProgression)
            {
                rankProgressionGO.SetActive(true);
                leaderboardGO.SetActive(false);
                layoutGroup = rankProgressionEntryContainer.GetComponent<VerticalPooledLayoutGroup>();
            }
            else
            {
                rankProgressionGO.gameObject.SetActive(false);
                leaderboardGO.gameObject.SetActive(true);
                layoutGroup = leaderboardEntryContainer.GetComponent<VerticalPooledLayoutGroup>();
            }

            layoutGroup.SetEntryData(entries);
        }

        public void SnapToUserEntry(int userIndex)
        {
            layoutGroup.JumpToIndex(userIndex);
        }

        /// <summary>
        /// Always animates progressionScrollRect, whatever layout group is current, so it fits only
        /// after RankProgression entries were added. The entry's Y position from the layout group
        /// is passed as a normalised vertical position.
        /// </summary>
        public void ScrollToRankEntry(int entryIndex, float seconds)
        {
            progressionScrollRect.AnimateVerticalNormalisedPosition(layoutGroup.GetYPositionOfEntry(entryIndex), seconds);
        }

        /// <summary>
        /// Any index other than -1 hides the pinned entry, even in Global or Region. So does any
        /// other category.
        /// </summary>
        public void HandleUserEntry(int userIndex, LeaderboardCategory categoryIndex)
        {
            //If the user index is -1 and the category is global or regional
            if (userIndex == -1 && (categoryIndex == LeaderboardCategory.Global || categoryIndex == LeaderboardCategory.Region))
            {
                //Create an entry with the user info
                PopulateUserEntry();
            }
            else
            {
                //Else, do not show the user entry
                userLeaderboardEntry.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Builds the pinned entry from Global.User. Guild name and badge fields are filled only
        /// when the user has a guild and otherwise keep their defaults.
        /// </summary>
        private void PopulateUserEntry()
        {
            var tUser = Global.User;
            var tUserData = new LeaderboardUserData
            {
                id = tUser.Id,
                name = tUser.Name,
                elo = tUser.Fighter.Elo,
                rank = tUser.Fighter.Rank,
                victories = tUser.Fighter.Victories,
                loses = tUser.Fighter.Loses,
                draws = tUser.Fighter.Draws
            };

            if (tUser.Guild != null)
            {
                tUserData.guildName = tUser.Guild.name;
                tUserData.badgeBackground = tUser.Guild.badgeBackground;
                tUserData.badgeBackgroundDye0 = tUser.Guild.badgeBackgroundDye0;
                tUserData.badgeBackgroundDye1 = tUser.Guild.badgeBackgroundDye1;
                tUserData.badgeForeground = tUser.Guild.badgeForeground;
                tUserData.badgeForegroundDye = tUser.Guild.badgeForegroundDye;
            }

            var tEntryData = new LeaderboardEntryData(-1, -1, tUserData);

            userLeaderboardEntry.Populate(tEntryData);
            userLeaderboardEntry.gameObject.SetActive(true);
        }

        public void OnCloseClick()
        {
            if (CloseButtonClick != null)
            {
                CloseButtonClick(this);
            }
        }

        /// <summary>
        /// Hides the pinned entry as well. Show does not restore it, so HandleUserEntry must run
        /// again after reopening.
        /// </summary>
        public void Close()
        {
            userLeaderboardEntry.gameObject.SetActive(false);
            gameObject.SetActive(false);
        }

        public void Show()
        {
            gameObject.SetActive(true);
        }

        /// <summary>
        /// Re-renders the entries of the current layout group. That group must already have been
        /// set by AddEntries.
        /// </summary>
        public void Refresh()
        {
            layoutGroup.RefreshEntries();
        }

        #region VIEW FACTORY
        /// <summary>
        /// Creates the view through the base factory, then makes it the active view of the
        /// container injected as "PopupLayer". Build exposes the same path through IViewFactory.
        /// </summary>
        public class Factory : GameObjectFactory<LeaderboardView>, IViewFactory
        {
            [Inject("PopupLayer")]
            IViewContainer parent;

            public override LeaderboardView Create()
            {
                var tNew = base.Create();
                parent.SetActiveView(tNew);
                return tNew;
            }

            public IView Build()
            {
                return this.Create();
            }
        }
        #endregion
    }
}
