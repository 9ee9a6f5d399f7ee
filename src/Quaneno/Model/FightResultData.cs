/*
 * Turns a finished fight's server result into what the result screen needs: screen type, fighters,
 * filtered rewards, winner and the viewer's player index. Building it from a VS result also writes
 * the player's new Elo and win, loss and draw counts into Global.User.Fighter.
 */
using System.Linq;

using Pellabex.Quaneno.Net;

namespace Pellabex.Quaneno.Model
{
	public class FightResultData
	{
		public FightResult Result;
		public UserFighter[] UserFighters;
		public UserFighter fighter;
		public FighterRewardData[] Rewards;
		public int SoftCurrency;
		public int WinnerIndex;
		public string UnlockedFighterId;
		public int PlayerIndex;
		public int PlayerRewardedElo;
		public int VictoryPoints;
		public ResultScreenType resultScreenType;

		public FightResultData() {}

		/// <summary>
		/// Only a FightCompleteResult is read. For any other object the fields keep their defaults,
		/// and with UserFighters null, PlayerIndex becomes -1.
		/// </summary>
		public FightResultData(object data, int userFighterId)
		{
			if(data is FightCompleteResult)
			{
				FightCompleteResult fightCompleteResult = data as FightCompleteResult;

				// The screen type is chosen in this order: replay, then tournament (observer when
				// the message carries no user fighter), then training, else plain VS.
				if(fightCompleteResult.isReplay)
				{
					resultScreenType = ResultScreenType.TournamentReplay;
				}
				else
				{
					if(fightCompleteResult.isTournament)
					{
						if(fightCompleteResult.message.user == null || fightCompleteResult.message.user.fighter == null)
						{
							resultScreenType = ResultScreenType.TournamentObserver;
						}
						else
						{
							resultScreenType = ResultScreenType.TournamentVS;
						}
					}
					else if(fightCompleteResult.isTraining)
					{
						resultScreenType = ResultScreenType.Training;
					}
					else
					{
						resultScreenType = ResultScreenType.VS;
					}
				}

				Result = fightCompleteResult.result;
				UserFighters = new UserFighter[fightCompleteResult.message.users.Length];

				for(int i = 0; i < UserFighters.Length; i++)
				{
					UserFighters[i] = new UserFighter();
					UserFighters[i].Init(fightCompleteResult.message.users[i].fighter, fightCompleteResult.message.users[i].name);
				}

				// Victory and free rewards are left out of Rewards, and a null reward list stays
				// null.
				Rewards = fightCompleteResult.message.rewards == null ? null : fightCompleteResult.message.rewards.Where(r => !r.IsVictoryReward && !r.IsFreeReward).ToArray();
				WinnerIndex = fightCompleteResult.winnerIndex;
				VictoryPoints = fightCompleteResult.message.victoryRewardPoints;

				if(fightCompleteResult.message.user != null)
				{
					SoftCurrency = fightCompleteResult.message.user.softCurrency;
				}

				if(resultScreenType == ResultScreenType.VS || resultScreenType == ResultScreenType.TournamentVS)
				{
					// The Elo gain is the new rating minus the one still held in Global.User, so
					// it must be computed before SetElo overwrites it; for example, 1230 against
					// 1200 gives 30.
					fighter = new UserFighter();
					fighter.Init(fightCompleteResult.message.user.fighter, fightCompleteResult.message.user.name);
					PlayerRewardedElo = fighter.Elo - Global.User.Fighter.Elo;

					Global.User.Fighter.SetElo(fighter.Elo);
					Global.User.Fighter.SetVictories(fighter.Victories);
					Global.User.Fighter.SetLosses(fighter.Loses);
					Global.User.Fighter.SetDraws(fighter.Draws);
				}
			}

			PlayerIndex = DeterminePlayerIndex(userFighterId);
			UnlockedFighterId = string.Empty;
		}

		public bool PlayerIsObserver
		{
			get
			{
				return PlayerIndex == -1;
			}
		}

		/// <summary>
		/// Draws and observers both use -1, so an observer of a draw also gets true here.
		/// </summary>
		public bool PlayerIsWinner
		{
			get
			{
				return WinnerIndex == PlayerIndex;
			}
		}

		public bool IsDraw
		{
			get
			{
				return WinnerIndex == -1;
			}
		}

		/// <summary>
		/// Only the first reward is checked, and it must exist and have a non-empty rewardId.
		/// </summary>
		public bool HasReward
		{
			get
			{
				if(Rewards == null)
				{
					return false;
				}
				
				if(Rewards.Length == 0)
				{
					return false;
				}
				
				if(Rewards[0] == null)
				{
					return false;
				}

				if(string.IsNullOrEmpty(Rewards[0].rewardId))
				{
					return false;
				}

				return true;
			}
		}

		/// <summary>
		/// Only the first two fighters are compared with the id, and replays always give -1.
		/// </summary>
		private int DeterminePlayerIndex(int userFighterId)
		{
			if(resultScreenType == ResultScreenType.TournamentReplay || UserFighters == null)
			{
				return -1;
			}

			if(UserFighters.Length <= 0)
			{
				return -1;
			}

			if(UserFighters[0].Id == userFighterId)
			{
				return 0;
			}
			else if(UserFighters[1].Id == userFighterId)
			{
				return 1;
			}

			return -1;
		}

		/// <summary>
		/// Looks up the first reward in the static model and hides the crate when its ShowCrate is
		/// false; with no reward the crate is shown.
		/// </summary>
		public bool CrateIsHidden()
		{
			if(HasReward)
			{
				SMReward reward = StaticModelManager.GetStaticModelObject<SMReward>(Rewards[0].rewardId);
				return !reward.ShowCrate;
			}

			return false;
		}
	}
}
