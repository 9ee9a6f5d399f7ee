/*
 * Drives the tournament schedule screen. Initialize scans the fights for the deepest level and the
 * highest FINALS level, schedules server refreshes and local notifications, works out each decided
 * fight's loser and opens the semifinals view. Both views share one scroll rect, and
 * GoToSemifinals and GoToFinals switch between them using the fights and losers map stored by
 * Initialize. Selection events from both views are re-raised through this class's own events.
 * Refresh coroutines are tracked so they can be stopped before rescheduling and when the object is
 * destroyed.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Pellabex.Quaneno.Net;
using Pellabex.Quaneno.Notifications;
using Pellabex.Utils;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Pellabex.Quaneno
{
    public class TournamentSchedule : MonoBehaviour
    {
        /// <summary>
        /// Seconds added after a level's match end or end time before asking the server for fresh
        /// tournament data; a time further in the past than this gets no refresh.
        /// </summary>
        private const float REFRESH_TIME_OFFSET = 10f;

        /// <summary>
        /// Minimum number of seconds before a match end for a local notification to be scheduled.
        /// </summary>
        private const int localNotificationTime = 300;

        public delegate void FightSelectedEventHandler(TournamentFightData fight);

        public delegate void LiveWatchSelectedEventHandler(TournamentFightData fight);

        public delegate void WatchSelectedEventHandler(TournamentFightData fight);

        public TournamentSemifinalsView semifinalsView;

        public TournamentFinalsView finalsView;

        public ScrollRect scrollRect;

        private TournamentData tournamentData;

        private int maxLevel;

        /// <summary>
        /// Highest level among FINALS fights; levels up to it go to the finals view, and higher
        /// levels go to the semifinals view.
        /// </summary>
        private int semifinalMinLevel;

        /// <summary>
        /// Loser fighter id for each decided fight, filled by FindLosers and passed to both views.
        /// </summary>
        private Dictionary<TournamentFightData, int> losers;

        private TournamentFightData[] fights;

        /// <summary>
        /// Keeps repeated Initialize calls from subscribing the view handlers again, which would
        /// raise each selection more than once.
        /// </summary>
        private bool handlersAdded;

        private List<Coroutine> refreshCoroutines = new List<Coroutine>();

        public event FightSelectedEventHandler OnFightSelected;

        public event WatchSelectedEventHandler OnWatchSelected;

        public event LiveWatchSelectedEventHandler OnLiveWatchSelected;

        public void Initialize(TournamentData tournamentData)
        {
            // A null tournament is ignored and leaves the previous state in place.
            if (tournamentData != null)
            {
                this.tournamentData = tournamentData;

                fights = tournamentData.fights;

                semifinalsView.gameObject.SetActive(false);
                finalsView.gameObject.SetActive(false);

                // With no fights, the levels, losers map and refreshes are left as they were, and
                // both views stay hidden.
                if (fights.Length > 0)
                {
                    // Example: fights at levels 0 to 4 with FINALS at levels 0 and 1 give maxLevel
                    // 4 and semifinalMinLevel 1, so the semifinals view covers levels 4 to 2 and
                    // the finals view covers levels 1 to 0.
                    maxLevel = 0;
                    semifinalMinLevel = 0;

                    for (int i = 0; i < fights.Length; i++)
                    {
                        if (fights[i].level > maxLevel)
                        {
                            maxLevel = fights[i].level;
                        }

                        if (fights[i].stage == "FINALS"
                            && fights[i].level > semifinalMinLevel)
                        {
                            semifinalMinLevel = fights[i].level;
                        }
                    }

                    semifinalsView.gameObject.SetActive(false);
                    finalsView.gameObject.SetActive(false);

                    StartScheduledRefresh();

                    // FindLosers must run before GoToSemifinals, which passes the losers map to
                    // the view.
                    FindLosers();

                    GoToSemifinals();
                }

                if (!handlersAdded)
                {
                    semifinalsView.OnFightSelected += SemifinalsView_OnFightSelected;
                    finalsView.OnFightSelected += FinalsView_OnFightSelected;

                    semifinalsView.OnWatchSelected += SemifinalsView_OnWatchSelected;
                    finalsView.OnWatchSelected += FinalsView_OnWatchSelected;

                    semifinalsView.OnLiveWatchSelected += SemifinalsView_OnLiveWatchSelected;
                    finalsView.OnLiveWatchSelected += FinalsView_OnLiveWatchSelected;

                    handlersAdded = true;
                }
            }
        }

        private void FinalsView_OnWatchSelected(TournamentFightData fight)
        {
            if (OnWatchSelected != null)
            {
                OnWatchSelected.Invoke(fight);
            }
        }

        private void SemifinalsView_OnWatchSelected(TournamentFightData fight)
        {
            if (OnWatchSelected != null)
            {
                OnWatchSelected.Invoke(fight);
            }
        }

        private void FinalsView_OnLiveWatchSelected(TournamentFightData fight)
        {
            if (OnLiveWatchSelected != null)
            {
                OnLiveWatchSelected.Invoke(fight);
            }
        }

        private void SemifinalsView_OnLiveWatchSelected(TournamentFightData fight)
        {
            if (OnLiveWatchSelected != null)
            {
                OnLiveWatchSelected.Invoke(fight);
            }
        }

        /// <summary>
        /// For each fight whose stage is not UNDEFINED, records one loser. At level 0, this is the
        /// fighter facing the tournament winner; for example, winner 7 in a fight of 7 against 12
        /// records 12. At higher levels, it is the fighter who does not appear in the parent fight,
        /// found by parentId. If neither fighter appears there, the fighter1 check runs last and
        /// fighter1Id is recorded. Fights that leave loserId at -1 are not added.
        /// </summary>
        private void FindLosers()
        {
            losers = new Dictionary<TournamentFightData, int>();

            for (int i = 0; i < fights.Length; i++)
            {
                if (fights[i].stage != "UNDEFINED")
                {
                    int loserId = -1;
                    if (fights[i].level == 0)
                    {
                        if (fights[i].fighter0Id == tournamentData.winnerFighterId)
                        {
                            loserId = fights[i].fighter1Id;
                        }

                        if (fights[i].fighter1Id == tournamentData.winnerFighterId)
                        {
                            loserId = fights[i].fighter0Id;
                        }
                    }
                    else
                    {
                        for (int j = 0; j < fights.Length; j++)
                        {
                            if (fights[j].id == fights[i].parentId)
                            {
                                if (fights[i].fighter0Id != fights[j].fighter0Id
                                    && fights[i].fighter0Id != fights[j].fighter1Id)
                                {
                                    loserId = fights[i].fighter0Id;
                                }

                                if (fights[i].fighter1Id != fights[j].fighter0Id
                                    && fights[i].fighter1Id != fights[j].fighter1Id)
                                {
                                    loserId = fights[i].fighter1Id;
                                }
                            }
                        }
                    }

                    if (loserId != -1)
                    {
                        losers.Add(fights[i], loserId);
                    }
                }
            }
        }

        private void FinalsView_OnFightSelected(TournamentFightData fight)
        {
            if (OnFightSelected != null)
            {
                OnFightSelected.Invoke(fight);
            }
        }

        private void SemifinalsView_OnFightSelected(TournamentFightData fight)
        {
            if (OnFightSelected != null)
            {
                OnFightSelected.Invoke(fight);
            }
        }

        /// <summary>
        /// Shows levels 0 to semifinalMinLevel with vertical scrolling only, starting at the top;
        /// it relies on the fights and losers set by Initialize.
        /// </summary>
        public void GoToFinals(bool snapToCurrentFight = false)
        {
            semifinalsView.gameObject.SetActive(false);
            finalsView.gameObject.SetActive(true);

            finalsView.Initialize(fights, 0, semifinalMinLevel, losers);
            scrollRect.verticalNormalizedPosition = 1f;
            scrollRect.horizontalNormalizedPosition = 0.5f;
            scrollRect.vertical = true;
            scrollRect.horizontal = false;
        }

        /// <summary>
        /// Shows levels above semifinalMinLevel up to maxLevel, centred, with horizontal scrolling
        /// only.
        /// </summary>
        public void GoToSemifinals()
        {
            finalsView.gameObject.SetActive(false);
            semifinalsView.gameObject.SetActive(true);

            semifinalsView.Initialize(tournamentData, semifinalMinLevel, maxLevel, losers);
            scrollRect.verticalNormalizedPosition = 0.5f;
            scrollRect.horizontalNormalizedPosition = 0.5f;
            scrollRect.vertical = false;
            scrollRect.horizontal = true;
        }

        private void OnDestroy()
        {
            StopScheduledRefresh();
        }

        /// <summary>
        /// Stops any existing refresh coroutines first, so repeated calls replace the schedule
        /// instead of stacking refreshes.
        /// </summary>
        private void StartScheduledRefresh()
        {
            int fighterId = Global.User.Fighter.Id;

            string scheduledNotificationMessage = LocalisationManager.GetLocale(
                "tournament_last_call_notification_0");

            string scheduledNotificationlocalTitle = LocalisationManager.GetLocale(
                "tournament_last_call_notification_1");

            StopScheduledRefresh();

            List<int> levels = new List<int>();
            DateTime dateTime = DateUtils.GetUTCNowWithServerOffset();
            // Only the first fight met at each level sets that level's refresh times; later fights
            // on the same level are not checked for their own times.
            foreach (TournamentFightData fight in tournamentData.fights)
            {
                if (!levels.Contains(fight.level))
                {
                    levels.Add(fight.level);

                    // Example: a match end 30 s away refreshes after 40 s, one 5 s ago refreshes
                    // after 5 s, and one 15 s ago gets no refresh.
                    double diff = (fight.MatchEndUtcDateTime - dateTime).TotalSeconds;
                    if (diff > -REFRESH_TIME_OFFSET)
                    {
                        refreshCoroutines.Add(StartCoroutine(ScheduledRefresh((float)diff + REFRESH_TIME_OFFSET)));
                    }

                    double diffEnd = (fight.EndUtcDateTime - dateTime).TotalSeconds;
                    if (diffEnd > -REFRESH_TIME_OFFSET)
                    {
                        refreshCoroutines.Add(StartCoroutine(ScheduledRefresh((float)diffEnd + REFRESH_TIME_OFFSET)));
                    }
                }

                // Each of the user's own unresolved fights gets a notification, wherever it sits
                // on its level.
                if (fight.fighter0Id == fighterId || fight.fighter1Id == fighterId)
                {
                    if (fight.resolution == "UNDEFINED")
                    {
                        // The identifier comes from the fight id, so any earlier notification for
                        // this fight is cancelled before rescheduling. With 300 s or less to the
                        // match end, the old one is removed and nothing replaces it. Example: a
                        // match end 1200.7 s away schedules the notification after 1200 s.
                        string identifier = "local:notification:tournament_fight:" + fight.id;
                        NotificationManager.CancelLocalNotification(identifier);

                        double notificationTime = (fight.MatchEndUtcDateTime - dateTime).TotalSeconds;
                        if (notificationTime > localNotificationTime)
                        {
                            NotificationManager.ScheduleLocalNotification(
                                identifier,
                                (int)notificationTime,
                                scheduledNotificationMessage,
                                scheduledNotificationlocalTitle,
                                "Alert");
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Waits in unscaled real time, so Time.timeScale does not stretch the delay; negative
        /// waits are clamped to zero.
        /// </summary>
        private IEnumerator ScheduledRefresh(float waitSeconds)
        {
            if (waitSeconds < 0)
            {
                waitSeconds = 0;
            }

            yield return new WaitForSecondsRealtime(waitSeconds);

            // Equals(null) uses Unity's destroyed-object check; an inactive or destroyed object
            // stops all pending refreshes instead of sending the request.
            if (gameObject.Equals(null) || !gameObject.activeSelf)
            {
                StopScheduledRefresh();
            }
            else
            {
                NetworkManager.SendGetTournamentMessage();
            }
        }

        /// <summary>
        /// Stops every tracked coroutine and empties the list, so the list holds only the current
        /// schedule.
        /// </summary>
        private void StopScheduledRefresh()
        {
            foreach (Coroutine refreshCoroutine in refreshCoroutines)
            {
                StopCoroutine(refreshCoroutine);
            }

            refreshCoroutines.Clear();
        }
    }
}
