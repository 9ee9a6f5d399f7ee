using System;
using System.Collections.Generic;
using Pellabex.Utils;

namespace Pellabex.Quaneno.Net
{
	/// <summary>
	/// One match in the tournament bracket. The date strings are turned into DateTime by the
	/// properties below.
	/// </summary>
	[Serializable]
	public class TournamentFightData
	{
		public int id;
		public string token; //token to reconnect to the match
		public string observerToken; //token to observe the match
		public string resolution; //how the match was won, REGULAR or TECHNICAL when the player disconnected during the match
		public string stage; //stage of the tournament. Previous elimination, semifinal, final, etc.
		public int level; //id sequential to indicate order within the same stage
		public int index; //index within stage
		public string startDate; //Start date of the match (UTC).
		public string matchEndDate; //The 3V3 stage start date
		public string endDate; //End date of the match (UTC).
		public int fighter0Id; //player 1 id
		public int fighter1Id; //player 2 id
		public int luckyIndex; //The id of the 1 vs 1 that counts for tie breaker players
		public int parentId; //previous match id

		//info cached by a join for rendering the view
		public string userName0; //display name of the first player
		public string userName1; //display name of the second player
		public int fighterRank0;
		public int fighterRank1;
		public int fighterLevel0;
		public int fighterLevel1;

		/// <summary>
		/// The Utc properties parse the string, which gives local time for offset or Z strings, and
		/// then convert it back to UTC.
		/// </summary>
		public DateTime MatchEndUtcDateTime
		{
			get { return MatchEndLocalDateTime.ToUniversalTime(); }
		}

		public DateTime StartUtcDateTime
		{
			get { return StartLocalDateTime.ToUniversalTime(); }
		}

		public DateTime EndUtcDateTime
		{
			get { return EndLocalDateTime.ToUniversalTime(); }
		}

		/// <summary>
		/// DateTime.Parse throws on null or bad input, so every getter that depends on it throws
		/// too.
		/// </summary>
		public DateTime MatchEndLocalDateTime
		{
			get { return DateTime.Parse(matchEndDate); }
		}

		public DateTime StartLocalDateTime
		{
			get { return DateTime.Parse(startDate); }
		}

		public DateTime EndLocalDateTime
		{
			get { return DateTime.Parse(endDate); }
		}
	}

	/// <summary>
	/// A tournament with its bracket. The stage getters below expect fights to hold the stage in
	/// question.
	/// </summary>
	[Serializable]
	public class TournamentData
	{
		public int id;
		public string modelId;
		public string region; //region the tournament belongs to
		public bool resolved; //true, it has been resolved
		public string startDate; //Start date of the tournament (UTC)
		public string endDate; //End date of the tournament (UTC)
		public string name; //Name of the tournament
		public string description; //description of the tournament
		public string[] rewards; //list of possible rewards to be shown
		public int winnerFighterId; //winner. Only present when the tournament was resolved
		public TournamentFightData[] fights; //list of fights withtin the tournament

		public DateTime StartUtcDateTime
		{
			get { return StartLocalDateTime.ToUniversalTime(); }
		}

		public DateTime EndUtcDateTime
		{
			get { return EndLocalDateTime.ToUniversalTime(); }
		}

		public DateTime StartLocalDateTime
		{
			get { return DateTime.Parse(startDate); }
		}

		public DateTime EndLocalDateTime
		{
			get { return DateTime.Parse(endDate); }
		}

		/// <summary>
		/// Picks the SEMIFINALS fight with the highest level. With levels 0, 1 and 2 it returns the
		/// start time of level 2. If there is no such fight, fight stays null and this throws.
		/// </summary>
		public DateTime GetSemiFinalStageStartUTCTime
		{
			get
			{
				TournamentFightData fight=null;
				int minimumLevel=-1;
				foreach (TournamentFightData fightData in fights)
				{
					// Strict > keeps the first fight found when levels tie. minimumLevel starts at
					// -1, so level 0 still counts.
					if(fightData.stage=="SEMIFINALS" && fightData.level>minimumLevel)
					{
						minimumLevel=fightData.level;
						fight=fightData;
					}
				}
				return (fight.StartUtcDateTime);
			}
		}

		/// <summary>
		/// The latest end time among all SEMIFINALS fights. If there are ends at 10:00 and 10:30,
		/// it returns 10:30.
		/// </summary>
		public DateTime GetSemiFinalsEndUTCTime
		{
			get
			{
				List<TournamentFightData> fightsCopy=new List<TournamentFightData>();
				foreach (TournamentFightData fightData in fights)
				{
					if(fightData.stage=="SEMIFINALS")
					{
						fightsCopy.Add(fightData);
					}
				}
				// Seeding from element 0 throws if no semifinal fight exists.
				DateTime maxDateTime=fightsCopy[0].EndUtcDateTime;
				foreach (TournamentFightData fightData in fightsCopy)
				{
					if(fightData.EndUtcDateTime>maxDateTime)
					{
						maxDateTime=fightData.EndUtcDateTime;
					}
				}
				return maxDateTime;
			}
		}

		/// <summary>
		/// The same rule as the semifinal start, applied to FINALS. It throws when there is no
		/// finals fight.
		/// </summary>
		public DateTime GetFinalStageStartUTCTime
		{
			get
			{
				TournamentFightData fight=null;
				int minimumLevel=-1;
				foreach (TournamentFightData fightData in fights)
				{
					if(fightData.stage=="FINALS" && fightData.level>minimumLevel)
					{
						minimumLevel=fightData.level;
						fight=fightData;
					}
				}
				return (fight.StartUtcDateTime);
			}
		}
	}

	/// <summary>
	/// The tournament and the rewards that come with it.
	/// </summary>
	[Serializable]
	public class GetTournamentMessage
	{
		public TournamentData tournament;
		public FighterRewardData[] rewards;
	}
}
