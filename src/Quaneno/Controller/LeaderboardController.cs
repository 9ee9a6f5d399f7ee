/*
 * Drives a leaderboard panel whose tables either come from server replies or, for rank
 * progression, are built locally from static rank and tactic models. Initialise loads and sorts
 * the static data and wires the view's events. Activate picks the view to return to and the rank
 * to compare against, subscribes to network replies and requests the current category. Server
 * tables are filled in the reply handler, which hands one entry list to the view and lifts the
 * loading state, while the error handler only lifts that state. Deactivate removes what Activate
 * registered, so the two calls must alternate.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Pellabex.DLS;
using Pellabex.Quaneno.Model;
using Pellabex.Quaneno.Net;
using Pellabex.Signals;
using Pellabex.UI;
using Pellabex.Utils;
using UnityEngine;
using Zenject;

namespace Pellabex.Quaneno.Controller
{
    public class LeaderboardController : ControllerBase<LeaderboardView>
    {
        [Inject]
        private ChangeViewCommand changeViewCommand;
        [Inject]
        private CameraController cameraController;
        [Inject]
        private MainViewChangedSignal.Trigger mainViewChangedSignal;

        /// <summary>
        /// Never reset by Activate, so reopening the panel shows the last category. It starts at
        /// the enum's zero value and is forced to RankProgression only after a rank-up.
        /// </summary>
        LeaderboardCategory currentCategoryIndex;
        /// <summary>
        /// The view the panel was opened from. Close checks it to decide whether the main menu
        /// camera snapshot is cleared.
        /// </summary>
        private ViewType previousView;
        /// <summary>
        /// Index of the highlighted entry in the last list handed to the view, or -1 when nothing
        /// matched.
        /// </summary>
        private int userEntryIndex;
        private bool leaderboardDataReceived;
        private List<SMRank> smRanks;
        private List<SMTactic> smTactics;
        /// <summary>
        /// Rank that rank-progression entries are compared against: the fighter's current rank on a
        /// normal open, or the rank held before a battle. The rank-up animation lowers it by one.
        /// </summary>
        private int userRank;
        /// <summary>
        /// Rank whose entry the next rank-progression list should scroll to. -1 means none, and
        /// GetUserEntryIndex resets it to -1 once it is matched.
        /// </summary>
        private int targetRankEntry;

        public LeaderboardController()
        {
        }

        public override void Initialise()
        {
            smRanks = StaticModelManager.GetStaticModel<SMRank>().Values.ToList();
            // The ascending order makes entry index follow rank order, which the rank-up scroll
            // and snap by userRank - 1 rely on.
            smRanks.Sort(delegate(SMRank r1, SMRank r2) { return r1.Rank.CompareTo(r2.Rank); });
            smTactics = StaticModelManager.GetStaticModel<SMTactic>().Values.ToList();
            targetRankEntry = -1;
            userEntryIndex = -1;
            // Removing each handler before adding it keeps it subscribed once even if Initialise
            // runs more than once.
            view.OnLeaderBoardCategoryChange -= ViewOnLeaderBoardCategoryChange;
            view.OnLeaderBoardCategoryChange += ViewOnLeaderBoardCategoryChange;
            view.OnSubTabChange -= ViewOnSubTabChange;
            view.OnSubTabChange += ViewOnSubTabChange;
            view.OnGoToNextRank -= GoToNextRankProgression;
            view.OnGoToNextRank += GoToNextRankProgression;
            
            view.Initialise();
            view.CloseButtonClick -= OnCloseClick;
            view.CloseButtonClick += OnCloseClick;
        }

        /// <summary>
        /// Sets the target and then switches category. If RankProgression is already shown, the
        /// early return in ViewOnLeaderBoardCategoryChange means no refill happens, and the target
        /// stays pending until the next rank-progression fill.
        /// </summary>
        private void GoToNextRankProgression(int rank)
        {
            this.targetRankEntry = rank;
            ViewOnLeaderBoardCategoryChange((int)LeaderboardCategory.RankProgression);
        }

        /// <summary>
        /// Maps a sub-tab position to a category value before the cast. On the rank tabs, sub-tab 0
        /// passes through as 0 and sub-tab 1 becomes -1. On the other tabs, 0 becomes 1 and 1
        /// becomes 3, so pressing sub-tab 1 while on Global sends 3. Any other index passes through
        /// unchanged.
        /// </summary>
        private void ViewOnSubTabChange(int index)
        {
            if (this.currentCategoryIndex == LeaderboardCategory.RankProgression ||
                this.currentCategoryIndex == LeaderboardCategory.League)
            {
                if (index == 1)
                {
                    index = -1;
                }
            }
            else
            {
                if (index == 1)
                {
                    index = 3;
                }
                else if (index == 0)
                {
                    index = 1;
                }
            }
            ViewOnLeaderBoardCategoryChange(index);
        }
        
        private void ViewOnLeaderBoardCategoryChange(int categoryIndex)
        {
            // Re-selecting the category already shown is ignored, so no duplicate request is sent
            // and the list is not cleared.
            if (this.currentCategoryIndex == (LeaderboardCategory)categoryIndex)
                return;

            this.currentCategoryIndex = (LeaderboardCategory)categoryIndex;

            SendGetLeaderboardMessage(this.currentCategoryIndex);
        }

        private void SendGetLeaderboardMessage(LeaderboardCategory category)
        {
            // The flag is reset and the list cleared before filling, so rows from the old category
            // never show under the new one.
            this.leaderboardDataReceived = false;
            view.ClearEntries();

            switch (category)
            {
                // Needs no server round trip. The table is filled at once from static data, which
                // is why the loading state below is skipped for this category.
                case LeaderboardCategory.RankProgression:
                    FillRankProgressionTable();
                    break;

                case LeaderboardCategory.League:
                    NetworkManager.SendGetLeagueLeaderboardMessage();
                    break;

                case LeaderboardCategory.Global:
                    NetworkManager.SendGetTopWorldLeaderboardMessage();
                    break;
                case LeaderboardCategory.Region:
                    NetworkManager.SendGetTopRegionLeaderboardMessage();
                    break;

                case LeaderboardCategory.Guilds:
                    NetworkManager.SendGetTopGuildLeaderboardMessage();
                    break;
            }

            // Server categories keep the view blocked until the reply handler or the error handler
            // re-enables it.
            if (category != LeaderboardCategory.RankProgression)
            {
                view.Disable();
                view.ShowLoadingSpinner();
            }
        }

        private void SendGetUserGuildMessage(int guildId)
        {
            NetworkManager.SendGetGuildMessage(guildId);
        }

        public override void Activate(object passthroughData, bool force)
        {
            // Deactivate restores the normal target frame rate.
            Application.targetFrameRate = ConfigManager.GetConfig<int>("capped_frame_rate");
            ViewType tmpType;
            // passthroughData is either a ViewType or an int rank. A ViewType means a normal open,
            // and the user's current rank is used. Any other value is cast to int and treated as
            // the rank held before a battle, and closing then returns to MainMenu. Null (activated
            // again when a popup opened over it closes) is taken as the panel itself.
            if (passthroughData == null || passthroughData.GetType() == Type.GetType("Pellabex.UI.ViewType"))
            {
                // A null passthrough becomes LeaderboardPanel, which the previousView update below
                // ignores. For example, after opening from ShopPanel and then receiving
                // Activate(null) when a popup closes, previousView stays ShopPanel.
                tmpType = (ViewType)(passthroughData ?? ViewType.LeaderboardPanel);
                this.userRank = Global.User.Fighter.Rank;
            }
            else
            {
                tmpType = ViewType.MainMenu;
                this.userRank = (int)passthroughData;
            }
            // Paired with DLSManager.Unregister in Deactivate.
            DLSManager.RegisterAction("Leaderboard.Close", Close);
            this.previousView = tmpType != ViewType.LeaderboardPanel ? tmpType : this.previousView;

            view.Show();
            view.SetRankIcon();
            view.EnableRankSubTabs(false);
            view.EnableTopUsersSubTabs(false);
            view.EnableNextRankPanel(false);

            // Close clears this snapshot unless the panel was opened from the shop, dojo or map
            // view.
            cameraController.GetCamera<MainMenuCamera>().CreateSnapshot();

            // These are added without being removed first. A second Activate with no Deactivate in
            // between would make every reply handled twice.
            NetworkManager.OnGameClientMessage += NetworkManagerOnGameClientMessage;
            NetworkManager.OnGameClientErrorMessage += NetworkManagerOnGameClientErrorMessage;

            // A lower rank number is the better rank here. If 12 is passed while the fighter is
            // now at 11, the rank-progression tab is forced, and FillRankProgressionTable sees the
            // same comparison and plays the rank-up animation.
            if (userRank > Global.User.Fighter.Rank)
            {
                this.currentCategoryIndex = LeaderboardCategory.RankProgression;
                view.SetTab(0, false);
            }

            SendGetLeaderboardMessage(currentCategoryIndex);

            // Undone by Unregister in Deactivate.
            BackButtonManager.Register(OnBackButton, 1);
        }
        
        public override void Deactivate(bool force)
        {
            //退出排行榜界面时重新设置锁帧
            Application.targetFrameRate = ConfigManager.GetConfig<int>("target_frame_rate");
            NetworkManager.OnGameClientMessage -= NetworkManagerOnGameClientMessage;
            NetworkManager.OnGameClientErrorMessage -= NetworkManagerOnGameClientErrorMessage;

            BackButtonManager.Unregister(OnBackButton);
            DLSManager.Unregister("Leaderboard.Close");
        }

        private void OnBackButton()
        {
            Close();
        }

        private void NetworkManagerOnGameClientMessage(ServerCommand command, object data = null)
        {
            // Filled by one of the Fill methods and then handed to the view in a single call.
            var entries = new List<object>();
            switch (command)
            {
                case ServerCommand.GetTopWorldLeaderboard:
                    FillTopWorldTable(entries, data as GetTopWorldLeaderboardMessage);
                    break;
                case ServerCommand.GetTopRegionLeaderboard:
                    FillTopRegionTable(entries, data as GetTopRegionLeaderboardMessage);
                    break;
                case ServerCommand.GetLeagueLeaderboard:
                    FillLeagueTable(entries, data as GetLeagueLeaderboardMessage);
                    break;
                case ServerCommand.GetTopGuildLeaderboard:
                    FillTopGuildsTable(entries, data as GetTopGuildLeaderboardMessage);

                    break;
                // Guild replies are not tables. They go to the popup and return before the list
                // and the loading state are touched.
                case ServerCommand.GetGuild:
                    ShowGuildInfoPopup(data as GetGuildMessage);
                    return;
                // Server commands unrelated to leaderboards leave the view alone.
                default:
                    return;
            }

            // This runs only for the leaderboard commands handled above. The spinner is
            // hidden and the view re-enabled in each case.
            userEntryIndex = GetUserEntryIndex(entries, this.currentCategoryIndex);
            view.AddEntries(entries, this.currentCategoryIndex);
            view.SnapToUserEntry(userEntryIndex);

            leaderboardDataReceived = true;

            view.HandleUserEntry(this.userEntryIndex, this.currentCategoryIndex);

            view.HideLoadingSpinner();
            view.Enable();
        }

        private void FillLeagueTable(List<object> entries, GetLeagueLeaderboardMessage message)
        {
            // League rows carry the reply's offset together with their position, whereas world,
            // region and guild rows pass 0.
            var count = message.offset;

            for (var i = 0; i < message.rankUsers.Length; i++)
            {
                var entryData = new LeaderboardEntryData(i, count, message.rankUsers[i]);
                entries.Add(entryData);
            }
            // The next-rank panel is hidden at rank 1, since no better rank lies above it.
            view.EnableNextRankPanel(Global.User.Fighter.Rank > 1);
            view.EnableRankSubTabs(true);
            view.EnableTopUsersSubTabs(false);
            view.SetRankSubTab(0, true);
        }

        /// <summary>
        /// Runs synchronously from SendGetLeaderboardMessage. No spinner was shown for this
        /// category, so none is hidden here.
        /// </summary>
        private void FillRankProgressionTable()
        {
            var entries = new List<object>();
            entries = RefreshRankEntries(entries);
            view.EnableNextRankPanel(Global.User.Fighter.Rank > 1);
            view.EnableRankSubTabs(true);
            view.SetRankSubTab(1, true);
            view.EnableTopUsersSubTabs(false);

            // May return the index of a pending targetRankEntry instead of the user's own row.
            userEntryIndex = GetUserEntryIndex(entries, currentCategoryIndex);
            view.AddEntries(entries, this.currentCategoryIndex);
            view.SnapToUserEntry(userEntryIndex);

            if (userRank > Global.User.Fighter.Rank)
            {
                //just battled for a new rank so show the new rank animation
                ShowNewRankAnimation();
            }
        }

        private void FillTopWorldTable(List<object> entries, GetTopWorldLeaderboardMessage message)
        {
            var count = message.offset;

            for (var i = 0; i < message.users.Length; i++)
            {
                var entryData = new LeaderboardEntryData(i, 0, message.users[i]);
                entries.Add(entryData);
            }
            view.EnableNextRankPanel(false);
            view.EnableRankSubTabs(false);
            view.EnableTopUsersSubTabs(true);
            view.SetUsersSubTab(1, true);
        }

        private void FillTopRegionTable(List<object> entries, GetTopRegionLeaderboardMessage message)
        {
            var count = message.offset;

            for (var i = 0; i < message.users.Length; i++)
            {
                var entryData = new LeaderboardEntryData(i, 0, message.users[i]);
                entries.Add(entryData);
            }
            view.EnableNextRankPanel(false);
            view.EnableRankSubTabs(false);
            view.EnableTopUsersSubTabs(true);
            view.SetUsersSubTab(0, true);
        }

        private void FillTopGuildsTable(List<object> entries, GetTopGuildLeaderboardMessage message)
        {
            for (var i = 0; i < message.guilds.Length; i++)
            {
                // Only the guild whose id equals userGuildId is flagged, and that flag is what
                // GetUserEntryIndex finds.
                var entryData = new LeaderboardEntryData(i, 0, message.guilds[i],
                    message.guilds[i].id == message.userGuildId);
                entries.Add(entryData);
            }

            view.EnableNextRankPanel(false);
            view.EnableRankSubTabs(false);
            view.EnableTopUsersSubTabs(false);
        }

        private void ShowGuildInfoPopup(GetGuildMessage message)
        {
        }

        /// <summary>
        /// Runs in three steps. An overlay blocks input. After 1 s the list scrolls for 2 s toward
        /// the new rank. After 2 s more the list is rebuilt with the new rank highlighted and the
        /// overlay is removed.
        /// </summary>
        public void ShowNewRankAnimation()
        {
            ViewUtils.Instance.ShowDisableOverlay();
            CoroutineManager.Instance.DelayCall(OnNewRankDelayComplete, 1.0f);
        }

        void OnNewRankDelayComplete()
        {
            // Moves userRank one step toward the better rank, for example from 12 to 11. The
            // scroll index userRank - 1 assumes ranks are numbered from 1 without gaps in the
            // sorted list, so rank 11 is entry 10.
            userRank--;
            view.ScrollToRankEntry(userRank - 1, 2.0f);
            CoroutineManager.Instance.DelayCall(ShowNewRankEffect, 2.0f);
        }

        void ShowNewRankEffect()
        {
            view.ClearEntries();
            var entries = new List<object>();
            // With newRank true, only the entry whose rank equals the fighter's current rank is
            // marked.
            entries = RefreshRankEntries(entries, true);
            userEntryIndex = GetUserEntryIndex(entries, currentCategoryIndex);
            view.AddEntries(entries, this.currentCategoryIndex);
            // Snaps to userRank - 1, the index of the rank just reached under the same numbering,
            // rather than to userEntryIndex.
            view.SnapToUserEntry(userRank - 1);
            view.HideLoadingSpinner();
            view.Enable();
            ViewUtils.Instance.HideDisableOverlay();
        }

        /// <summary>
        /// Appends one entry per static rank, in ascending rank order, to the given list and
        /// returns that same list.
        /// </summary>
        private List<object> RefreshRankEntries(List<object> entries, bool newRank = false)
        {
            int i = 0;
            foreach (var smRank in smRanks)
            {
                var tactics = new List<SMTactic>();
                // Every tactic is checked for every rank, so each tactic is attached to the rank
                // equal to its UnlockRank. A tactic whose UnlockRank matches no rank appears in no
                // entry.
                foreach (var smTactic in smTactics)
                {
                    if (smTactic.UnlockRank == smRank.Rank)
                    {
                        tactics.Add(smTactic);
                    }
                }

                var entryData = new RankProgressionEntryData(
                    i++,
                    smRank,
                    this.userRank,
                    tactics,
                    newRank && Global.User.Fighter.Rank == smRank.Rank
                );
                // An info request from an entry opens the tactic or equipment view through
                // changeViewCommand.
                entryData.RequestTacticInfo += OnRequestTacticInfo;
                entryData.RequestEquipmentInfo += OnRequestEquipmentInfo;
                entries.Add(entryData);
            }

            return entries;
        }

        /// <summary>
        /// Returns the first matching index, or -1 if nothing matches. For rank progression, a
        /// pending targetRankEntry takes priority over the user's row and is cleared once found, so
        /// it applies to one fill only. If the target matches no rank, it stays set and -1 is
        /// returned. Other categories look for the first entry flagged IsUserEntry. The casts
        /// require the list to hold the entry type that matches the category.
        /// </summary>
        private int GetUserEntryIndex(List<object> entries, LeaderboardCategory currentCategory)
        {
            for (int i = 0; i < entries.Count; i++)
            {
                if (currentCategory == LeaderboardCategory.RankProgression)
                {
                    var entryData = (RankProgressionEntryData)entries[i];

                    if (this.targetRankEntry != -1)
                    {
                        if (entryData.SmRank.Rank == this.targetRankEntry)
                        {
                            targetRankEntry = -1;
                            return i;
                        }
                    }
                    else if (entryData.IsUserEntry)
                    {
                        return i;
                    }
                }
                else
                {
                    var entryData = (LeaderboardEntryData)entries[i];
                    if (entryData.IsUserEntry)
                        return i;
                }
            }
            return -1;
        }

        /// <summary>
        /// Only lifts the loading state, and the list stays empty. Failures of other client
        /// commands are ignored.
        /// </summary>
        private void NetworkManagerOnGameClientErrorMessage(ServerError error, ClientCommand command)
        {
            switch (command)
            {
                case ClientCommand.GetTopWorldLeaderboard:
                    this.view.HideLoadingSpinner();
                    this.view.Enable();
                    break;
                case ClientCommand.GetTopRegionLeaderboard:
                    this.view.HideLoadingSpinner();
                    this.view.Enable();
                    break;
                case ClientCommand.GetTopGuildLeaderboard:
                    this.view.HideLoadingSpinner();
                    this.view.Enable();
                    break;
                case ClientCommand.GetLeagueLeaderboard:
                    this.view.HideLoadingSpinner();
                    this.view.Enable();
                    break;
                case ClientCommand.GetHallOfFame:
                    this.view.HideLoadingSpinner();
                    this.view.Enable();
                    break;
            }
        }

        private void OnRequestTacticInfo(GameObject source, TacticCard tacticCard)
        {
            var data = new TacticInfoView.Data(Vector3.zero, 0.0f, tacticCard);
            changeViewCommand.Execute(ViewType.TacticInfo, data, false);
        }

        private void OnRequestEquipmentInfo(FighterEquipmentItem equipmentItem)
        {
            changeViewCommand.Execute(ViewType.EquipmentInfoView, equipmentItem, false);
        }

        private void OnCloseClick(LeaderboardView source)
        {
            Close();
        }

        private void Close()
        {
            // The snapshot taken in Activate is kept when returning to the shop, dojo or map view
            // and cleared for every other previous view.
            if (previousView != ViewType.ShopPanel && previousView != ViewType.DojoPanel && previousView != ViewType.MapView)
                cameraController.GetCamera<MainMenuCamera>().ClearSnapshot();

            view.Close();
        }
    }
}
