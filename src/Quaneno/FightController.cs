using System.Collections;
using System.Collections.Generic;
using Pellabex.Assets;
using Pellabex.Audio;
using Pellabex.DLS;
using Pellabex.Quaneno.Enjin;
using Pellabex.Quaneno.Net;
using Pellabex.UI;
using Pellabex.Utils;
using UnityEngine;
using Zenject;

namespace Pellabex.Quaneno
{
	/// <summary>
	/// Runs one fight: builds the Enjin fight from the config, then each frame takes the game
	/// controller's updates, applies their tactics and steps the fight once per update, and
	/// redraws the world and the HUD. Rounds are staged in fight ticks (intro, round label,
	/// round end), so every client of a network fight stages them on the same frame.
	/// </summary>
	public class FightController
	{
		public class Factory : Factory<GameController, FightController>
		{
		}

		// Arena and round rules.
		private const int ARENA_WIDTH = 1000;
		private const int ARENA_DEPTH = 1000;
		private const int ROUND_COUNT = 3;
		private const int ROUND_DURATION = 60 * 60;
		private const int ATTACKER_IMPACT_FREEZE = 3;
		private const int DEFENDER_IMPACT_FREEZE = 3;
		private const int BLOCK_DAMAGE_PERCENT = 30;
		private const float GRAB_DISTANCE_THRESHOLD = 50f;

		// Staging, in fight ticks (60 a second).
		private const int INTRO_TICKS = 300;
		private const int ROUND_LABEL_TICKS = 90;
		private const int ROUND_END_TICKS = 360;
		private const int STAGE_WALK_TICKS = 120;

		private enum Phase
		{
			Waiting,
			Intro,
			RoundLabel,
			Fighting,
			RoundOver,
			Walking,
			Finished
		}

		[Inject]
		private ChangeToMenuCommand changeToMenuCommand;

		[Inject]
		private PopupFactory popupFactory;

		[Inject]
		private ChangeToReconnectLobbyCommand changeToReconnectLobbyCommand;

		public Fight fight;

		private readonly GameController gameController;
		private FightControllerConfig config;
		private FightUIView uiView;
		private FightGameView gameView;
		private Team[] teams;
		private Dictionary<int, Fighter> fighters = new Dictionary<int, Fighter>();
		private int userTeamIndex;
		private bool scrollerMode;

		private Phase phase;
		private int phaseTicks;
		private bool startRequested;
		private bool ready;
		private bool lastRoundFinished;
		private uint tickCount;
		private Coroutine loop;
		private bool exiting;

		public FightController(GameController gameController)
		{
			this.gameController = gameController;
		}

		public Fighter UserFighter
		{
			get { return teams[userTeamIndex].Fighters[0]; }
		}

		public IDictionary<int, Fighter> Fighters
		{
			get { return fighters; }
		}

		public bool IsTournamentFight
		{
			get { return config.tournament; }
		}

		public bool IsCooperative
		{
			get { return config.cooperative; }
		}

		public bool IsObserver
		{
			get { return config.observer; }
		}

		public void SetUIView(FightUIView uiView)
		{
			this.uiView = uiView;
		}

		public void SetGameView(FightGameView gameView)
		{
			this.gameView = gameView;
		}

		/// <summary>
		/// Builds the fight and both views. A tutorial config names no opponent, so one is made
		/// here; a scroller config brings its opponents stage by stage in scrollerNode.
		/// </summary>
		public void Initialize(FightControllerConfig config)
		{
			this.config = config;
			scrollerMode = config.scrollerNode != null;
			userTeamIndex = config.userAtLeft ? 0 : 1;
			Global.TrainingMode = config.training;

			// R2 must be seeded before the teams get their keep-out tactics.
			SeededRandom.Init(config.seed);
			SeededRandom.InitFightGenerator(config.seed);

			fight = new Fight();
			fight.Width = ARENA_WIDTH;
			fight.Depth = ARENA_DEPTH;

			teams = new Team[2];
			teams[0] = new Team(config.teams[0], fight);
			if (scrollerMode)
			{
				teams[1] = new Team(1, 1, config.scrollerNode.stages[0], fight);
			}
			else if (config.teams.Length > 1 && config.teams[1] != null)
			{
				teams[1] = new Team(config.teams[1], fight);
			}
			else
			{
				TeamConfig opponentTeam = new TeamConfig(1, 1);
				opponentTeam.AddFighter(new FighterConfig(CreateTutorialOpponent(), new Point3D(90, 180, 90), "scarecrow", true));
				teams[1] = new Team(opponentTeam, fight);
			}

			int roundCount = scrollerMode ? config.scrollerNode.stages.Length : ROUND_COUNT;
			fight.Initialize(ARENA_WIDTH, ARENA_DEPTH, roundCount, ROUND_DURATION, teams, ATTACKER_IMPACT_FREEZE, DEFENDER_IMPACT_FREEZE, BLOCK_DAMAGE_PERCENT, GRAB_DISTANCE_THRESHOLD, scrollerMode);
			IndexFighters(teams[0]);
			IndexFighters(teams[1]);

			fight.OnRoundFinished += Fight_OnRoundFinished;
			fight.OnSoundEvent += Fight_OnSoundEvent;

			if (!string.IsNullOrEmpty(config.dls))
			{
				DLSManager.ProcessDLSData(AssetManager.GetUnityAsset<TextAsset>(config.dls).text);
			}

			gameController.OnFightStartRequested += GameController_OnFightStartRequested;
			gameController.Initialize(this);

			if (scrollerMode)
			{
				MapScrollerGameController scrollerGameController = gameController as MapScrollerGameController;
				scrollerGameController.ClearOpponents();
				AddScrollerOpponents(0);
			}

			bool flipFighters = userTeamIndex == 1;
			gameView.Initialize(fight, flipFighters, teams, scrollerMode, gameController);
			fight.OnSynchronizeAnimations += gameView.SynchronizeAnimations;
			if (scrollerMode)
			{
				gameView.InitialiseScrollMode(config);
				gameView.OnTapOnGround += GameView_OnTapOnGround;
				gameView.OnFighterSelected += GameView_OnFighterSelected;
				fight.OnFightersConfront += gameView.SetFighterContainer;
			}

			bool realtime = gameController is NetworkGameController;
			uiView.Initialize(fight, flipFighters, gameController, !config.observer, realtime && !config.observer, gameView.LeftFighterHead, gameView.RightFighterHead, scrollerMode, realtime);
			uiView.OnExitButton += ExitFight;
			uiView.OnEmote += gameController.AddEmote;

			phase = Phase.Waiting;
			loop = PersistentSingleton<CoroutineManager>.Instance.ExternalStartCoroutine(Loop());
		}

		/// <summary>
		/// The cutscenes are loaded and the cameras are back: the intro may start.
		/// </summary>
		public void FightReady()
		{
			ready = true;
		}

		private void GameController_OnFightStartRequested()
		{
			startRequested = true;
		}

		/// <summary>
		/// Scroller: a tap on the ground walks the user there (views are in hundredths of fight
		/// units).
		/// </summary>
		private void GameView_OnTapOnGround(Vector3 position)
		{
			UserFighter.ProcessGroundTap(new Point3D(position.x * 100f, position.y * 100f, position.z * 100f));
		}

		private void GameView_OnFighterSelected(Fighter fighter)
		{
			fight.FighterSelected(fighter);
		}

		private void IndexFighters(Team team)
		{
			for (int i = 0; i < team.Fighters.Length; i++)
			{
				Fighter fighter = team.Fighters[i];
				if (fighter.User != null)
				{
					fighters[fighter.User.Id] = fighter;
				}
			}
		}

		/// <summary>
		/// The tutorial's training dummy: a local user, as map opponents are, with no loadout.
		/// </summary>
		private User CreateTutorialOpponent()
		{
			User user = new User(-2, LocalisationManager.GetLocale("training_opponent_name"));
			UserData userData = new UserData();
			userData.id = user.Id;
			userData.name = user.Name;
			userData.fighter = new FighterData();
			userData.fighter.classId = "scarecrow";
			userData.fighter.level = 1;
			userData.fighter.dyes = new FighterDyeData[0];
			userData.fighter.emotes = new FighterEmoteData[0];
			userData.fighter.equipments = new FighterEquipmentData[0];
			userData.fighter.tactics = new FighterTacticData[0];
			user.Init(userData, null);
			return user;
		}

		private void AddScrollerOpponents(int stageIndex)
		{
			MapScrollerGameController scrollerGameController = gameController as MapScrollerGameController;
			ScrollerNodeStage stage = config.scrollerNode.stages[stageIndex];
			for (int i = 0; i < stage.fighterUsers.Length; i++)
			{
				scrollerGameController.AddOpponents(teams[1].Fighters[i], StaticModelManager.GetStaticModelObject<SMMapNodeOpponent>(stage.fighterUsers[i].opponentId));
			}
		}

		/// <summary>
		/// One frame: a null list from the game controller means no input has arrived yet (network),
		/// so only the prediction moves on; otherwise each update is one fight tick. No tick is
		/// taken before FightReady, so a rejoined fight's history is staged from its first tick.
		/// </summary>
		private IEnumerator Loop()
		{
			while (!exiting)
			{
				List<FightUpdateMessage> updates = ready ? gameController.GetUpdates() : null;
				if (updates == null)
				{
					if (fight.State == FightState.Fighting)
					{
						fight.PredictiveUpdate();
					}
					gameView.UpdateAll(true);
					uiView.UpdateAll(true);
					gameController.PostUpdate(true);
				}
				else
				{
					for (int i = 0; i < updates.Count && !exiting; i++)
					{
						Tick(updates[i]);
					}
					if (exiting)
					{
						yield break;
					}
					gameView.UpdateAll(false);
					uiView.UpdateAll(false);
					gameController.PostUpdate(false);
				}

				TweenSystem.UpdateAll();

				yield return null;
			}
		}

		private void Tick(FightUpdateMessage update)
		{
			if (update != null && update.data != null)
			{
				for (int i = 0; i < update.data.Length; i++)
				{
					Fighter fighter;
					if (fighters.TryGetValue(update.data[i].id, out fighter))
					{
						for (int j = 0; j < update.data[i].tactics.Length; j++)
						{
							string tacticId = update.data[i].tactics[j];
							fighter.AddTactic(tacticId, fighter.GetLevelForTactic(tacticId));
						}
					}
				}
			}

			if (phase != Phase.Finished)
			{
				fight.Update();
				tickCount++;
			}
			gameController.Update();
			Stage();
		}

		/// <summary>
		/// Moves the staging on by one tick.
		/// </summary>
		private void Stage()
		{
			phaseTicks++;
			switch (phase)
			{
				case Phase.Waiting:
					if (ready && startRequested)
					{
						fight.PrepareRound();
						if (scrollerMode)
						{
							ShowRoundLabel();
						}
						else
						{
							gameView.ShowIntroCamera();
							SetPhase(Phase.Intro);
						}
					}
					break;

				case Phase.Intro:
					if (phaseTicks >= INTRO_TICKS)
					{
						gameView.ChangeCamera(true);
						ShowRoundLabel();
					}
					break;

				case Phase.RoundLabel:
					if (phaseTicks >= ROUND_LABEL_TICKS)
					{
						uiView.HideLabels(true);
						if (scrollerMode)
						{
							config.scrollerNode.state = ScrollerNodeState.Fighting;
							gameView.SetArenaScrollSpeed(0f);
						}
						fight.StartRound();
						SetPhase(Phase.Fighting);
					}
					break;

				case Phase.RoundOver:
					if (phaseTicks >= ROUND_END_TICKS)
					{
						if (lastRoundFinished)
						{
							FinishFight();
						}
						else if (scrollerMode)
						{
							NextStage();
						}
						else
						{
							fight.PrepareRound();
							gameView.SetFightersToStartPose();
							gameView.ChangeCamera(true);
							ShowRoundLabel();
						}
					}
					break;

				case Phase.Walking:
					if (phaseTicks >= STAGE_WALK_TICKS)
					{
						uiView.HideGoArrow();
						fight.PrepareRound();
						ShowRoundLabel();
					}
					break;
			}
		}

		private void SetPhase(Phase phase)
		{
			this.phase = phase;
			phaseTicks = 0;
		}

		private void ShowRoundLabel()
		{
			uiView.ShowRoundLabel(fight.Round + 1, 0);
			SetPhase(Phase.RoundLabel);
		}

		/// <summary>
		/// Scroller: the next stage's opponents take team 1's place while the user walks on.
		/// </summary>
		private void NextStage()
		{
			ScrollerNode scrollerNode = config.scrollerNode;
			scrollerNode.currentStage++;
			scrollerNode.state = ScrollerNodeState.Walking;

			Team nextTeam = new Team(1, 1, scrollerNode.stages[scrollerNode.currentStage], fight);
			for (int i = 0; i < teams[1].Fighters.Length; i++)
			{
				gameView.HideFighter(teams[1].Fighters[i]);
			}
			teams[1] = nextTeam;
			fight.InitializeTeam(nextTeam);
			IndexFighters(nextTeam);
			gameView.InitializePreloadedTeam(nextTeam);
			AddScrollerOpponents(scrollerNode.currentStage);

			gameView.SetArenaScrollSpeed(1f);
			uiView.ShowGoArrow();
			SetPhase(Phase.Walking);
		}

		private void Fight_OnRoundFinished(bool fightFinished, int winnerIndex, ResultIconViewType type)
		{
			lastRoundFinished = fightFinished;
			gameController.ProcessRoundFinished(fight.Round, winnerIndex, fightFinished, fight.RemainingRoundTime(), type);

			if (!scrollerMode)
			{
				gameView.ShowKnockoutCamera(winnerIndex == userTeamIndex, fightFinished);
				uiView.ShowLabel(GetLabel(type));
			}
			SetPhase(Phase.RoundOver);
		}

		private static FightLabel GetLabel(ResultIconViewType type)
		{
			switch (type)
			{
				case ResultIconViewType.Draw:
					return FightLabel.Draw;
				case ResultIconViewType.Perfect:
					return FightLabel.Perfect;
				case ResultIconViewType.Timeout:
					return FightLabel.Timeout;
				default:
					return FightLabel.KO;
			}
		}

		private void Fight_OnSoundEvent(Fighter fighter, string eventName)
		{
			AudioManager.TriggerAudioEvent(eventName, fighter != null ? fighter.Class : string.Empty);
		}

		/// <summary>
		/// The fight is over; the result screen opens once the game controller has a result (a
		/// server-validated one may come later).
		/// </summary>
		private void FinishFight()
		{
			SetPhase(Phase.Finished);
			PersistentSingleton<CoroutineManager>.Instance.ExternalStartCoroutine(ShowResultWhenReady());
		}

		private IEnumerator ShowResultWhenReady()
		{
			while (!exiting && gameController.Result == null)
			{
				yield return null;
			}
			if (!exiting)
			{
				exiting = true;
				changeToMenuCommand.Execute(null, null, ViewType.FightResults, gameController.Result);
			}
		}

		public SMMapNode GetMapNode()
		{
			return config.mapNode;
		}

		public ScrollerNode GetScrollerNode()
		{
			return config.scrollerNode;
		}

		public object GetCustomData()
		{
			return config.customData;
		}

		public int GetRoundDuration()
		{
			return ROUND_DURATION;
		}

		public uint GetTickCount()
		{
			return tickCount;
		}

		/// <summary>
		/// The jump button asks for the "jump" tactic through the game controller, as every input
		/// does.
		/// </summary>
		public void Jump()
		{
			gameController.AddRequest("jump");
		}

		public void ShowEmote(int userId, string emoteId)
		{
			uiView.ShowEmote(userId, emoteId);
		}

		public void ShowLoot(string lootId)
		{
			gameView.AnimateLoot(lootId);
		}

		public void ShowFightValidationError()
		{
			popupFactory.CreatePopup<ErrorPopupView.Data>(new ErrorPopupView.Data(
				"fight_validation_error_title".ToLocale(),
				"fight_validation_error_content".ToLocale(),
				"ok".ToLocale(),
				ExitFight));
		}

		public void ProcessFightUserInMessage(FightUserInOutMessage message)
		{
			if (!message.isObserver && message.userId != Global.User.Id)
			{
				uiView.ShowOpponentInMessage();
			}
		}

		public void ProcessFightUserOutMessage(FightUserInOutMessage message)
		{
			if (!message.isObserver && message.userId != Global.User.Id)
			{
				uiView.ShowOpponentOutMessage();
			}
		}

		/// <summary>
		/// Leaves the fight for the menu the fight was started from; the menu command finalizes
		/// this controller.
		/// </summary>
		public void ExitFight()
		{
			if (exiting)
			{
				return;
			}
			exiting = true;
			changeToMenuCommand.Execute(null, null, GetExitView(), null);
		}

		/// <summary>
		/// The fight connection is gone: the fight is left at once for the reconnect lobby, which
		/// rejoins it with this config.
		/// </summary>
		public void UngracefulExit()
		{
			if (exiting)
			{
				return;
			}
			exiting = true;
			changeToReconnectLobbyCommand.Execute(config);
		}

		private ViewType GetExitView()
		{
			if (config.mapNode != null)
			{
				return ViewType.MapView;
			}
			if (config.training)
			{
				return ViewType.DojoPanel;
			}
			if (config.tournament)
			{
				return ViewType.TournamentView;
			}
			return ViewType.MainMenu;
		}

		public void FinalizeAll()
		{
			exiting = true;
			if (loop != null)
			{
				PersistentSingleton<CoroutineManager>.Instance.ExternalStopCoroutine(loop);
				loop = null;
			}

			fight.OnRoundFinished -= Fight_OnRoundFinished;
			fight.OnSoundEvent -= Fight_OnSoundEvent;
			fight.OnSynchronizeAnimations -= gameView.SynchronizeAnimations;
			if (scrollerMode)
			{
				gameView.OnTapOnGround -= GameView_OnTapOnGround;
				gameView.OnFighterSelected -= GameView_OnFighterSelected;
				fight.OnFightersConfront -= gameView.SetFighterContainer;
			}
			gameController.OnFightStartRequested -= GameController_OnFightStartRequested;
			uiView.OnExitButton -= ExitFight;
			uiView.OnEmote -= gameController.AddEmote;

			gameController.FinalizeAll();
			uiView.FinalizeAll();
			gameView.FinalizeAll();

			Time.timeScale = 1f;
			Global.TrainingMode = false;
		}
	}
}
