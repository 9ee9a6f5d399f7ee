/*
 * Replays a recorded fight from the GetFightMessage passed in as custom data, ignoring player
 * input and emotes. Each GetUpdates call builds one update for every recorded user, holding the
 * tactics whose recorded frame, scaled by tickMultiplier, equals the current frame counter, and
 * then advances the counter. Round results are collected both into a FightResult and into a
 * FightCompleteMessage whose users come from the first fighter of each team. The last round builds
 * Result from both.
 */
namespace Pellabex.Quaneno
{
	using System;
	using System.Collections.Generic;
	using UnityEngine;
	using Pellabex.Utils;
	using Pellabex.UI;
	using Pellabex.Quaneno.Net;
	using Pellabex.Quaneno.Enjin;
	using Pellabex.Quaneno.Model;

	public class PlaybackGameController : GameController
	{
		GetFightMessage data;

		int frame;

		int tickMultiplier;

		int[] roundResults;

		FightResult result;

		FightCompleteMessage message;

		public PlaybackGameController()
		{
			ExitEnabled = true;
		}
		
		public override void AddEmote(string emoteId)
		{
		}
		
		public override void AddRequest(string tacticId)
		{
		}

		public override void Initialize(FightController fightController)
		{
			base.Initialize(fightController);
			LaunchFightStartRequestedEvent();

			frame = 0;

			data = fightController.GetCustomData() as GetFightMessage;

			// Scales recorded frames to playback frames: a frequency of 20 gives 3, so a tactic
			// recorded at frame 4 fires on playback frame 12. frequency must be nonzero, and
			// values that don't divide 60 truncate, so 25 gives 2.
			tickMultiplier = 60 / data.frequency;

			result = new FightResult();

			message = new FightCompleteMessage();

			Enjin.Fighter f1 = fightController.fight.Teams[0].Fighters[0];
			Enjin.Fighter f2 = fightController.fight.Teams[1].Fighters[0];

			message.users = new FightUserData[2];
			
			message.users[0] = new FightUserData();
			message.users[0].name = f1.Name;
			message.users[0].fighter = new BasicFighterData();
			message.users[0].fighter.rank = f1.User.Fighter.Rank;
			message.users[0].fighter.classId = f1.User.Fighter.ClassId;
			message.users[0].fighter.rankPoints = f1.User.Fighter.RankPoints;
			message.users[0].id = f1.User.Id;

			message.users[1] = new FightUserData();
			message.users[1].name = f2.Name;
			message.users[1].fighter = new BasicFighterData();
			message.users[1].fighter.rank = f2.User.Fighter.Rank;
			message.users[1].fighter.classId = f2.User.Fighter.ClassId;
			message.users[1].fighter.rankPoints = f2.User.Fighter.RankPoints;
			message.users[1].id = f2.User.Id;

			message.results = new FightRoundResultData[0];
		}
		
		public override List<FightUpdateMessage> GetUpdates()
		{
			// The counter advances once per call, so GetUpdates must be called exactly once per
			// simulation step for the timing to hold. Users with no tactic at this frame still get
			// an entry with an empty array.
			List<FightUpdateMessage> l = new List<FightUpdateMessage>();

			FightUpdateMessage message = new FightUpdateMessage();
			
			message.data = new FightUserTacticData[data.users.Length];

			for(int i = 0; i < data.users.Length; i++)
			{
				GetFightUserData userData = data.users[i];

				message.data[i] = new FightUserTacticData();
				message.data[i].id = userData.id;
			
				List<string> tactics = new List<string>();
				for(int j = 0; j < userData.tactics.Length; j++)
				{
					if(userData.tactics[j].frame * tickMultiplier == frame)
					{
						tactics.Add(userData.tactics[j].tacticId);
					}
				}
				message.data[i].tactics = tactics.ToArray();
			}

			l.Add(message);

			frame++;

			return l;
		}
		
		public override void ProcessRoundFinished(int round, int winnerIndex, bool lastRound, int remainingTime, ResultIconViewType resultIconViewType)
		{
			// Duration is the time used: a round duration of 99 with 40 remaining gives 59.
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
				// The message stores a draw as 2.
				winner = 2;
			}

			result.AddRoundResult(new FightRoundResult(round, fightRoundResultType, resultIconViewType, duration));

			FightRoundResultData rrd = new FightRoundResultData();
			rrd.duration = duration;
			rrd.result = winner;

			// The array grows to round + 1 and the entry goes at index round, so any lower index
			// that was never reported stays null.
			Array.Resize(ref message.results, round + 1);
			message.results[round] = rrd;

			if(lastRound)
			{
				// Result is given winnerIndex as passed in, not the draw-mapped value.
				Result = new FightResultData(new FightCompleteResult(winnerIndex, message, IsTournamentFight, result, true), -1);
			}
		}
		
		public override void Update()
		{
		}

		public override void PostUpdate(bool predictive)
		{
		}

		public override void FinalizeAll()
		{
		}
	}
}
