/*
 * Plain data for a scrolling map node: its stages with the current stage index, state and timings.
 * Each stage pairs its static SMMapNodeStage with the opponents to fight.
 */
using Pellabex.Quaneno;
using Pellabex.Quaneno.Enjin;

namespace Pellabex.Quaneno
{
	public class ScrollerNode
	{
		public ScrollerNodeStage[] stages;
		public int currentStage;

		public ScrollerNodeState state;

		public int walkingTime;
		public int waitTime;
	}

	public class ScrollerNodeStage
	{
		public SMMapNodeStage smStage;
		public ScrollerNodeStageOpponent[] fighterUsers;
		
		public ScrollerNodeStage(SMMapNodeStage smStage)
		{
			this.smStage = smStage;
		}
	}

	public class ScrollerNodeStageOpponent
	{
		public User user;
		public string opponentId;
		public Point3D startPosition;
		public string startAnimation;
		public int health;
		public string portraitId;
	}
}
