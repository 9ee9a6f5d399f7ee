/*
 * Record of one round holding its index, result type, icon view type and duration, all fixed by
 * the constructor because every setter is private.
 */
using System;

namespace Pellabex.Quaneno
{
	public class FightRoundResult
	{
		public FightRoundResult (int index, FightRoundResultType resultType, ResultIconViewType resultIconViewType, int duration)
		{
			this.Index = index;
			this.ResultType = resultType;
			this.ResultIconViewType = resultIconViewType;
			this.Duration = duration;
		}

		public int Index
		{
			get;
			private set;
		}

		public FightRoundResultType ResultType
		{
			get;
			private set;
		}

		public ResultIconViewType ResultIconViewType
		{
			get;
			private set;
		}
		
		public int Duration
		{
			get;
			private set;
		}
	}
}
