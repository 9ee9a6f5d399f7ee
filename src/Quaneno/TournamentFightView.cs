/*
 * Renders one tournament bracket slot: two fighter boxes, optional bracket connectors, a finals
 * marker and a status area. The status area shows at most one of a start time, a fight button, a
 * live-watch button, a determining-winner or finished label, or a watch button. Initialize stores
 * the fight, the viewer's fighter id and the loser id, and lays out the static parts.
 * UpdateButtons then derives the status area from the fight's resolution and the server-offset
 * clock, and Update reruns it about once a second so the slot can move from scheduled to live to
 * ended. Button clicks are forwarded as events carrying the stored fight.
 */
using Pellabex.Quaneno.Net;
using Pellabex.Utils;
using Pellabex.Utils.Extensions;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Pellabex.Quaneno
{
    public class TournamentFightView : MonoBehaviour
    {
        public delegate void OnFightClickedEventHandler(TournamentFightData fight);

        public delegate void OnLiveWatchClickedEventHandler(TournamentFightData fight);

        public delegate void OnWatchClickedEventHandler(TournamentFightData fight);

        [SerializeField]
        private TournamentFighterBox fighter0Box;

        [SerializeField]
        private TournamentFighterBox fighter1Box;

        [SerializeField]
        private Button fightButton;

        [SerializeField]
        private TextMeshProUGUI fightButtonText;

        [SerializeField]
        private TextMeshProUGUI fightTime;

        [SerializeField]
        private TextMeshProUGUI determiningWinner;

        [SerializeField]
        private Button watchButton;

        [SerializeField]
        private TextMeshProUGUI watchButtonText;

        [SerializeField]
        private Button liveWatchButton;

        [SerializeField]
        private TextMeshProUGUI liveWatchButtonText;

        [SerializeField]
        private RectTransform bracketHead;

        [SerializeField]
        private RectTransform bracketTail;

        [SerializeField]
        private Image finalsImage;

        [SerializeField]
        private TextMeshProUGUI localTimeText;

        /// <summary>
        /// Compared with the fight's two fighter ids to choose between the fight button and the
        /// live-watch button; the callers in this document pass Global.User.Fighter.Id.
        /// </summary>
        private int fighterId;

        /// <summary>
        /// Id of the fighter to mark as beaten, or -1 when none is known; the ALL_TIMEOUT branch of
        /// UpdateButtons also reads it.
        /// </summary>
        private int loserId;

        /// <summary>
        /// Time.time of the last refresh started from Update; it starts at zero, so the first
        /// throttled refresh waits until more than a second of game time has passed.
        /// </summary>
        private float lastUpdadeTime;

        /// <summary>
        /// Null for an empty slot, which makes UpdateButtons and the click handlers do nothing.
        /// </summary>
        public TournamentFightData FightData { get; private set; }

        public void Initialize(TournamentFightData fight,
            int fighterId,
            int bracketWidth,
            bool bracket,
            int loserId)
        {
            FightData = fight;
            this.fighterId = fighterId;
            this.loserId = loserId;

            fightButtonText.SetLocale("fight_exclamation_label");
            watchButtonText.SetLocale("watch_label");
            liveWatchButtonText.SetLocale("live_watch_label");
            determiningWinner.SetLocale("determining_winner");
            // Labels the time zone of the start time that UpdateButtons writes from
            // StartLocalDateTime; StandardName is used even while daylight saving is in effect.
            localTimeText.text = System.TimeZone.CurrentTimeZone.StandardName;

            if (bracket)
            {
                bracketHead.gameObject.SetActive(true);
                bracketTail.gameObject.SetActive(true);
                // Only the head is resized: its width comes from the caller and its height stays
                // 32.
                bracketHead.sizeDelta = new Vector2(bracketWidth, 32);
            }
            else
            {
                bracketHead.gameObject.SetActive(false);
                bracketTail.gameObject.SetActive(false);
            }

            if (fight != null)
            {
                if (fight.stage == "FINALS" && fight.level == 0)
                {
                    finalsImage.gameObject.SetActive(true);
                }
                else
                {
                    finalsImage.gameObject.SetActive(false);
                }

                fighter0Box.SetName(fight.userName0);
                fighter0Box.ShowFighterBox();

                fighter1Box.SetName(fight.userName1);
                fighter1Box.ShowFighterBox();

                // A rank of 0 is treated as no rank, so ShowRank is skipped for that fighter.
                if (fight.fighterRank0 != 0)
                {
                    fighter0Box.ShowRank(fight.fighterRank0, fight.fighterLevel0);
                }

                if (fight.fighterRank1 != 0)
                {
                    fighter1Box.ShowRank(fight.fighterRank1, fight.fighterLevel1);
                }

                // Highlights the box holding the current user's fighter; fighter0 is checked
                // first, so at most one box is highlighted.
                if (fight.fighter0Id == Global.User.Fighter.Id)
                {
                    fighter0Box.HighlightName();
                }
                else if (fight.fighter1Id == Global.User.Fighter.Id)
                {
                    fighter1Box.HighlightName();
                }

                // Any resolved fight marks fighter0 as loser only on an exact id match; otherwise
                // fighter1 is crossed, unless loserId is -1.
                if (fight.resolution != "UNDEFINED")
                {
                    // The beaten fighter also loses its rank display, and the other box switches
                    // to the winner style.
                    if (fight.fighter0Id == loserId)
                    {
                        fighter0Box.SetCrossVisibility(true);
                        fighter1Box.ShowWinnerBox();
                        fighter0Box.HideRank();
                    }
                    else if (loserId != -1)
                    {
                        fighter0Box.ShowWinnerBox();
                        fighter1Box.SetCrossVisibility(true);
                        fighter1Box.HideRank();
                    }
                }

                // Called here so the status area is correct at once rather than after Update's
                // one-second throttle.
                UpdateButtons();
            }
            else
            {
                // A null fight is an empty slot: every status control is hidden and both fighters
                // appear as unnamed mystery boxes without ranks.
                fightButton.gameObject.SetActive(false);
                fightTime.transform.parent.gameObject.SetActive(false);
                determiningWinner.transform.parent.gameObject.SetActive(false);
                watchButton.gameObject.SetActive(false);
                liveWatchButton.gameObject.SetActive(false);

                fighter0Box.SetName(string.Empty);
                fighter0Box.ShowMysteryBox();
                fighter1Box.SetName(string.Empty);
                fighter1Box.ShowMysteryBox();
                fighter0Box.HideRank();
                fighter1Box.HideRank();
            }
        }

        private void UpdateButtons()
        {
            if (FightData == null)
            {
                return;
            }

            // Everything is hidden first so that at most one status control is visible after the
            // switch below; resolutions the switch does not list leave them all hidden.
            fightButton.gameObject.SetActive(false);
            fightTime.transform.parent.gameObject.SetActive(false);
            watchButton.gameObject.SetActive(false);
            liveWatchButton.gameObject.SetActive(false);
            determiningWinner.transform.parent.gameObject.SetActive(false);

            // A fighter id of 0 means that side is not decided, so it is drawn as a mystery box;
            // the check repeats on every refresh.
            if (FightData.fighter0Id != 0)
            {
                fighter0Box.ShowFighterBox();
            }
            else
            {
                fighter0Box.ShowMysteryBox();
            }

            if (FightData.fighter1Id != 0)
            {
                fighter1Box.ShowFighterBox();
            }
            else
            {
                fighter1Box.ShowMysteryBox();
            }

            switch (FightData.resolution)
            {
                // An unresolved fight is placed by the server-offset clock. Before
                // StartUtcDateTime the start time is shown. Between the start and
                // MatchEndUtcDateTime, participants get the fight button and everyone else the
                // live-watch button. After the match end, the winner is still being determined.
                // Example: with a start of 10:00 and a match end of 10:05 UTC, at 09:58 the time
                // is shown, at 10:02 a participant sees the fight button, and at 10:06 the
                // determining-winner label appears.
                case "UNDEFINED":
                    if (FightData.StartUtcDateTime <= DateUtils.GetUTCNowWithServerOffset())
                    {
                        if (FightData.MatchEndUtcDateTime > DateUtils.GetUTCNowWithServerOffset())
                        {
                            if (FightData.fighter0Id == fighterId || FightData.fighter1Id == fighterId)
                            {
                                fightButton.gameObject.SetActive(true);
                            }
                            else
                            {
                                liveWatchButton.gameObject.SetActive(true);
                            }
                        }
                        else
                        {
                            determiningWinner.transform.parent.gameObject.SetActive(true);
                        }
                    }
                    else
                    {
                        // ToShortTimeString drops the date, so only the time of day is shown.
                        fightTime.text = FightData.StartLocalDateTime.ToShortTimeString();
                        fightTime.transform.parent.gameObject.SetActive(true);
                    }

                    break;
                // Both timeout resolutions replace the determining_winner text set in Initialize
                // with fight_finished.
                case "ONE_TIMEOUT":
                    determiningWinner.SetLocale("fight_finished");
                    determiningWinner.transform.parent.gameObject.SetActive(true);
                    break;
                case "ALL_TIMEOUT":
                    determiningWinner.SetLocale("fight_finished");
                    determiningWinner.transform.parent.gameObject.SetActive(true);
                    // Each side gets the winner style if it was the lucky one or is not the
                    // recorded loser. Example: with luckyIndex 1 and loserId equal to fighter0Id,
                    // only fighter1 gets the winner box.
                    if (FightData.luckyIndex == 0 || FightData.fighter0Id != loserId)
                    {
                        fighter0Box.ShowWinnerBox();
                    }

                    if (FightData.luckyIndex == 1 || FightData.fighter1Id != loserId)
                    {
                        fighter1Box.ShowWinnerBox();
                    }

                    break;
                // Only a DEFAULT resolution shows the watch button.
                case "DEFAULT":
                    watchButton.gameObject.SetActive(true);
                    break;
            }
        }

        public event OnFightClickedEventHandler OnFightClicked;

        public event OnWatchClickedEventHandler OnWatchClicked;

        public event OnLiveWatchClickedEventHandler OnLiveWatchClicked;

        /// <summary>
        /// Each click handler forwards the stored fight only when one is set and the event has
        /// subscribers, so clicks on an empty slot are ignored.
        /// </summary>
        public void FightClick()
        {
            if (FightData != null && OnFightClicked != null)
            {
                OnFightClicked.Invoke(FightData);
            }
        }

        public void WatchClick()
        {
            if (FightData != null && OnWatchClicked != null)
            {
                OnWatchClicked.Invoke(FightData);
            }
        }

        public void LiveWatchClick()
        {
            if (FightData != null && OnLiveWatchClicked != null)
            {
                OnLiveWatchClicked.Invoke(FightData);
            }
        }

        private void Update()
        {
            // Throttles the status refresh to about once per second instead of every frame; Unity
            // calls Update only while the component is enabled and active.
            if (Time.time - lastUpdadeTime > 1f)
            {
                lastUpdadeTime = Time.time;
                UpdateButtons();
            }
        }
    }
}
