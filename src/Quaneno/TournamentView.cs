/*
 * Screen for one tournament. It shows title, start date, description and the prize the current
 * user stands to win, and hosts a TournamentSchedule whose fight, watch and live-watch selections
 * are re-raised as this view's own events. It also serves as a qualifiers screen.
 * InitializeQualifiers fills the header from a NewsItem, and FillQualifiersTable turns a
 * leaderboard server message into entries for a pooled vertical list. It then scrolls to the
 * user's row and hides the spinner. The prize is found from the user's fight level in the bracket,
 * mapped to an index into the tournament's rewards array. The Factory places the view in the
 * injected upper layer.
 */
using Pellabex.Assets;
using Pellabex.Quaneno.Controller;
using Pellabex.Quaneno.Model;
using Pellabex.Quaneno.Net;
using Pellabex.UI;
using Pellabex.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

namespace Pellabex.Quaneno
{
    public class TournamentView : ViewBase
    {
        public delegate void FightSelectedEventHandler(TournamentFightData fight);
        public delegate void WatchSelectedEventHandler(TournamentFightData fight);
        public delegate void LiveWatchSelectedEventHandler(TournamentFightData fight);

        [SerializeField] private TextMeshProUGUI tournamentTitle;
        [SerializeField] private TextMeshProUGUI tournamentDate;
        [SerializeField] private TextMeshProUGUI tournamentDescription;
        [SerializeField] private TextMeshProUGUI tournamentPrizeName;
        [SerializeField] private GameObject prizeContainer;
        [SerializeField] private Image defaultPrizeImage;
        [SerializeField] private ImageColoriser tournamentCapsuleImage;
        [SerializeField] private RectTransform leaderboardEntryContainer;
        [SerializeField] private LoadingSpinnerView loadingSpinner;
        [SerializeField] private GameObject noTournamentMessage;

        [SerializeField] private TournamentSchedule tournamentSchedule;

        private VerticalPooledLayoutGroup layoutGroup;
        public override ViewType ViewType { get { return ViewType.TournamentView; } }

        /// <summary>
        /// Guards the schedule event subscriptions so that calling Initialize more than once does
        /// not attach the handlers twice.
        /// </summary>
        private bool handlersAdded;

        public event FightSelectedEventHandler OnFightSelected;
        public event WatchSelectedEventHandler OnWatchSelected;
		public event LiveWatchSelectedEventHandler OnLiveWatchSelected;

        public event CloseButtonClickEventHandler<TournamentView> CloseSelected;

        // Shows/hides message on no quick match tournaments being found
        public void SetQualifiersMessageVisibility (bool visible)
        {
            noTournamentMessage.SetActive (visible);
        }

        public void SetTournamentScheduleVisibility (bool visible) 
        {
			tournamentSchedule.gameObject.SetActive(visible);
        }

        /// <summary>
        /// The schedule is initialized even when tournamentData is null. The header texts, handlers
        /// and prize are only set for non-null data.
        /// </summary>
        public void Initialize (TournamentData tournamentData)
        {
            tournamentSchedule.Initialize (tournamentData);

            if (tournamentData != null)
            {
                if (!handlersAdded)
                {
					tournamentSchedule.OnFightSelected += TournamentSchedule_OnFightSelected;
					tournamentSchedule.OnWatchSelected += TournamentSchedule_OnWatchSelected;
					tournamentSchedule.OnLiveWatchSelected += TournamentSchedule_OnLiveWatchSelected;
                    handlersAdded = true;
                }

				tournamentTitle.text = tournamentData.name.ToLocale();

				// The semi-final stage start is shown as the tournament date, converted to local
				// time. The string joins the day of week, the long date, the short time and the
				// local zone's standard name.
				DateTime semiStartDate = tournamentData.GetSemiFinalStageStartUTCTime.ToLocalTime();
				tournamentDate.text = semiStartDate.DayOfWeek + " " + semiStartDate.ToLongDateString() + ", "
                                     + semiStartDate.ToShortTimeString() + " " + TimeZone.CurrentTimeZone.StandardName; // Local time of tournament

				tournamentDescription.text = tournamentData.description.ToLocale();

                DisplayCurrentUserPrize(tournamentData);
            }
        }

        // Fill in title, start date and description of Qualifier View
        public void InitializeQualifiers(NewsItem newsItem)
        {
            tournamentTitle.text = newsItem.QualifiersTitle;

            DateTime semiStartDate = newsItem.TournamentStartDate.ToLocalTime();
            tournamentDate.text = semiStartDate.DayOfWeek + " " + semiStartDate.ToLongDateString() + ", "
                 + semiStartDate.ToShortTimeString() + " " + TimeZone.CurrentTimeZone.StandardName; // Local time of tournament

            tournamentDescription.text = newsItem.QualifiersContent;
        }

        // Fill in Qualifiers entries from the server response
        public void FillQualifiersTable (GetTopRegionLeaderboardMessage message)
        {
            List<object> entries = new List<object>();
            var currentRank = message.offset;

            for (int i = 0; i < message.users.Length; i++)
            {
                LeaderboardEntryData entry = new LeaderboardEntryData(i, 0, message.users[i]);
                entries.Add (entry);
            }

            AddEntries (entries);
            SnapToUserEntry (GetUserEntryIndex (entries));

            HideLoadingSpinner();
            
            enabled = true;
        }

        /// <summary>
        /// Returns the position of the first entry flagged as the user's own, or -1 if none is.
        /// That value is passed straight to JumpToIndex.
        /// </summary>
        private int GetUserEntryIndex(List<object> entries)
        {
            for (int i = 0; i < entries.Count; i++)
            {
                if (((LeaderboardEntryData)entries[i]).IsUserEntry)
                {
                    return i;
                }
            }

            return -1;
        }

        /// <summary>
        /// The layout group is fetched from the container on every call and cached in the field,
        /// which ClearQualifierEntries and SnapToUserEntry use.
        /// </summary>
        public void AddEntries(List<object> entries)
        {
            // Add the entries to the pooled list
            layoutGroup = leaderboardEntryContainer.GetComponent<VerticalPooledLayoutGroup>();
            layoutGroup.SetEntryData(entries);
        }

        /// <summary>
        /// Does nothing if no entries were ever added, because layoutGroup is only set by
        /// AddEntries.
        /// </summary>
        public void ClearQualifierEntries() 
        {
			if (layoutGroup != null)
			{
				layoutGroup.ClearEntries();
			}
        }

        /// <summary>
        /// Depends on AddEntries having run first, since layoutGroup is only assigned there.
        /// </summary>
        public void SnapToUserEntry(int userIndex)
        {
            layoutGroup.JumpToIndex (userIndex);
        }

        /// <summary>
        /// Uses the server-offset current UTC time. Once the final stage start has been reached,
        /// the schedule is moved to the finals; before that it is left where it is.
        /// </summary>
        public void GoToCurrentRound(TournamentData data)
        {
            DateTime endTime = DateUtils.GetUTCNowWithServerOffset ();
            DateTime finalTime = data.GetFinalStageStartUTCTime;

            if (endTime >= finalTime)
            {
                tournamentSchedule.GoToFinals(true);
            }
        }

        /// <summary>
        /// Returns early without touching the prize UI when no prize applies. Otherwise the
        /// container is hidden while the sprite, colour maps and colours are applied, and shown
        /// again at the end.
        /// </summary>
        private void DisplayCurrentUserPrize (TournamentData tournamentData)
        {
            string prizeId = GetCurrentUserPrizeId (tournamentData);
            if (prizeId == string.Empty)
            {
                return;
            }

            prizeContainer.SetActive (false);

            SMReward rewardSM = StaticModelManager.GetStaticModelObject<SMReward> (prizeId);

            // The sprite depends on both the reward and the current user's fighter rank.
            Sprite prizeSprite = CrateAssetBuilder.GetLargeSprite (rewardSM, Global.User.Fighter.Rank);

            defaultPrizeImage.gameObject.SetActive (false);
            tournamentCapsuleImage.GetComponent<Image> ().sprite = prizeSprite;
            Texture colorMap = AssetManager.GetUnityAsset<Texture> (rewardSM.ColorMapLarge.Id);
            tournamentCapsuleImage.SetMaps (colorMap, colorMap);

            Color dark = new Color (rewardSM.ColorPrimary0[0], rewardSM.ColorPrimary0[1], rewardSM.ColorPrimary0[2]);
            Color light = new Color (rewardSM.ColorPrimary0[0], rewardSM.ColorPrimary0[1], rewardSM.ColorPrimary0[2]);
            tournamentCapsuleImage.SetColors (dark, light, dark, dark);

            tournamentCapsuleImage.gameObject.SetActive (true);
            tournamentPrizeName.SetLocale (rewardSM.Name.Id);
            prizeContainer.SetActive (true);
        }

        /// <summary>
        /// Maps the user's bracket level to an index into tournamentData.rewards. For example,
        /// level 0 gives placing 2 and level 1 gives placing 3. On a resolved tournament with the
        /// user in the level-0 fight, the winner gets index 0 and the other finalist index 1. An
        /// empty string is returned when the user is in no fight or the index is past the end of
        /// the rewards array.
        /// </summary>
        private string GetCurrentUserPrizeId (TournamentData tournamentData)
        {
            int userFightLevel = GetCurrentUserFightLevel (tournamentData);
            if (userFightLevel == -1)
            {
                return string.Empty;
            }

            int userPlacing = userFightLevel + 2; // 2 = Top 16 ranking

            if (tournamentData.resolved && userFightLevel == 0 /*Winner's final*/)
            {
                // tournament over, so see if the user is the winner or not
                userPlacing = (tournamentData.winnerFighterId == Global.User.Fighter.Id) ? userFightLevel : 1; // 1 = Runner-Up
            }

            if (tournamentData.rewards != null && userPlacing < tournamentData.rewards.Length)
            {
                return tournamentData.rewards[userPlacing];
            }

            return string.Empty;
        }


        /// <summary>
        /// Fights are sorted by ascending index, and the level of the first fight that includes the
        /// user's fighter on either side is returned. The result is -1 when the user appears in no
        /// fight.
        /// </summary>
        private int GetCurrentUserFightLevel (TournamentData tournamentData)
        {
            var orderedFights = tournamentData.fights.OrderBy (fight => fight.index).ToArray ();
            foreach (TournamentFightData fightData in orderedFights)
            {
                if (fightData.fighter0Id == Global.User.Fighter.Id || fightData.fighter1Id == Global.User.Fighter.Id)
                {
                    return fightData.level;
                }
            }

            return -1;
        }

        /// <summary>
        /// Besides the plain null check, Equals(null) uses Unity's overridden equality, which also
        /// treats a destroyed object as null.
        /// </summary>
        public void HideLoadingSpinner()
        {
            if (loadingSpinner != null && !loadingSpinner.gameObject.Equals(null))
            {
                loadingSpinner.gameObject.SetActive(false);
            }
        }

        public void ShowLoadingSpinner()
        {
            if (loadingSpinner != null && !loadingSpinner.gameObject.Equals(null)) 
            {
                loadingSpinner.gameObject.SetActive(true);
            }
        }

        /// <summary>
        /// Forwards the schedule's selection to this view's subscribers. Nothing happens when none
        /// are attached; the same pattern applies to the two watch handlers below.
        /// </summary>
        private void TournamentSchedule_OnFightSelected(TournamentFightData fight)
        {
            if (OnFightSelected != null)
            {
                OnFightSelected(fight);
            }
        }

        private void TournamentSchedule_OnWatchSelected(TournamentFightData fight)
        {
            if (OnWatchSelected != null)
            {
                OnWatchSelected(fight);
            }
        }

        private void TournamentSchedule_OnLiveWatchSelected(TournamentFightData fight)
        {
            if (OnLiveWatchSelected != null)
            {
                OnLiveWatchSelected(fight);
            }
        }

        public void OnCloseClick()
        {
            if (CloseSelected != null)
            {
                CloseSelected(this);
            }
        }

        public class Factory : GameObjectFactory<TournamentView>, IViewFactory
        {
            [Inject("UpperLayer")]
            private IViewContainer parent;

            /// <summary>
            /// The new view is set as the active view of the upper layer before being returned.
            /// </summary>
            public override TournamentView Create()
            {
                TournamentView newView = base.Create();
                parent.SetActiveView(newView);
                return newView;
            }

            /// <summary>
            /// Lets callers that only know the IViewFactory interface build this view through
            /// Create.
            /// </summary>
            public IView Build()
            {
                return Create();
            }
        }
    }
}
