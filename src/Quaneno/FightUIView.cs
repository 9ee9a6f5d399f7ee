/*
 * Drives the in-fight overlay: the two fighter HUDs, clock, round label, launch buttons, shield,
 * emotes, chat and swipe input. Initialize picks which team's first fighter is the user and which
 * HUD shows them, then subscribes to fighter, fight, cutscene and swipe-area events. While the
 * tutorial is incomplete it also registers named DLS actions that switch parts of the HUD on and
 * off. The owner calls UpdateAll to refresh the clock and controls. FinalizeAll must be called
 * when done, because it removes every subscription Initialize made.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Zenject;
using System;
using Pellabex.DLS;
using Proyecto26;
using Pellabex.Utils;
using Pellabex.Quaneno.Enjin;
using TMPro;
using Pellabex.UI;

namespace Pellabex.Quaneno
{
	public class FightUIView : MonoBehaviour, INavigableObject
	{
		/// <summary>
		/// Zenject factory that creates the view and makes it the active view of the container
		/// injected under the id "UpperLayer".
		/// </summary>
		public class Factory : GameObjectFactory<FightUIView>
		{
			[Inject(Id = "UpperLayer")]
			private IViewContainer parent;

			/// <summary>
			/// Sets the view as active before returning it, so callers get a view that is already
			/// shown in that container.
			/// </summary>
			public override FightUIView Create ()
			{
				var view = base.Create ();
				parent.SetActiveView (view);
				return view;
			}
		}

		public delegate void EmoteHandler (string emoteId);

		public delegate void ExitButtonEventHandler ();

		public FighterHUDView leftHUDView;
		public FighterHUDView rightHUDView;
		public LaunchButtonsView launchButtonsView;
		public TextMeshProUGUI clockText;
		public TextMeshProUGUI roundText;
		public EmoteView emoteView;
		public ShieldView shieldView;
		public RectTransform damageContainer;
		public GameObject opponentInOutMessage;
		public TextMeshProUGUI opponentInOutMessageText;
		public GameObject chat;
		/// <summary>
		/// Set in Initialize; the clock in UpdateAll, the round handlers and FinalizeAll all read
		/// it, so Initialize must run before any of them.
		/// </summary>
		Fight fight;
		GameController gameController;

		public event ExitButtonEventHandler OnExitButton;
		public event EmoteHandler OnEmote;

		/// <summary>
		/// User and opponent HUDs are aliases of leftHUDView and rightHUDView, swapped when
		/// flipFighters is true.
		/// </summary>
		FighterHUDView userHUDView;
		FighterHUDView opponentHUDView;
		Fighter userFighter;
		Fighter opponentFighter;

		bool showControls;
		bool realtime=false;
		[Inject]
		private CameraController cameraController;
		[Inject]
		private User user;
		[Inject]
		Pellabex.Signals.CutsceneStart cutsceneStart;
		[Inject]
		Pellabex.Signals.CutsceneEnd cutsceneEnd;

		/// <summary>
		/// Set by HideBlock and cleared by ShowBlock; Fight_OnRoundStarted checks it so a hidden
		/// shield stays hidden when the next round starts.
		/// </summary>
		bool hideShield;
		/// <summary>
		/// While true, ShowUI does nothing, so round starts cannot bring the HUD back until
		/// EnableHUD runs.
		/// </summary>
		bool HUDdisabled;
		/// <summary>
		/// When true the user is on team 1 and shown on the right, so on-screen swipe directions
		/// are mirrored before reaching the game controller.
		/// </summary>
		bool flipFighters;
		public Transform gameControlsContainer;
		public Button exitButton;
		public SwipeAreaView swipeArea;
		public Image goArrow;
		bool swipeRightEnabled;
		bool swipeLeftEnabled;

		bool scrollerMode = false;

		Dictionary<string, MapInfoLoot> loots;

		void Start(){
		}

		/// <summary>
		/// Wires the view to one fight; each event added here is removed in FinalizeAll, so the two
		/// lists must change together.
		/// </summary>
		public void Initialize(Fight fight, bool flipFighters, GameController gameController, bool showControls, bool showChat, Transform leftHead, Transform rightHead, bool scrollerMode, bool realtime){
			this.fight = fight;
			this.gameController = gameController;
			this.showControls = showControls;
			this.realtime = realtime;
			this.flipFighters = flipFighters;
			this.scrollerMode = scrollerMode;

			exitButton.gameObject.SetActive (gameController.ExitEnabled);

			// Scroller mode sets only the user fighter, so opponentFighter and opponentHUDView
			// stay null and every later use of them is guarded by !scrollerMode or a null check.
			if (scrollerMode) {
				this.userFighter = fight.Teams [0].Fighters [0];
				this.userHUDView = leftHUDView;
			} else if (!flipFighters){
				this.userFighter = fight.Teams[0].Fighters[0];
				this.userHUDView = leftHUDView;
				this.opponentFighter = fight.Teams [1].Fighters [0];
				this.opponentHUDView = rightHUDView;
			} else {
				this.userFighter = fight.Teams [1].Fighters [0];
				this.userHUDView = rightHUDView;
				this.opponentFighter = fight.Teams[0].Fighters[0];
				this.opponentHUDView = leftHUDView;
			}

			userFighter.OnMoveStarted += Fighter_OnMoveStarted;
			userFighter.OnSwipe += Fighter_OnSwipe;

			// The last argument is true when the fighter's user is not Global.User or the fight is
			// not realtime.
			leftHUDView.Initialize (userFighter, fight, true, (userFighter.User.Id != Global.User.Id || !realtime));

			// Only outside scroller mode is there an opponent for the emote view and right HUD;
			// emotes stay visible only for realtime fights with controls.
			if (!scrollerMode) {
				emoteView.Initialize (userFighter, opponentFighter, leftHead, rightHead, cameraController.UiCamera, user.Fighter.Emotes, flipFighters);
				emoteView.OnEmote += EmoteView_OnEmote;
				rightHUDView.Initialize (opponentFighter, fight, false, (opponentFighter.User.Id != Global.User.Id || !realtime));
				if (!realtime || !showControls) {
					emoteView.Hide ();
				}
			} else {
				emoteView.Hide ();
				rightHUDView.Hide ();
			}
			if (showControls) {
				launchButtonsView.Initialize (gameController, userFighter.Deck);
			} else {
				launchButtonsView.Hide ();
			}

			if (showChat) {
				// Collects the ids of whichever fighters have a user; in scroller mode this holds
				// only the user's id.
				List<int> userIds = new List<int> ();
				if (userFighter != null && userFighter.User != null)
					userIds.Add (userFighter.User.Id);
				if (opponentFighter != null && opponentFighter.User != null)
					userIds.Add (opponentFighter.User.Id);
				
				chat.GetComponent<Controller.ChatController> ().Init(userIds);
				ShowChat ();
			} else {
				HideChat ();
			}

			fight.OnRoundFinished += Fight_OnRoundFinished;
			fight.OnRoundStarted += Fight_OnRoundStarted;
			cutsceneStart.Event += CutsceneStartOnEvent;
			cutsceneEnd.Event += CutsceneEndOnEvent;
			// Launch buttons start hidden even when just initialized; Fight_OnRoundStarted shows
			// them if showControls is set.
			launchButtonsView.Hide ();

			shieldView.Initialize (gameController, userFighter.tacticRunner);
			shieldView.Hide ();
			HUDdisabled = false;
			swipeRightEnabled = true;
			swipeLeftEnabled = true;

			goArrow.gameObject.SetActive (false);

			// Each swipe goes both to this view, which forwards it to the game controller, and to
			// the shield view.
			swipeArea.OnSwipeLeft += SwipeArea_OnSwipeLeft;
			swipeArea.OnSwipeRight += SwipeArea_OnSwipeRight;
			swipeArea.OnSwipeLeft += shieldView.OnSwipe;
			swipeArea.OnSwipeRight += shieldView.OnSwipe;
			swipeArea.OnSwipeFinished += shieldView.OnSwipeFinished;

			// These actions exist only while the tutorial is incomplete; FinalizeAll unregisters
			// names under the same Global.TutorialComplete check, so a new action needs a matching
			// Unregister there.
			if (!Global.TutorialComplete) {
				// Register DLS Actions
				DLSManager.RegisterAction ("FightView.EnableHUD", EnableHUD);
				DLSManager.RegisterAction ("FightView.DisableHUD", DisableHUD);
                
				DLSManager.RegisterAction ("FightView.HideGameControls", HideGameControls);
				DLSManager.RegisterAction ("FightView.ShowGameControls", ShowGameControls);

				DLSManager.RegisterAction ("FightView.EnableBlock", EnableBlock);
				DLSManager.RegisterAction ("FightView.HideBlock", HideBlock);
				DLSManager.RegisterAction ("FightView.ShowBlock", ShowBlock);

				DLSManager.RegisterAction ("FightView.HideHoldText", HideHoldText);
				DLSManager.RegisterAction ("FightView.ShowHoldText", ShowHoldText);

				DLSManager.RegisterAction ("FightView.DisableBlock", DisableBlock);

				DLSManager.RegisterAction ("FightView.HideEmoteView", emoteView.Hide);
				DLSManager.RegisterAction ("FightView.HideRank", HideRank);
				DLSManager.RegisterAction ("FightView.ShowEmoteView", emoteView.Show);
				DLSManager.RegisterAction<string> ("FightView.ShowUserEmote", emoteView.ShowUserEmote);
				DLSManager.RegisterAction<string> ("FightView.ShowOpponentEmote", emoteView.ShowOpponentEmote);
				DLSManager.RegisterAction<bool> ("FightView.ShowHealthUI", ShowHealthUI);
				DLSManager.RegisterAction ("FightView.ShowUserName", ShowUserName);
				DLSManager.RegisterAction ("FightView.ShowOpponentName", ShowOpponentName);
				DLSManager.RegisterAction ("FightView.ShowResultIcons", ShowResultIcons);
				DLSManager.RegisterAction<bool> ("FightView.EnableSwipeLeft", EnableSwipeLeft);
				DLSManager.RegisterAction<bool> ("FightView.EnableSwipeRight", EnableSwipeRight);
			}
		}

		public void ShowGoArrow(){
			goArrow.gameObject.SetActive (true);
		}

		public void HideGoArrow(){
			goArrow.gameObject.SetActive (false);
		}

		void Fighter_OnSwipe (Side direction)
		{
			swipeArea.UpdateSwipe ();
		}

		/// <summary>
		/// Any move whose id does not contain "dash_" clears the swipe area; dash moves leave it as
		/// it is.
		/// </summary>
		void Fighter_OnMoveStarted (Fighter fighter, Move move)
		{
			if (!move.id.Contains ("dash_")) {
				swipeArea.Clear ();
			}
		}

		/// <summary>
		/// Does nothing while swipeRightEnabled is false; the DLS event fires with the on-screen
		/// direction, and the game controller gets the mirrored direction when fighters are
		/// flipped.
		/// </summary>
		void SwipeArea_OnSwipeRight ()
		{
			if (swipeRightEnabled) {
				DLSManager.DispatchEvent ("ON_SWIPE_RIGHT");
				if (flipFighters)
					gameController.SwipeLeft ();
				else
					gameController.SwipeRight ();
			}
		}

		/// <summary>
		/// Mirror of SwipeArea_OnSwipeRight: with flipFighters an on-screen left swipe calls
		/// SwipeRight.
		/// </summary>
		void SwipeArea_OnSwipeLeft ()
		{
			if (swipeLeftEnabled) {
				DLSManager.DispatchEvent ("ON_SWIPE_LEFT");
				if (flipFighters)
					gameController.SwipeRight ();
				else
					gameController.SwipeLeft ();
			}
		}

		public void SetUsername(string username){
			leftHUDView.SetName (username);
		}

		private void EnableSwipeLeft (bool isEnabled)
		{
			swipeLeftEnabled = isEnabled;
		}

		private void EnableSwipeRight (bool isEnabled)
		{
			swipeRightEnabled = isEnabled;
		}

		/// <summary>
		/// Re-initializes the right HUD for the new fighter using the same flag rule as Initialize.
		/// </summary>
		public void ReplaceOpponent(Fighter fighter){
			opponentFighter = fighter;
			rightHUDView.Initialize (opponentFighter, fight, false, (opponentFighter.User.Id != Global.User.Id || !realtime));
		}

		void CutsceneEndOnEvent()
		{
			HideCutsceneUI ();
		}

		void CutsceneStartOnEvent(Transform left, Transform right)
		{
			ShowCutsceneUI (left, right);
		}

		/// <summary>
		/// Hides the controls and clock during a cutscene; emotes are shown only when realtime,
		/// showControls and the tutorial is complete.
		/// </summary>
		void ShowCutsceneUI(Transform left, Transform right)
		{
			leftHUDView.EnableCutsceneMode ();
			rightHUDView.EnableCutsceneMode ();
			gameControlsContainer.gameObject.SetActive(false);
			clockText.gameObject.SetActive (false);
			if (realtime && showControls && Global.TutorialComplete)
				emoteView.Show ();
			emoteView.EnableCutsceneMode (left, right);
		}

		/// <summary>
		/// Restores controls and clock but does not show the emote view again; ShowUI decides that
		/// on the next round start.
		/// </summary>
		void HideCutsceneUI()
		{
			leftHUDView.DisableCutsceneMode ();
			rightHUDView.DisableCutsceneMode ();
			gameControlsContainer.gameObject.SetActive(true);
			clockText.gameObject.SetActive (true);
			emoteView.DisableCutsceneMode ();
		}

		/// <summary>
		/// Relays the emote view's choice to this view's OnEmote subscribers, if any.
		/// </summary>
		void EmoteView_OnEmote (string emoteId)
		{
			if (OnEmote != null)
				OnEmote (emoteId);
		}

		public void ShowEmote (int userId, string emoteId)
		{
			emoteView.ShowEmote (userId, emoteId);
		}

		public void ShowDamage (int userId, int damage, bool blocked)
		{
		}

		void EnableBlock(){
			shieldView.SetBlockEnabled (true);
			shieldView.SetGumEnable(true);
			shieldView.Show ();
		}

		void DisableBlock(){
			shieldView.SetBlockEnabled (false);
			shieldView.SetGumEnable(false);
		}

		void ShowHoldText(){
			shieldView.ShowHoldText (true);
		}

		void HideHoldText(){
			shieldView.ShowHoldText (false);
		}

		void HideBlock(){
			hideShield = true;
			userFighter.tacticRunner.StopBlocking ();
			shieldView.Hide ();
		}

		void ShowBlock(){
			hideShield = false;
			shieldView.Show ();
		}

		void ShowChat()
		{
			chat.gameObject.SetActive(true);
		}

		void HideChat()
		{
			chat.gameObject.SetActive(false);
		}

		public void ShowOpponentInMessage()
		{
			ShowOpponentInOutMessage("opponent_in");
		}

		public void ShowOpponentOutMessage()
		{
			ShowOpponentInOutMessage("opponent_out");
		}

		/// <summary>
		/// Fades the message in over 0.5, holds 1 and fades out over 0.5, about 2 seconds in all,
		/// using time-scale-independent updates so it plays while game time is scaled.
		/// </summary>
		void ShowOpponentInOutMessage(string localeId)
		{
			opponentInOutMessageText.SetLocale(localeId);
			var tweeningItem = opponentInOutMessage.GetComponent<CanvasGroup>();
			tweeningItem.alpha = 0;
			opponentInOutMessage.SetActive(true);
			
			// Kills tweens already running on the canvas group, so a second message restarts the
			// fade rather than overlapping the first.
			Go.killAllTweensWithTarget(tweeningItem);
			var chain = new GoTweenChain();
			var fadeIn = Go.to(tweeningItem, 0.5f, new GoTweenConfig().floatProp("alpha", 1).setUpdateType(GoUpdateType.TimeScaleIndependentUpdate).setEaseType(GoEaseType.QuadOut));
			var fadeOut = Go.to(tweeningItem, 0.5f, new GoTweenConfig().floatProp("alpha", 0).setUpdateType(GoUpdateType.TimeScaleIndependentUpdate).setEaseType(GoEaseType.QuadOut));
			
			chain.append(fadeIn);
			chain.appendDelay(1f);
			chain.append(fadeOut);
			chain.setOnCompleteHandler (x => OnOpponentInOutMessageTweenComplete (x));
			chain.play();
		}


		/// <summary>
		/// Destroys the finished chain and deactivates the message object until the next call.
		/// </summary>
		void OnOpponentInOutMessageTweenComplete(AbstractGoTween tween)
		{
			tween.destroy();
			opponentInOutMessage.SetActive(false);
		}

		/// <summary>
		/// Shows the localized round number growing from scale 0 after delay, then a linked tween
		/// whose start swaps the text to the fight text and resets scale to 0.
		/// </summary>
		public void ShowRoundLabel(int round, int delay)
		{
			roundText.SetLocale("round_intro_text", false, new LocaleParam(round.ToString()));
			roundText.gameObject.SetActive(true);
			roundText.gameObject.transform.localScale = new Vector3 (0, 0, 0);

			Tween start = new Tween(roundText.gameObject.transform,
				"localScale",
				new Vector3 (1, 1, 1),
				30,
				TweenFunction.InQuad, delay);

			Tween end = new Tween (roundText.gameObject.transform,
				"localScale",
				new Vector3 (1, 1, 1),
				30, TweenFunction.InQuad, 30);

			end.Start += delegate(Pellabex.Utils.Tween tween) {
				// Unity's Equals(null) is true for a destroyed object, so the text is not touched
				// if the label was destroyed before the linked tween started.
				if (!roundText.gameObject.Equals(null))
				{
					roundText.SetLocale("round_fight_text");
					roundText.gameObject.transform.localScale = new Vector3 (0, 0, 0);
				}
			};

			start.Link (end);

			TweenSystem.AddTween(start);
		}

		public void ShowLabel(FightLabel value)
		{
			cameraController.GetCamera<EndOfRoundCamera>().SetLabel(value);
		}

		/// <summary>
		/// With delay, the label is deactivated 1 second later through CoroutineManager; otherwise
		/// at once.
		/// </summary>
		public void HideLabels(bool delay)
		{
			if (delay)
			{
				CoroutineManager.Instance.DelayCall(() => { roundText.gameObject.SetActive(false); }, 1f);
			}
			else
			{
				roundText.gameObject.SetActive(false);
			}
		}

		// Handler for Fight.OnRoundStarted event
		void Fight_OnRoundStarted ()
		{
			if (showControls) {
				launchButtonsView.Show ();
				if (!hideShield) {
					shieldView.Show ();
				} else {
					shieldView.Hide ();
				}
			}

			leftHUDView.ShowMoveStack ();
			rightHUDView.ShowMoveStack ();

			ShowUI ();
		}

		/// <summary>
		/// winnerIndex -1 marks a draw on both HUDs; 0 sets the result on the user's HUD; any other
		/// index sets it on the opponent's HUD unless in scroller mode.
		/// </summary>
		void Fight_OnRoundFinished (bool fightFinished, int winnerIndex, ResultIconViewType type)
		{
			launchButtonsView.Hide ();
			leftHUDView.HideMoveStack ();
			if (!scrollerMode)
				rightHUDView.HideMoveStack ();
			shieldView.Hide ();

			if (winnerIndex == -1) {
				leftHUDView.SetResult (ResultIconViewType.Draw);
				rightHUDView.SetResult (ResultIconViewType.Draw);
			} else if (winnerIndex==0) {
				userHUDView.SetResult (type);
			} else if (!scrollerMode){
				opponentHUDView.SetResult (type);
			}
		}

		/// <summary>
		/// The clock shows RemainingRoundTime divided by 60 and rounded up, so 125 shows 3 and 60
		/// shows 1; with the timer off it is blank.
		/// </summary>
		public void UpdateAll(bool predictive)
		{
			if (fight.TimerEnabled) {
				float t = Mathf.Ceil(fight.RemainingRoundTime () / 60f);
				clockText.text = t.ToString();
			} else {
				clockText.text = string.Empty;
			}
			launchButtonsView.UpdateAll (predictive);
			shieldView.UpdateAll (predictive);
		}

		public void OnExitButtonClick ()
		{
			Exit ();
		}

		void Exit ()
		{
			if (OnExitButton != null)
				OnExitButton ();
		}

		/// <summary>
		/// Undoes Initialize: removes every fighter, swipe, fight and cutscene subscription and
		/// finalizes child views. The right HUD is finalized only outside scroller mode and launch
		/// buttons only when showControls was set.
		/// </summary>
		public void FinalizeAll()
		{
			// Unsubscribe Enjin events
			if (userFighter != null){
				userFighter.OnMoveStarted -= Fighter_OnMoveStarted;
				userFighter.OnSwipe -= Fighter_OnSwipe;
			}

			TweenSystem.RemoveAll ();

			swipeArea.OnSwipeLeft -= SwipeArea_OnSwipeLeft;
			swipeArea.OnSwipeRight -= SwipeArea_OnSwipeRight;
			swipeArea.OnSwipeLeft -= shieldView.OnSwipe;
			swipeArea.OnSwipeRight -= shieldView.OnSwipe;
			swipeArea.OnSwipeFinished -= shieldView.OnSwipeFinished;
			fight.OnRoundFinished -= Fight_OnRoundFinished;
			fight.OnRoundStarted -= Fight_OnRoundStarted;
			cutsceneStart.Event -= CutsceneStartOnEvent;
			cutsceneEnd.Event -= CutsceneEndOnEvent;
			leftHUDView.FinalizeAll ();
			if (!scrollerMode)
				rightHUDView.FinalizeAll ();
			if (showControls) {
				launchButtonsView.FinalizeAll ();
			}
			cameraController.FinalizeAll ();
            emoteView.FinalizeAll();
			if (!Global.TutorialComplete) {
				// UnRegister DLS Actions
				DLSManager.Unregister ("FightView.EnableHUD");
				DLSManager.Unregister ("FightView.DisableHUD");

				DLSManager.Unregister ("FightView.ShowGameControls");
				DLSManager.Unregister ("FightView.HideGameControls");

				DLSManager.Unregister ("FightView.EnableBlock");
				DLSManager.Unregister ("FightView.DisableBlock");
				DLSManager.Unregister ("FightView.HideBlock");
				DLSManager.Unregister ("FightView.ShowBlock");

				DLSManager.Unregister ("FightView.HideEmoteView");
				DLSManager.Unregister ("FightView.ShowEmoteView");
				DLSManager.Unregister ("FightView.ShowUserEmote");
				DLSManager.Unregister ("FightView.ShowOpponentEmote");
				DLSManager.Unregister ("FightView.ShowHealthUI");
				DLSManager.Unregister ("FightView.ShowUserName");
				DLSManager.Unregister ("FightView.ShowOpponentName");
				DLSManager.Unregister ("FightView.ShowResultIcons");
				DLSManager.Unregister ("FightView.EnableSwipeRight");
				DLSManager.Unregister ("FightView.EnableSwipeLeft");
				DLSManager.Unregister ("FightView.HideHoldText");
				DLSManager.Unregister ("FightView.ShowHoldText");
			}
		}

		public void ShowGameControls ()
		{
			gameControlsContainer.gameObject.SetActive(true);
		}

		public void HideGameControls ()
		{
			gameControlsContainer.gameObject.SetActive(false);
		}

		/// <summary>
		/// Hides first, then sets the flag, so a later ShowUI from a round start leaves the HUD
		/// hidden.
		/// </summary>
		public void DisableHUD ()
		{
			HideUI ();
			HUDdisabled = true;
		}

		/// <summary>
		/// Clears the flag before ShowUI, since ShowUI does nothing while HUDdisabled is true.
		/// </summary>
		public void EnableHUD ()
		{
			HUDdisabled = false;
			ShowUI ();
		}

		public void HideRank ()
		{
			leftHUDView.HideRank ();
			rightHUDView.HideRank ();
		}

		/// <summary>
		/// The exit button is not forced off here; it follows gameController.ExitEnabled, as it
		/// does in ShowUI.
		/// </summary>
		public void HideUI ()
		{
			leftHUDView.Hide ();
			rightHUDView.Hide ();
			gameControlsContainer.gameObject.SetActive(false);
			clockText.gameObject.SetActive (false);
            emoteView.Hide();
			if (gameController != null) {
				exitButton.gameObject.SetActive (gameController.ExitEnabled);
			}
		}

		public void ShowHealthUI (bool firstAppearance = false)
		{
			leftHUDView.ShowHealthBar (firstAppearance);
			rightHUDView.ShowHealthBar (firstAppearance);
		}

		public void ShowResultIcons ()
		{
			leftHUDView.ShowResultIcons ();
			rightHUDView.ShowResultIcons ();
		}

		public void ShowUserName ()
		{
			leftHUDView.UpdateUserName (Global.User.Name);
			leftHUDView.ShowUserName ();
		}

		public void ShowOpponentName ()
		{
			rightHUDView.ShowUserName ();
		}

		/// <summary>
		/// Shows the HUD, controls and clock unless DisableHUD is in effect; the right HUD stays
		/// hidden in scroller mode.
		/// </summary>
		void ShowUI ()
		{	
			if (!HUDdisabled) {
				leftHUDView.Show ();
				if (!scrollerMode)
					rightHUDView.Show ();
				ShowGameControls ();
				clockText.gameObject.SetActive (true);
				if (gameController != null) {
					exitButton.gameObject.SetActive (gameController.ExitEnabled);
				}
				// Emotes need a realtime fight with controls, outside scroller mode and after the
				// tutorial.
				if (realtime && showControls && !scrollerMode && Global.TutorialComplete)
					emoteView.Show ();
			}
		}

		public void DisableExitButton ()
		{
			exitButton.gameObject.SetActive (false);
		}

		/// <summary>
		/// Explicit INavigableObject members that return this MonoBehaviour's own transform and
		/// gameObject.
		/// </summary>
		Transform INavigableObject.transform {
			get {
				return transform;
			}
		}

		GameObject INavigableObject.gameObject {
			get {
				return gameObject;
			}
		}
	}
}
