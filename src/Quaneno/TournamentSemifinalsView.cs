/*
 * Builds the semifinal part of the bracket as one column of fight slots that traces the current
 * user's path, plus a finals banner that unlocks after a countdown. Initialize rebuilds the slots
 * from the deepest level down. At the top level it picks the user's own fight, and at each later
 * level it picks the parent of the fight chosen before. It then starts the countdown to the
 * semifinal end time. Update refreshes the banner text while time remains, and OpenFinals makes
 * the banner clickable when the time runs out. Slot clicks are re-raised through this view's own
 * events.
 */
using System.Collections.Generic;
using Pellabex.Quaneno.Net;
using Pellabex.Utils;
using Pellabex.Utils.Extensions;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Pellabex.Quaneno
{
    public class TournamentSemifinalsView : MonoBehaviour
    {
        public delegate void FightSelectedEventHandler(TournamentFightData fight);

        public delegate void LiveWatchSelectedEventHandler(TournamentFightData fight);

        public delegate void WatchSelectedEventHandler(TournamentFightData fight);

        [SerializeField]
        private TournamentFightView fightView;

        [SerializeField]
        private Button finalsBanner;

        [SerializeField]
        private TextMeshProUGUI finalsTitle;

        [SerializeField]
        private TextMeshProUGUI finalsCountdown;

        /// <summary>
        /// Time left until the finals open; Update stops updating it once it reaches zero or less,
        /// so OpenFinals runs at most once from there after each Initialize.
        /// </summary>
        private System.TimeSpan countDown;

        private System.DateTime finalistsAnnouncedTime;

        private string finalsString;

        /// <summary>
        /// Set to five minutes in Initialize and added only in UpdateCountDown, so the running
        /// count ends five minutes after the semifinal end time.
        /// </summary>
        private System.TimeSpan finalsOpenTimeOffset;

        public event FightSelectedEventHandler OnFightSelected;

        public event WatchSelectedEventHandler OnWatchSelected;

        public event LiveWatchSelectedEventHandler OnLiveWatchSelected;

        public void Initialize(TournamentData tournamentData,
            int minLevel,
            int maxLevel,
            Dictionary<TournamentFightData, int> losers)
        {
            finalsTitle.SetLocale("tournament_finals_button");
            finalsOpenTimeOffset = new System.TimeSpan(0, 5, 0);

            TournamentFightData[] fights = tournamentData.fights;

            // Every child except the finals banner is removed; because Destroy is deferred, the
            // old children still count while the new slots are inserted.
            for (int i = 0; i < transform.childCount; i++)
            {
                if (transform.GetChild(i) != finalsBanner.transform)
                {
                    Destroy(transform.GetChild(i).gameObject);
                }
            }

            int fighterId = Global.User.Fighter.Id;

            int count = 0;
            int levelParentId = -1;

            for (int i = maxLevel; i >= minLevel + 1; i--)
            {
                TournamentFightView newFightView = Instantiate(fightView);
                newFightView.transform.SetParent(transform, false);
                // Each new slot goes to the next sibling index starting from 0, ahead of the
                // banner and the children awaiting destruction, so the slots run from the deepest
                // level down, followed by the banner.
                newFightView.transform.SetSiblingIndex(count);

                count++;

                bool foundLevel = false;

                for (int j = 0; j < fights.Length; j++)
                {
                    TournamentFightData fight = fights[j];
                    // Example: the user is in fight 17 at maxLevel with parentId 8; the next level
                    // shows fight 8, and the one after that shows fight 8's parent.
                    if (i == maxLevel)
                    {
                        if (fight.level == i)
                        {
                            if (fight.fighter0Id == fighterId || fight.fighter1Id == fighterId)
                            {
                                foundLevel = true;
                            }
                        }
                    }
                    else
                    {
                        if (fight.id == levelParentId)
                        {
                            foundLevel = true;
                        }
                    }

                    if (foundLevel)
                    {
                        newFightView.Initialize(
                            fight,
                            fighterId,
                            80,
                            true,
                            losers.ContainsKey(fight) ? losers[fight] : -1);

                        // The chosen fight's parent becomes the fight to look for at the next,
                        // lower level.
                        levelParentId = fight.parentId;

                        foundLevel = true;

                        break;
                    }
                }

                // A level with no matching fight still gets a slot, initialized as empty and
                // hidden; levelParentId is unchanged, so the next level looks for the same id.
                if (!foundLevel)
                {
                    newFightView.Initialize(null, fighterId, 80, true, -1);
                    newFightView.gameObject.SetActive(false);
                }

                newFightView.OnFightClicked += Fight_OnFightClicked;
                newFightView.OnWatchClicked += Fight_OnWatchClicked;
                newFightView.OnLiveWatchClicked += Fight_OnLiveWatchClicked;
            }

            // This check uses the semifinal end time alone, without finalsOpenTimeOffset; if that
            // time has already passed, the banner opens at once.
            finalistsAnnouncedTime = tournamentData.GetSemiFinalsEndUTCTime;
            countDown = finalistsAnnouncedTime - DateUtils.GetUTCNowWithServerOffset();

            if (countDown.TotalSeconds <= 0)
            {
                OpenFinals();
            }
            else
            {
                finalsBanner.interactable = false;
            }
        }

        private void Fight_OnFightClicked(TournamentFightData fight)
        {
            if (OnFightSelected != null)
            {
                OnFightSelected.Invoke(fight);
            }
        }

        private void Fight_OnWatchClicked(TournamentFightData fight)
        {
            if (OnWatchSelected != null)
            {
                OnWatchSelected.Invoke(fight);
            }
        }

        private void Fight_OnLiveWatchClicked(TournamentFightData fight)
        {
            if (OnLiveWatchSelected != null)
            {
                OnLiveWatchSelected.Invoke(fight);
            }
        }

        private void Start()
        {
        }

        private void Update()
        {
            if (countDown.TotalSeconds > 0)
            {
                UpdateCountDown();
            }
        }

        private void UpdateCountDown()
        {
            // Recomputed every frame from the server-offset clock, with the five-minute offset
            // added.
            countDown = finalistsAnnouncedTime - DateUtils.GetUTCNowWithServerOffset() + finalsOpenTimeOffset;

            finalsString = "<sprite=2> ";

            // The hour figure includes whole days, and seconds are shown only under an hour.
            // Example: for 1 day 3 h 20 m 5 s, if TotalWholeDays() returns 1, the text gets 27 and
            // 20 with the hour and minute labels and no seconds. For 4 m 9 s it gets 4 and 9 with
            // the minute and second labels.
            if (countDown.TotalHours >= 1d)
            {
                finalsString += countDown.TotalWholeDays() >= 1
                        ? countDown.Hours + 24 * countDown.TotalWholeDays()
                        : countDown.Hours;

                finalsString += " " + LocalisationManager.GetLocale("short_hours") + " ";
            }

            if (countDown.TotalMinutes >= 1d)
            {
                finalsString += countDown.Minutes + " " + LocalisationManager.GetLocale("short_minutes") + " ";
            }

            if (countDown.TotalHours < 1d)
            {
                finalsString += countDown.Seconds + " " + LocalisationManager.GetLocale("short_seconds");
            }

            finalsCountdown.text = finalsString;

            // Once the count reaches zero the banner opens, and Update stops calling this method.
            if (countDown.TotalSeconds <= 0)
            {
                OpenFinals();
            }
        }

        /// <summary>
        /// Enables the finals banner and replaces the countdown with the seconds_tag locale text.
        /// </summary>
        private void OpenFinals()
        {
            finalsBanner.interactable = true;

            finalsCountdown.SetLocale("seconds_tag", true);
        }
    }
}
