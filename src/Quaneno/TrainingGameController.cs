/*
 * Runs an offline practice fight against an AI that controls the first fighter of team 1.
 * Initialize reads the AI settings for Global.AILevel from the static model, starts the AI and
 * prepares a FightCompleteMessage before raising the fight-start event. Player tactics are queued
 * by AddRequest and drained by GetUpdates, while Update lets the AI add its own tactics directly
 * to its fighter. Each round's result goes into both the FightResult and the message, and the last
 * round builds a Training result screen for the player and the AI fighter.
 */
namespace Pellabex.Quaneno
{
	using System.Collections.Generic;
	using UnityEngine;
	using Pellabex.Utils;
	using Pellabex.UI;
	using Pellabex.Quaneno.Net;
	using Zenject;

	using Pellabex.Quaneno.Enjin;
	using Pellabex.Quaneno.Model;

	public class TrainingGameController : GameController
	{
		private List<FightUpdateMessage> updates;

		private TrainingAI sparring;

		private int[] roundResults;

		private FightResult result;

		private FightCompleteMessage message;

		private Enjin.Fighter sparringFighter;

		public TrainingGameController()
		{
			updates = new List<FightUpdateMessage>();

			ExitEnabled = true;
		}

		public override void AddRequest(string tacticId)
		{
			// Requests made outside the Fighting state are dropped.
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

			// These defaults apply when no AI level matches Global.AILevel; if several match, the
			// last one enumerated wins.
			bool block = false;
			int minBlockFrames = 20;
			int tacticDelay = 10;
			float blockChance = 0.5f;
			int projectileBlockDistance = 300;
			int threatBlockDistance = 300;
			int reactionTime = 10;

			var aiLevels = StaticModelManager.GetStaticModel<SMAILevel>();
			foreach(var aiLevel in aiLevels.Values)
			{
				if(aiLevel.Level == Global.AILevel)
				{
					tacticDelay = aiLevel.TacticDelay;
					block = aiLevel.Block;
					minBlockFrames = aiLevel.MinBlockFrames;
					blockChance = aiLevel.BlockChance;
					projectileBlockDistance = aiLevel.ProjectileBlockDistance;
					threatBlockDistance = aiLevel.ThreatBlockDistance;
					reactionTime = aiLevel.ReactionTime;
				}
			}

			sparringFighter = fightController.fight.Teams[1].Fighters[0];
			sparring = new TrainingAI(sparringFighter, block, minBlockFrames, blockChance, projectileBlockDistance, threatBlockDistance, reactionTime, tacticDelay);
			sparring.OnTriggerTactic += Sparring_OnTriggerTactic;

			result = new FightResult();

			message = new FightCompleteMessage();
			message.users = new FightUserData[2];
			message.users[0] = GetFightUserData(Global.User);
			// The AI side gets fixed rank, rank points and id rather than data from its user.
			message.users[1] = GetFightUserData(fightController.fight.Teams[1].Fighters[0], 11, 0, -1);

			// Class ids come from the fighters: the one whose User is Global.User fills slot 0 and
			// any other fills slot 1, so with more than one other fighter the last one enumerated
			// wins.
			foreach(Enjin.Fighter fighter in fightController.Fighters.Values)
			{
				if(fighter.User == Global.User)
				{
					message.users[0].fighter.classId = fighter.Class;
				}
				else
				{
					message.users[1].fighter.classId = fighter.Class;
				}
			}

			message.results = new FightRoundResultData[0];

			message.user = GetUserData(Global.User);

			// Raised only after the AI and the message are in place.
			LaunchFightStartRequestedEvent();
		}

		private void Sparring_OnTriggerTactic(TrainingAI source, string tacticId)
		{
			// Adds the AI's chosen tactic to its fighter at that fighter's level for the tactic.
			sparringFighter.AddTactic(tacticId, sparringFighter.GetLevelForTactic(tacticId));
		}
		
		private UserData GetUserData(User user)
		{
			// The fighter is left as an empty FighterData.
			return new UserData{ id = user.Id, name = user.Name, fighter = new FighterData()};
		}

		private FightUserData GetFightUserData(User user)
		{
			// classId is left unset here; Initialize fills it in from the fighters.
			FightUserData fud = new FightUserData();
			fud.name = user.Name;
			fud.fighter = new BasicFighterData();
			fud.fighter.rank = user.Fighter.Rank;
			fud.id = user.Id;
			fud.fighter.rankPoints = user.Fighter.RankPoints;

			return fud;
		}

		private FightUserData GetFightUserData(Enjin.Fighter fighter, int rank, int rankPoints, int id)
		{
			FightUserData fud = new FightUserData();
			fud.name = fighter.Name;
			fud.fighter = new BasicFighterData();
			fud.fighter.rank = rank;
			fud.fighter.rankPoints = rankPoints;
			fud.id = id;

			return fud;
		}
		
		public override List<FightUpdateMessage> GetUpdates()
		{
			List<FightUpdateMessage> l = new List<FightUpdateMessage>();

			l.AddRange(updates);
			updates.Clear();

			// Always returns at least one entry, a single null when nothing was queued.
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
			// Duration is the time used, the round duration minus the remaining time.
			int duration = fightController.GetRoundDuration() - remainingTime;
			FightRoundResultType fightRoundResultType = FightRoundResultType.Draw;

			int winner = winnerIndex;

			if(winnerIndex == 0)
			{
				fightRoundResultType = FightRoundResultType.Wins0;
			}
			else if(winnerIndex == 1)
			{
				fightRoundResultType = FightRoundResultType.Wins1;
			}
			else
			{
				fightRoundResultType = FightRoundResultType.Draw;
				// The message stores a draw as 2, while Result keeps winnerIndex as passed in.
				winner = 2;
			}

			result.AddRoundResult(new FightRoundResult(round, fightRoundResultType, resultIconViewType, duration));

			FightRoundResultData rrd = new FightRoundResultData();
			rrd.duration = duration;
			rrd.result = winner;

			// Grows the array to round + 1 and stores at index round, so lower indices that were
			// never reported stay null.
			System.Array.Resize(ref message.results, round + 1);
			message.results[round] = rrd;

			if(lastRound)
			{
				Result = new FightResultData();
				Result.fighter = Global.User.Fighter;
				Result.PlayerIndex = 0;
				Result.Result = result;
				Result.resultScreenType = ResultScreenType.Training;
				Result.WinnerIndex = winnerIndex;
				Result.UserFighters = new UserFighter[2];
				Result.UserFighters[0] = Global.User.Fighter;
				Result.UserFighters[1] = fightController.fight.Teams[1].Fighters[0].User.Fighter;
			}
		}
		
		public override void Update()
		{
			// The AI acts only while fighting and outside cutscenes.
			if(fightController.fight.State == Enjin.FightState.Fighting && !fightController.fight.CutsceneActive)
			{
				sparring.Update();
			}
		}
		
		public override void PostUpdate(bool predictive)
		{
		}
		
		public override void FinalizeAll()
		{
		}
	}
}
