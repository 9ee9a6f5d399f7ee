/*
 * Drives the main menu screen: it raises events when the multiplayer, raid, tournament or news
 * buttons are used, and enables or disables the fight button. About once a second it compares the
 * current UTC time of day with configured matchmaking windows and shows a countdown overlay on the
 * fight button outside them. After a fight, callers add capsule and per-round result icons with
 * AddMainMenuCapsule and AddResultIcons, then play them with the matching Animate methods and
 * later clear them with HideResultIcons. HideUI hides the active children while rank info is
 * shown, and closing rank info shows them again.
 */
using System;
using System.Collections.Generic;
using Pellabex.Assets;
using Pellabex.DLS;
using Pellabex.Quaneno.Net;
using Pellabex.UI;
using Pellabex.Utils;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

namespace Pellabex.Quaneno
{
	/// <summary>
	/// Each menu event passes this view as the source, so handlers can tell which view raised it.
	/// </summary>
	public delegate void MultiplayerSelectedEventHandler(MainMenuView source);
    public delegate void RaidSelectedEventHandler(MainMenuView source);
	public delegate void TournamentSelectedEventHandler(MainMenuView source);
    public delegate void NewsFeedSelectedEventHandler(MainMenuView source);

    public class MainMenuView : ViewBase
    {
		[SerializeField]
		private TMPro.TextMeshProUGUI fightButtonText;

		[SerializeField]
		private Button fightButton;

		[SerializeField]
		private GameObject fightButtonDisabled;

		[SerializeField]
		private TMPro.TextMeshProUGUI fightButtonDisabledLabelText;

		[SerializeField]
		private TMPro.TextMeshProUGUI fightButtonDisabledText;

		[SerializeField]
		private TournamentButtonView tournamentButton;

        [SerializeField]
        private GameObject menuItemRewards;

        [SerializeField]
        private GameObject menuItemFreeReward;

        [SerializeField]
        private VictoryCapsuleView menuItemVictoryReward;

        [SerializeField]
        private NewsFeedButton newsFeedButton;

		[SerializeField]
		private AnimatedIconContainer capsuleIconContainer;

		[SerializeField]
		private AnimatedIconContainer victoryIconContainer;

		[SerializeField]
		private CapsuleListView capsuleListView;

        [SerializeField]
        private Sprite victoryIcon;

        [SerializeField]
        private Sprite perfectIcon;

        [SerializeField]
        private Sprite timeoutIcon;

		[SerializeField]
		private GameObject capsuleRewardIcon;

		[SerializeField]
		private VictoryCapsuleView victoryProgressBar;

        [SerializeField]
        private RankInfoView rankInfoView;

        /// <summary>
        /// Children that HideUI switched off; OnRankInfoClose turns exactly these back on, so
        /// children that were already inactive stay hidden.
        /// </summary>
        private List<GameObject> hiddenObjects = new List<GameObject>();

        /// <summary>
        /// Time.time of the last matchmaking check; it starts at zero, so the first check runs once
        /// more than a second of game time has passed.
        /// </summary>
        private float lastProcessMatchmakingSessionTime;

        private FighterRewardData fighterRewardData;

        public override ViewType ViewType
        {
            get { return ViewType.MainMenu; }
        }

        public event MultiplayerSelectedEventHandler MultiplayerSelected;
        public event RaidSelectedEventHandler RaidSelected;
		public event TournamentSelectedEventHandler TournamentSelected;
        public event NewsFeedSelectedEventHandler NewsFeedSelected;
		public event TournamentButtonView.CheckForTournamentEventHandler CheckForTournamentData;

		public void HideUI() 
        {
            // Cleared first so the list holds only the children hidden by the latest call.
            hiddenObjects.Clear();

            // Iterating a Transform visits only its direct children, so deeper objects are hidden
            // through their parents.
            foreach (Transform item in transform)
            {
                if (item.gameObject.activeSelf)
                {
                    hiddenObjects.Add(item.gameObject);
                    item.gameObject.SetActive(false);
                }
            }
        }

        public override void Initialise()
		{   
			// The progress bar is activated and the canvases are updated before positions are
			// changed, so the layout is current when the x coordinates are reset below.
			victoryProgressBar.gameObject.SetActive(true);
            Canvas.ForceUpdateCanvases();

            fightButtonText.SetLocale("fight", true);

            // Only the world x coordinate is set to zero; y and z keep their current values.
            fightButton.transform.position = new Vector3(0.0f, fightButton.transform.position.y, fightButton.transform.position.z);
            menuItemVictoryReward.transform.position = new Vector3(0.0f, menuItemVictoryReward.transform.position.y, menuItemVictoryReward.transform.position.z);

            fightButtonDisabledLabelText.SetLocale("next_fight_session");
            fightButtonDisabled.transform.position = new Vector3(0.0f, fightButtonDisabled.transform.position.y, fightButtonDisabled.transform.position.z);

            // A reward that is ready disables the fight button, and the waiting state enables it
            // again.
            menuItemVictoryReward.ChangeToRewardedState += MenuItemVictoryRewardOnChangeToRewardedState;
            menuItemVictoryReward.ChangeToWaitState += MenuItemVictoryRewardOnChangeToWaitState;
          
			// Removing before adding keeps a single tournament subscription even if Initialise
			// runs again.
			this.tournamentButton.TournamentButtonClick -= this.OnTournamentClick;
			this.tournamentButton.TournamentButtonClick += this.OnTournamentClick;

			this.tournamentButton.CheckForTournamentData -= this.OnCheckForTournamentData;

			this.tournamentButton.CheckForTournamentData += this.OnCheckForTournamentData;

            rankInfoView.Close += OnRankInfoClose;
        }

		/// <summary>
		/// Forwards the tournament button's request for data to this view's own
		/// CheckForTournamentData listeners.
		/// </summary>
		public void OnCheckForTournamentData() {

			if (this.CheckForTournamentData != null)
			{
				this.CheckForTournamentData();
			}

		}
		public void SetTournamentButtonVisibility(TournamentData tournamentData){
			// A null tournament or an id of 0 leaves the button as it was; otherwise it is visible
			// only when the tutorial is complete and the tournament_enabled config is true.
			if (this.tournamentButton != null && tournamentData != null && tournamentData.id != 0) {
				this.tournamentButton.Initialize (tournamentData);

				this.tournamentButton.gameObject.SetActive (Global.TutorialComplete && "tournament_enabled".ToConfig<bool>());
			}
		}

		public void ShowTournamentQualifiers(DateTime tournamentStartDate){
			if (this.tournamentButton != null) {
				this.tournamentButton.ShowQualifiers (tournamentStartDate);

				// Same visibility rule as in SetTournamentButtonVisibility.
				this.tournamentButton.gameObject.SetActive (Global.TutorialComplete && "tournament_enabled".ToConfig<bool>());
			}
		}

        private void OnRankInfoClose(RankInfoView source)
        {
            foreach (GameObject item in hiddenObjects)
            {
                item.gameObject.SetActive(true);
            }
        }

        private void MenuItemVictoryRewardOnChangeToRewardedState() {
            DisableFightButton();
        }

        private void MenuItemVictoryRewardOnChangeToWaitState() {
            EnableFightButton();
        }

        void Update()
        {
            //run it every second
            if (Time.time - lastProcessMatchmakingSessionTime > 1.0f)
            {
                // The time is stamped before the check, so a check that throws still waits another
                // second before it runs again.
                lastProcessMatchmakingSessionTime = Time.time;
                ProcessMatchmakingSessionTime();
            }
        }

        //disable fight button
        public void DisableFightButton()
        {
            fightButton.interactable = false;
        }

        //enable fight button
        public void EnableFightButton()
        {
            fightButton.interactable = true;
        }

        //enable fight button pulse
        public void EnableFightButtonPulse()
        {
            // Expects a GumPulse component on the fight button; GetComponent returns null without
            // one and setting enabled then throws.
            fightButton.GetComponent<GumPulse>().enabled = true;
        }

        //disable fight button pulse
        public void DisableFightButtonPulse()
        {
            fightButton.GetComponent<GumPulse>().enabled = false;
        }

        //show the victory progess
        public void ShowVictoryBar()
        {
            victoryProgressBar.gameObject.SetActive(true);
        }

        public void ShowVictoryCratePopUp()
        {
            victoryProgressBar.OnInfoClick(null);
        }

		public void SetFreeRewardVisibility(bool visible) {
			menuItemFreeReward.SetActive(visible);
		}

        public void SetRewardsVisibility(bool visible)
        {
            menuItemRewards.SetActive(visible);
        }

        public void SetVictoryRewardVisibility(bool visible)
        {
            menuItemVictoryReward.gameObject.SetActive(visible);
        }      

        //run multiplayer notices on menu
        public void ProcessMatchmakingSessionTime()
        {
            // Without both config keys nothing changes, so the disabled overlay keeps its last
            // state.
            if (!ConfigManager.HasConfig("matchmaking_start_times") || !ConfigManager.HasConfig("matchmaking_end_times"))
            {
                return;
            }

            DateTime UTCNow = DateUtils.GetUTCNow();

            // Only the time of day is compared, so the windows repeat every UTC day.
            TimeSpan timeNowGMT = UTCNow.TimeOfDay;

            string sessionStartTime = "matchmaking_start_times".ToConfig<string>();
            string sessionEndTime = "matchmaking_end_times".ToConfig<string>();

            if (!string.IsNullOrEmpty(sessionStartTime) && !string.IsNullOrEmpty(sessionEndTime))
            {
                // Both configs are comma separated lists matched by position, the i-th start
                // pairing with the i-th end; lists of different lengths skip the whole update.
                string[] sessionStartTimes = sessionStartTime.Split(',');
                string[] sessionEndTimes = sessionEndTime.Split(',');

                if (sessionStartTimes.Length == sessionEndTimes.Length)
                {
                    bool inSession = false;
                    int nextSession = -1;

                    for (int i = 0; i < sessionStartTimes.Length; i++)
                    {
                        string startTime = sessionStartTimes[i];

                        string endTime = sessionEndTimes[i];

                        // TimeSpan.Parse throws on any entry it cannot parse, which aborts this
                        // check.
                        TimeSpan matchmakingTimeNextGMT = TimeSpan.Parse(startTime);
                        TimeSpan matchmakingTimeNextEndGMT = TimeSpan.Parse(endTime);

                        // Bounds are inclusive: with a window 09:00 to 11:00, both 09:00 and 11:00
                        // count as inside.
                        if (timeNowGMT >= matchmakingTimeNextGMT && timeNowGMT <= matchmakingTimeNextEndGMT)
                        {
                            inSession = true;
                            break;
                        }

                        // Keeps the first start in list order that is still later today.
                        if (matchmakingTimeNextGMT > timeNowGMT && nextSession == -1)
                        {
                            nextSession = i;
                        }
                    }

                    if (!inSession)
                    {
                        if(nextSession == -1) {
                            // No start remains today, so the wait runs to the first listed start
                            // tomorrow: with starts 09:00,18:00 at 21:00 it is 09:00 - 21:00 + 24h
                            // = 12h, shown as 12h 1m.
                            TimeSpan timeUntilNextSession = TimeSpan.Parse(sessionStartTimes[0]) - timeNowGMT + new TimeSpan(24, 0, 0);

                            fightButtonDisabledText.text = string.Format("{0}h {1}m",
                                timeUntilNextSession.Hours,
                                (timeUntilNextSession.Minutes + 1)
                            );
                        }
                        else {
                            // Example: starts 09:00,18:00 and ends 11:00,20:00 at 12:30 give
                            // nextSession 1 and a wait of 5h 30m, shown as 5h 31m because one
                            // minute is added to the minutes.
                            TimeSpan timeUntilNextSession = TimeSpan.Parse(sessionStartTimes[nextSession]) - timeNowGMT;

                            fightButtonDisabledText.text = string.Format("{0}h {1}m",
                                timeUntilNextSession.Hours,
                                (timeUntilNextSession.Minutes + 1)
                            );
                        }

                        // The overlay on the fight button shows only when the current time is
                        // outside every window.
                        fightButtonDisabled.gameObject.SetActive(true);
                    }
                    else
                    {
                        fightButtonDisabled.gameObject.SetActive(false);
                    }
                }
            }
        }

        public void EnableUnreadNewsRooster(bool enable)
        {
			this.newsFeedButton.EnableRooster (enable);
        }

		public void OnMultiplayerClick() {

			if (this.MultiplayerSelected != null) {

				this.MultiplayerSelected (this);

			}

		}
        public void OnRaidClick() {

            if (this.RaidSelected != null) {

                this.RaidSelected (this);

            }

        }

		public void OnTournamentClick() {

			if (this.TournamentSelected != null) {

				this.TournamentSelected (this);

			}

		}


		public void OnNewsFeedClick() {

            if (this.NewsFeedSelected != null) {

                this.NewsFeedSelected (this);

            }

        }

        public void EnableNewsButton(bool enable)
        {
            if(enable)
            {
                newsFeedButton.Enable();
            }
            else
            {
                newsFeedButton.Disable();
            }
        }

        public void AddMainMenuCapsule(Quaneno.Model.FightResultData fightResultData, int slotIndex)
        {
            // Only the first reward of the fight is shown; an empty Rewards list throws here.
            fighterRewardData = fightResultData.Rewards[0]; 
            SMReward smReward = StaticModelManager.GetStaticModel<SMReward>()[fighterRewardData.rewardId];
            Sprite item = CrateAssetBuilder.GetSmallSprite(smReward, fighterRewardData.rank);
            var icon = Instantiate(capsuleRewardIcon);
            var iconColoriser = icon.GetComponent<ImageColoriser>();
            icon.GetComponent<Image>().sprite = item;
            var colorMapTexture = AssetManager.GetUnityAsset<Texture>(smReward.ColorMapSmall.Id);
            iconColoriser.SetMaps(colorMapTexture, colorMapTexture);
            // Colours take the first three entries of each array as red, green and blue, with
            // alpha left at 1 by the Color constructor.
            var color0 = new Color(smReward.ColorPrimary0[0], smReward.ColorPrimary0[1], smReward.ColorPrimary0[2]);
            var color1 = new Color(smReward.ColorPrimary1[0], smReward.ColorPrimary1[1], smReward.ColorPrimary1[2]);
            iconColoriser.SetColors(color0, color1, color0, color0);
			// The icon is handed to the capsule container together with the capsule list slot for
			// slotIndex as its target.
			capsuleIconContainer.AddItem(icon, capsuleListView.GetCapsuleSlot(slotIndex), null);
        }

        public GoTweenFlow AnimateMainMenuCapsule()
        {
			var flow = capsuleIconContainer.Animate();
			// The container is shown only when the flow begins, not when it is built, so the
			// caller decides when the icons appear by starting the flow.
			flow.setOnBeginHandler(t => {
				capsuleIconContainer.Show();
			});
            flow.setOnCompleteHandler(OnCapsuleAnimationComplete);
			return flow;
        }

        private void OnCapsuleAnimationComplete(AbstractGoTween obj)
		{
            // After the capsule animation the capsule list reveals its hidden slots and the
            // ON_CRATE_APPEAR event is dispatched.
            capsuleListView.RevealHidden();
			DLSManager.DispatchEvent("ON_CRATE_APPEAR", null);
        }
        
		public void AddResultIcons(Quaneno.Model.FightResultData fightResultData)
		{
			int count = fightResultData.Result.RoundResults.Count;
            ResultIconViewType[] playerResults = new ResultIconViewType[count];
            ResultIconViewType[] opponentResults = new ResultIconViewType[count];

            // Each round's winner gets that round's icon type and the loser gets Loss; a draw
            // gives both sides Draw, and any other result type throws.
            for (int i = 0; i < count; i++)
            {
                var result = fightResultData.Result.RoundResults[i].ResultIconViewType;

                switch (fightResultData.Result.RoundResults[i].ResultType)
                {
                    case FightRoundResultType.Wins0:
                        playerResults[i] = result;
                        opponentResults[i] = ResultIconViewType.Loss;
                        break;
                    case FightRoundResultType.Wins1:
                        playerResults[i] = ResultIconViewType.Loss;
                        opponentResults[i] = result;
                        break;
                    case FightRoundResultType.Draw:
                        playerResults[i] = ResultIconViewType.Draw;
                        opponentResults[i] = ResultIconViewType.Draw;
                        break;
                    default:
                        throw new ArgumentOutOfRangeException();
                }
            }
            
            // PlayerIndex 0 selects the side 0 icons (Wins0), and any other value the side 1
            // icons.
            var viewTypes = fightResultData.PlayerIndex == 0 ? playerResults : opponentResults;
            var presentedViewTypes = new List<Sprite>();

            // Walking backwards keeps only Perfect, Victory and Timeout, so presentedViewTypes
            // lists scoring rounds from last to first and drops Loss and Draw.
            for (int i = viewTypes.Length - 1; i >= 0; i--)
            {
                var viewType = viewTypes[i];
                Sprite icon = null;
                if (viewType == ResultIconViewType.Perfect)
                {
                    icon = perfectIcon;
                }
                else if (viewType == ResultIconViewType.Victory)
                {
                    icon = victoryIcon;
                }
                else if (viewType == ResultIconViewType.Timeout)
                {
                    icon = timeoutIcon;
                }

                if (icon != null)
                {
                    presentedViewTypes.Add(icon);
                }
            }

            for (int i = presentedViewTypes.Count-1; i >= 0; i--)
            {
				var spriteResult = presentedViewTypes[i];
				// Example: rounds Victory, Loss, Perfect give presentedViewTypes [Perfect,
				// Victory]; with VictoryPoints 5, i=1 puts Victory at marker 3 and i=0 puts
				// Perfect at marker 4, so the latest round gets the highest marker. With
				// VictoryPoints 0 or less the count starts from 10, giving 8 and 9, and the clamp
				// keeps every index within markers 0 to 9.
				int index = fightResultData.VictoryPoints > 0 ? fightResultData.VictoryPoints - (i + 1) : 10 - (i + 1);
				index = Mathf.Clamp(index, 0, 9);
				// index is declared inside the loop body, so each callback captures its own value
				// and reveals its own marker.
				victoryIconContainer.CreateIconFromSprite(spriteResult, menuItemVictoryReward.GetVictoryMarkerAt(index), () => {
					menuItemVictoryReward.RevealResultIcon(index);
				});
            }
		}

        public GoTweenFlow AnimateResultIcons()
        {
			var flow = victoryIconContainer.Animate();
			// As with the capsules, the container is shown only once the flow begins; no
			// completion handler is attached here.
			flow.setOnBeginHandler(t => {
                victoryIconContainer.Show();
			});
			return flow;
        }

		public void HideResultIcons()
        {
			// Clears and hides both the capsule and the result icon containers.
			capsuleIconContainer.Clear();
			capsuleIconContainer.Hide();
			victoryIconContainer.Clear();
			victoryIconContainer.Hide();
        }

        public void HideCapsuleAtSlot(int slot)
        {
            capsuleListView.HideIconAt(slot);
        }
        
        public void HideResultIconsAfter()
        {
            menuItemVictoryReward.HideMarkersAfter();
        }

        public void UpdateVictoryCapsuleViewState() {

            // Before the tutorial is complete the victory capsule view is left in its current
            // state.
            if(Global.TutorialComplete) {
                menuItemVictoryReward.UpdateState();
            }

        }

        public void ShowFightButton()
        {
            if(fightButton != null)
            {
				fightButton.gameObject.SetActive(true);
            }
        }

        public void SetNewsButtonItem(NewsItem newsItem)
        {
            newsFeedButton.SetNewsItem(newsItem);
        }

        public void ShowRankInfo()
        {
            rankInfoView.Show();
        }

        public class Factory : GameObjectFactory<MainMenuView>, IViewFactory
        {
            /// <summary>
            /// Build returns the created view as IView, so generic view code can construct the menu
            /// through IViewFactory.
            /// </summary>
            public IView Build()
            {
                return Create();
            }
        }
    }
}
