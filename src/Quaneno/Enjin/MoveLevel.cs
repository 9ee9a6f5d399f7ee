/*
 * Holds one level of a move: its length in frames, its state requirements and its timed events,
 * plus a per-frame translation table built from the movement events.
 */
using System.Collections.Generic;

namespace Pellabex.Quaneno.Enjin
{
	public class MoveLevel
	{
		public int duration;

		public FighterState fromStates;
		public FighterState toState;
		public FighterState requireOpponentState;
		public bool loop;
		public int crossFadeFrames;
		
		private Point2D[] translation;		

		public MoveLevel()
		{}

		public MoveEvent[] Events {get;set;}


		public List<MoveEvent> GetEventsAt(int time)
		{
			List<MoveEvent> list = new List<MoveEvent>();
			for (int i=0;i < Events.Length; i++)
			{
				if (Events[i].startTime == time)
				{
					list.Add(Events[i]);
				}
			}

			return list;
		}

		/// <summary>
		/// Each movement event adds its delta to every frame it covers, and overlapping events add
		/// up; an event at frame 2 with duration 3 and delta (5, 0) adds 5 to x on frames 2, 3 and
		/// 4. Events must end within duration to stay inside the table.
		/// </summary>
		public void ComputeTranslation()
		{
			translation = new Point2D[duration];
			for (int i=0;i < translation.Length; i++)
				translation[i] = new Point2D(0, 0);

			for (int i=0;i < Events.Length; i++)
			{
				if (Events[i] is MoveEventMove)
				{
					MoveEventMove moveEvent = Events[i] as MoveEventMove;
					for (int j=moveEvent.startTime; j < moveEvent.startTime+moveEvent.duration; j++)
					{
						translation[j].x += moveEvent.delta.x;
						translation[j].y += moveEvent.delta.y;
					}
				}
			}
		}

		/// <summary>
		/// ComputeTranslation must run before this; frames past the end give zero.
		/// </summary>
		public Point2D GetTranslation(int frame)
		{
			if (frame < translation.Length)
				return translation[frame];

			return new Point2D(0, 0);
		}
	}
}
