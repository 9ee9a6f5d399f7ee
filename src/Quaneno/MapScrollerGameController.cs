/*
 * Runs a single-player map fight locally while the server decides loot and node completion. The
 * player's tactics are queued by AddRequest and handed over in bulk by GetUpdates, while each
 * opponent registered through AddOpponents is driven by its own TrainingAI in Update. A team-1
 * death asks the server for that opponent's loot, and a won last round asks it to complete the
 * node. The replies arrive in NetworkManager_OnGameClientMessage, which either shows loot or
 * builds Result. Initialize must run before the other overrides, since it creates the opponent
 * map, the result and the opponent class list they read.
 */
namespace Pellabex.Quaneno
{
	using System;
	using System.Collections.Generic;
	using UnityEngine;
	using Pellabex.Utils;
	using Pellabex.UI;
	using Pellabex.Audio;
	using Pellabex.Quaneno.Net;
	using Zenject;

	using Pellabex.Quaneno.Enjin;
	using Pellabex.Quaneno.Model;

	public class MapScrollerGameController : GameController
	{
		/// <summary>
		/// Tactic requests from the local player wait here until the next GetUpdates call empties
		/// the list.
		/// </summary>
		private List<FightUpdateMessage> updates;

		private SMMapNode mapNode;
		private ScrollerNode scrollerNode;
		/// <summary>
		/// Links each engine fighter to the static opponent it was built from, so a death can name
		/// the opponent whose loot is requested.
		/// </summary>
		private Dictionary<Enjin.Fighter, SMMapNodeOpponent> smOpponents;
		private List<TrainingAI> sparrings = new List<TrainingAI>();

		private FightResult result;

		private UserFighter[] opponentClasses;

		public MapScrollerGameController()
		{
			updates = new List<FightUpdateMessage>();

			ExitEnabled = false;
		}

		public override void AddRequest(string tacticId)
		{
			// Requests made outside the Fighting state are dropped, not held for later.
			if(fightController.fight.State == Enjin.FightState.Fighting)
			{
				FightUpdateMessage message = new FightUpdateMessage();
				message.data = new FightUserTacticData[1];
				message.data[0] = new FightUserTacticData();
				message.data[0].id = Global.User.Id;
				message.data[0].tactics = new string[1];
				message.data[0].tactics[0] = tacticId;
				updates.Add(message);
			}
		}

		public override void Initialize(FightController fightController)
		{
			base.Initialize(fightController);
			LaunchFightStartRequestedEvent();

			NetworkManager.OnGameClientMessage += NetworkManager_OnGameClientMessage;

			fightController.fight.OnFighterDead += Fight_OnFighterDead;

			mapNode = fightController.GetMapNode();
			scrollerNode = fightController.GetScrollerNode();
			smOpponents = new Dictionary<Enjin.Fighter, SMMapNodeOpponent>();

			result = new FightResult();

			EnumerateOpponentClasses();
		}

		/// <summary>
		/// Collects the distinct portraitId values of every opponent across all stages, in
		/// first-seen order, and wraps each in a UserFighter whose only data is that value as
		/// classId, with an empty name. For stages holding portraits a, b and b, c the array is a,
		/// b, c; no stages gives an empty array.
		/// </summary>
		private void EnumerateOpponentClasses()
		{
			List<string> uniqueOpponentClassStrings = new List<string>();
			for(int k = 0; k < scrollerNode.stages.Length; k++)
			{
				for(int j = 0; j < scrollerNode.stages[k].fighterUsers.Length; j++)
				{
					ScrollerNodeStageOpponent stageOpponent = scrollerNode.stages[k].fighterUsers[j];
					if(!uniqueOpponentClassStrings.Contains(stageOpponent.portraitId))
					{
						uniqueOpponentClassStrings.Add(stageOpponent.portraitId);
					}
				}
			}
			opponentClasses = new UserFighter[uniqueOpponentClassStrings.Count];
			for(int i = 0; i < uniqueOpponentClassStrings.Count; i++)
			{
				UserFighter fi = new UserFighter();
				BasicFighterData fighterData = new BasicFighterData();
				fighterData.classId = uniqueOpponentClassStrings[i];
				fi.Init(fighterData, string.Empty);
				opponentClasses[i] = fi;
			}
		}

		private void Fight_OnFighterDead(Enjin.Fighter fighter)
		{
			// Only team-1 fighters registered through AddOpponents trigger a loot request, and the
			// request names the stage that is current at the moment of death.
			if(fighter.Team.teamIndex == 1 && smOpponents.ContainsKey(fighter))
			{
				NetworkManager.SendGetMapNodeLoot(scrollerNode.stages[scrollerNode.currentStage].smStage.Id, smOpponents[fighter].Id);
			}
		}

		public void ClearOpponents()
		{
			// Replaces both collections, dropping every registered opponent and its AI;
			// AddOpponents must be called again for any AI to act.
			smOpponents = new Dictionary<Enjin.Fighter, SMMapNodeOpponent>();
			sparrings = new List<TrainingAI>();
		}

		public void AddOpponents(Enjin.Fighter fighter, SMMapNodeOpponent opponent)
		{
			// Dictionary.Add throws if the same fighter is registered twice.
			smOpponents.Add(fighter, opponent);
			// Each opponent fights as its static model sets out, as the 1vs1 node's opponent does.
			TrainingAI sparring = new TrainingAI(fighter, opponent.Block, opponent.MinBlockFrames, opponent.BlockChance, opponent.ProjectileBlockDistance, opponent.ThreatBlockDistance, opponent.ReactionTime, opponent.TacticDelay);
			// The handler captures this call's fighter, so each AI's chosen tactic goes to the
			// fighter it controls, at that fighter's level for the tactic.
			sparring.OnTriggerTactic += (source, tacticId) => fighter.AddTactic(tacticId, fighter.GetLevelForTactic(tacticId));
			sparrings.Add(sparring);
		}

		public SMMapNodeLoot[] GetLoots()
		{
			return mapNode.Loots;
		}

		private void NetworkManager_OnGameClientMessage(ServerCommand command, object data = null)
		{
			switch (command)
			{
				case ServerCommand.GetMapNodeLoot:
					GetMapNodeLootMessage getMapNodeLootMessage = data as GetMapNodeLootMessage;
					Debug.Log("LOOT Dye:" + getMapNodeLootMessage.dyeId + 
							" Equ:" + getMapNodeLootMessage.equipmentId + 
							" Tac:" + getMapNodeLootMessage.tacticId + 
							" Loot:" + getMapNodeLootMessage.lootId);
					fightController.ShowLoot(getMapNodeLootMessage.lootId);
				break;

				case ServerCommand.CompleteMapNode:
					CompleteMapNodeMessage completeMapNodeMessage = data as CompleteMapNodeMessage;
					// This reply only follows a won last round, so the result is built with winner
					// 0 and the server's reward.
					SetFightResult(completeMapNodeMessage.reward, 0);
					Global.mapLastNodeLoot = completeMapNodeMessage;
					Global.mapNodeIndex = completeMapNodeMessage.mapNodeIndex;
					Global.User.SetSoftCurrency(completeMapNodeMessage.softCurrency);

					// Unlock data is stored only when the server returned a fighter and this node
					// unlocks a class; otherwise both globals are cleared so nothing from an
					// earlier node remains.
					if(completeMapNodeMessage.user.fighter != null && fightController.GetMapNode().FighterClassUnlock != null)
					{
						Global.mapLastResultUserFighter = new UserFighter();
						Global.mapLastResultUserFighter.Init(completeMapNodeMessage.user.fighter, completeMapNodeMessage.user.name);
						Global.mapLastUnlockClassId = fightController.GetMapNode().FighterClassUnlock.Id;
					}
					else
					{
						Global.mapLastResultUserFighter = null;
						Global.mapLastUnlockClassId = null;
					}
				break;

				case ServerCommand.Maintenance:

					// Exit is enabled first, since the constructor leaves it off for this mode.
					ExitEnabled = true;
					fightController.ExitFight();

				break;
			}
		}

		private void SetFightResult(FighterRewardData reward, int winnerIndex)
		{
			// Builds the result screen data for a finished node, and Rewards stays unset when
			// reward is null, as on a loss. UserFighters holds the player followed by every
			// opponent class, so three opponent classes give an array of four.
			Result = new FightResultData();
			Result.fighter = Global.User.Fighter;
			Result.resultScreenType = ResultScreenType.MapScroller;
			Result.PlayerIndex = 0;
			Result.Result = result;
			if(reward != null)
			{
				Result.Rewards = new FighterRewardData[] { reward };
			}
			Result.UserFighters = new UserFighter[1 + opponentClasses.Length];
			// First add the Player to this list, this is needed for FightResultController.ResultLootController.AddFightersLoot
			Result.UserFighters[0] = Global.User.Fighter;
			for(int i = 0; i < opponentClasses.Length; i++)
			{
				Result.UserFighters[i + 1] = opponentClasses[i];
			}
			Result.VictoryPoints = 0;
			Result.WinnerIndex = winnerIndex;
			// Restores the class saved in Global.mapOldClassIndex if the stage ran with a
			// different one, won or lost.
			if(Global.User.Fighter.ClassIndex != Global.mapOldClassIndex)
			{
				Global.User.Fighter.SetClass(Global.mapOldClassIndex);
			}
		}

		public override List<FightUpdateMessage> GetUpdates()
		{
			List<FightUpdateMessage> l = new List<FightUpdateMessage>();

			l.AddRange(updates);
			updates.Clear();

			// With no queued tactics the list holds a single null, so the caller always receives
			// at least one entry.
			if(l.Count == 0)
			{
				l.Add(null);
			}

			return l;
		}

		public override void AddEmote(string emoteId)
		{
			fightController.ShowEmote(Global.User.Id, emoteId);
		}

		public override void ProcessRoundFinished(int round, int winnerIndex, bool lastRound, int remainingTime, ResultIconViewType resultIconViewType)
		{
			// Any winnerIndex other than 0 or 1 is recorded as a draw.
			FightRoundResultType fightRoundResultType = FightRoundResultType.Draw;
			if (winnerIndex == 0)
			{
				fightRoundResultType = FightRoundResultType.Wins0;
			}
			else if (winnerIndex == 1)
			{
				fightRoundResultType = FightRoundResultType.Wins1;
			}
			else
			{
				fightRoundResultType = FightRoundResultType.Draw;
			}

			result.AddRoundResult(new FightRoundResult(round, fightRoundResultType, resultIconViewType, remainingTime));

			// CompleteMapNodeMessage 는 마지막 라운드에만 사용되는 것이다. 각각의 라운드마다 보내지 않으며 게임이 끝날 때 한번만 보낸다.
			if (lastRound)
			{
				// On the last round, anything other than a player win, draws included, is handled
				// as a loss: the result is built at once with winner 1 and no reward. A win sets
				// the global flag and leaves Result unset until the server's CompleteMapNode reply
				// builds it.
				if (winnerIndex == 0)
				{
					Global.mapLastNodeSuccessful = true;
					NetworkManager.SendCompleteMapNode(Global.mapLastNodeIndex);
				}
				else
				{
					SetFightResult(null, 1);
				}
			}
		}

		public override void Update()
		{
			// The AIs act only while the fight is in progress and no cutscene runs.
			if(fightController.fight.State == Enjin.FightState.Fighting && !fightController.fight.CutsceneActive)
			{
				foreach(TrainingAI sparring in sparrings)
				{
					sparring.Update();
				}
			}
		}

		public override void PostUpdate(bool predictive)
		{
		}

		public override void FinalizeAll()
		{
			// Removes the server message handler added in Initialize.
			NetworkManager.OnGameClientMessage -= NetworkManager_OnGameClientMessage;
		}
	}
}
