/*
 * Collects a fight's per-round outcomes in the order they are added; the second overload builds
 * the FightRoundResult from its parts before appending it.
 */
using System.Collections.Generic;

namespace Pellabex.Quaneno
{
	public class FightResult
	{
		public FightResult ()
		{
			RoundResults = new List<FightRoundResult>();
		}

		public List<FightRoundResult> RoundResults
		{
			get;
			private set;
		}

		public void AddRoundResult(FightRoundResult roundResult)
		{
			RoundResults.Add(roundResult);
		}

		public void AddRoundResult(int round, FightRoundResultType resultType, ResultIconViewType victoryType, int duration)
		{
			RoundResults.Add(new FightRoundResult(round, resultType, victoryType, duration));
		}
	}
}
