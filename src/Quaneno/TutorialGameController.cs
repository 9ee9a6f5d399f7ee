/*
 * Runs a scripted tutorial fight locally: the player's tactic requests are queued as update
 * messages and handed out on the next GetUpdates poll, while the opponent acts through named
 * actions that a script calls via DLSManager. Initialize must run first, because it picks both
 * fighters, gives each a DoNothing default tactic, registers those actions, subscribes to server
 * messages and requests the fight start. FinishTutorial asks the server to complete the map node,
 * and the CompleteMapNode reply fills Result with the round results gathered so far. FinalizeAll
 * removes the subscription and every registration.
 */
using Pellabex.DLS;
using Pellabex.Quaneno.Enjin;
using Pellabex.Quaneno.Model;
using Pellabex.Quaneno.Net;
using System.Collections.Generic;

namespace Pellabex.Quaneno
{
	public class TutorialGameController : GameController
	{
		/// <summary>
		/// Filled by AddRequest and emptied by GetUpdates.
		/// </summary>
		List<FightUpdateMessage> updates;
		Fighter fighter;
		Fighter sparring;
		bool willFinish;
		/// <summary>
		/// Collects one entry per finished round and is attached to Result when the server confirms
		/// completion.
		/// </summary>
		FightResult result;

		public TutorialGameController()
		{
			willFinish = false;
			ExitEnabled = false;
			updates = new List<FightUpdateMessage>();
		}

		/// <summary>
		/// Requests arriving outside the Fighting state are dropped; each kept request becomes one
		/// message with one user entry holding one tactic id.
		/// </summary>
		public override void AddRequest(string tacticId)
		{
			if (fightController.fight.State == FightState.Fighting)
			{
				FightUpdateMessage m = new FightUpdateMessage();
				m.data = new FightUserTacticData[1];
				m.data[0] = new FightUserTacticData();
				m.data[0].id = Global.User.Id;
				m.data[0].tactics = new string[1];
				m.data[0].tactics[0] = tacticId;

				updates.Add(m);
			}
		}

		int cc;

		void UpdateSparring()
		{
		}

		/// <summary>
		/// Initialize also assigns sparring from team 1, so a call made before Initialize is
		/// overwritten.
		/// </summary>
		public void SetOpponent(Fighter fighter)
		{
			sparring = fighter;
		}

		/// <summary>
		/// The tactic is skipped while a cutscene runs or when UserFighter.AttackWillKO reports it
		/// would knock out the player's fighter.
		/// </summary>
		void LaunchEnemyTactic(string tactic)
		{
			if (!fightController.fight.CutsceneActive && !fightController.UserFighter.AttackWillKO(tactic))
			{
				sparring.AddTactic(tactic, 1);
			}
		}

		public override void Initialize(FightController fightController)
		{
			base.Initialize(fightController);

			// Team 0 holds the player and team 1 the opponent; each team needs at least one
			// fighter.
			fighter = fightController.fight.Teams[0].Fighters[0];
			sparring = fightController.fight.Teams[1].Fighters[0];

			fighter.tacticRunner.SetDefaultTactic(new DoNothing());
			sparring.tacticRunner.SetDefaultTactic(new DoNothing());

			// These names must match the Unregister calls in FinalizeAll, or the actions stay
			// bound after the fight.
			DLSManager.RegisterAction<string>("TutorialGameController.LaunchEnemyTactic", LaunchEnemyTactic);


			DLSManager.RegisterAction<string>("TutorialGameController.SetPlayerDefaultTactic", SetPlayerDefaultTactic);
			DLSManager.RegisterAction<string>("TutorialGameController.SetEnemyDefaultTactic", SetEnemyDefaultTactic);

			DLSManager.RegisterAction<bool>("TutorialGameController.EnemyStartBlocking", EnemyStartBlocking);
			DLSManager.RegisterAction("TutorialGameController.EnemyStopBlocking", EnemyStopBlocking);
			DLSManager.RegisterAction("TutorialGameController.EnemyStand", ForceEnemyStand);

			DLSManager.RegisterAction("FinishTutorial", FinishTutorial);
			DLSManager.RegisterAction("CloseTutorial", CloseTutorial);
			DLSManager.RegisterAction("CloseRoundTutorial", CloseRoundTutorial);

			result = new FightResult();

			NetworkManager.OnGameClientMessage += NetworkManager_OnGameClientMessage;

			// Runs last, after every action and handler is in place for the fight.
			LaunchFightStartRequestedEvent();
		}


		private void NetworkManager_OnGameClientMessage(ServerCommand command, object data = null)
		{
			switch (command)
			{
				case ServerCommand.CompleteMapNode:
					// The cast yields null for any other data type, and msg.reward would then
					// throw.
					CompleteMapNodeMessage msg = data as CompleteMapNodeMessage;
					Result = new FightResultData();
					Result.fighter = Global.User.Fighter;
					Result.resultScreenType = ResultScreenType.Tutorial;
					Result.PlayerIndex = 0;
					Result.Result = result;
					// A reward is attached only when it has a non-empty id; otherwise Rewards
					// stays unset.
					if (msg.reward != null && !string.IsNullOrEmpty(msg.reward.rewardId))
					{
						Result.Rewards = new FighterRewardData[] { msg.reward };
					}
					// Slot 0 is the player and slot 1 the opponent, and with WinnerIndex 0 the
					// result screen always shows the player as winner.
					Result.UserFighters = new UserFighter[2];
					Result.UserFighters[0] = Global.User.Fighter;
					Result.UserFighters[1] = sparring.User.Fighter;
					Result.VictoryPoints = 0;
					Result.WinnerIndex = 0;
					Global.mapNodeIndex = msg.mapNodeIndex;
					Global.User.SetSoftCurrency(msg.softCurrency);
					// The unlocked fighter is kept only when the server sent one and the node
					// unlocks a class; otherwise it is cleared.
					if (msg.user.fighter != null && this.fightController.GetMapNode().FighterClassUnlock != null)
					{
						Global.mapLastResultUserFighter = new UserFighter();
						Global.mapLastResultUserFighter.Init(msg.user.fighter, msg.user.name);
						Global.mapLastUnlockClassId = this.fightController.GetMapNode().FighterClassUnlock.Id;
					}
					else
					{
						Global.mapLastResultUserFighter = null;
					}
					// Restores the class saved in mapOldClassIndex if the tutorial changed it.
					if (Global.User.Fighter.ClassIndex != Global.mapOldClassIndex)
					{
						Global.User.Fighter.SetClass(Global.mapOldClassIndex);
					}
					break;
				// Exit is enabled first so that ExitFight can leave the fight.
				case ServerCommand.Maintenance:
					ExitEnabled = true;
					fightController.ExitFight();
					break;
			}
		}

		void EnemyStartBlocking(bool penaltyEnabled = true)
		{
			sparring.tacticRunner.ForceBlocking(penaltyEnabled);
		}

		void EnemyStopBlocking()
		{
			sparring.tacticRunner.StopBlocking();
		}

		/// <summary>
		/// Only a fighter that is not standing gets the wakeup move.
		/// </summary>
		void ForceEnemyStand()
		{
			if (!sparring.IsStanding)
				sparring.ForceMove("wakeup", 0);
		}

		/// <summary>
		/// The server replies with CompleteMapNode, which builds Result.
		/// </summary>
		void FinishTutorial()
		{
			willFinish = true;
			Global.mapLastNodeSuccessful = true;
			NetworkManager.SendCompleteMapNode(Global.mapLastNodeIndex);
		}

		void CloseTutorial()
		{
			DLSManager.DispatchEvent("ON_FIGHT_RESULT_SCREEN", null);
		}

		void CloseRoundTutorial()
		{
			CloseTutorial();
		}

		void SetPlayerDefaultTactic(string tactic)
		{
			// Unknown names are ignored and the current default tactic stays; each new tactic is
			// initialized with its fighter and fight before being set.
			switch (tactic)
			{
				case "DoNothing":
					Enjin.Tactic t = new DoNothing();
					t.Initialize(fighter, fightController.fight);
					fighter.tacticRunner.SetDefaultTactic(t);
					break;
				case "KeepOutOfRange":
					t = new KeepOutOfRange();
					t.Initialize(fighter, fightController.fight);
					fighter.tacticRunner.SetDefaultTactic(t);
					break;
			}
		}

		void SetEnemyDefaultTactic(string tactic)
		{
			switch (tactic)
			{
				case "DoNothing":
					Enjin.Tactic t = new DoNothing();
					t.Initialize(sparring, fightController.fight);
					sparring.tacticRunner.SetDefaultTactic(t);
					break;
				case "KeepOutOfRange":
					t = new KeepOutOfRange();
					t.Initialize(sparring, fightController.fight);
					sparring.tacticRunner.SetDefaultTactic(t);
					break;
			}
		}

		/// <summary>
		/// Hands out and clears the queue; with nothing queued the list holds a single null, so two
		/// queued requests yield two messages, none yield one null entry.
		/// </summary>
		public override List<FightUpdateMessage> GetUpdates()
		{
			List<FightUpdateMessage> msgs = new List<FightUpdateMessage>();

			msgs.AddRange(updates);

			updates.Clear();

			if (msgs.Count == 0)
				msgs.Add(null);

			return msgs;
		}

		/// <summary>
		/// winnerIndex 0 gives Wins0, 1 gives Wins1, any other value such as -1 counts as Draw.
		/// </summary>
		public override void ProcessRoundFinished(int round, int winnerIndex, bool lastRound, int remainingTime, ResultIconViewType resultIconViewType)
		{
			FightRoundResultType roundResultType = FightRoundResultType.Draw;

			if (winnerIndex == 0)
			{
				roundResultType = FightRoundResultType.Wins0;
			}
			else if (winnerIndex == 1)
			{
				roundResultType = FightRoundResultType.Wins1;
			}
			else
			{
				roundResultType = FightRoundResultType.Draw;
			}

			result.AddRoundResult(new FightRoundResult(round, roundResultType, resultIconViewType, remainingTime));
		}

		public override void AddEmote(string emoteId)
		{
			fightController.ShowEmote(Global.User.Id, emoteId);
		}

		/// <summary>
		/// Calls UpdateSparring, whose body is empty.
		/// </summary>
		public override void Update()
		{
			UpdateSparring();
		}

		public override void PostUpdate(bool predictive)
		{
		}

		/// <summary>
		/// Unregisters all nine action names registered in Initialize and detaches the server
		/// message handler.
		/// </summary>
		public override void FinalizeAll()
		{
			NetworkManager.OnGameClientMessage -= NetworkManager_OnGameClientMessage;
			DLSManager.Unregister("TutorialGameController.LaunchEnemyTactic");
			DLSManager.Unregister("TutorialGameController.SetPlayerDefaultTactic");
			DLSManager.Unregister("TutorialGameController.SetEnemyDefaultTactic");
			DLSManager.Unregister("FinishTutorial");
			DLSManager.Unregister("CloseTutorial");
			DLSManager.Unregister("CloseRoundTutorial");
			DLSManager.Unregister("TutorialGameController.EnemyStartBlocking");
			DLSManager.Unregister("TutorialGameController.EnemyStopBlocking");
			DLSManager.Unregister("TutorialGameController.EnemyStand");
		}
	}
}
