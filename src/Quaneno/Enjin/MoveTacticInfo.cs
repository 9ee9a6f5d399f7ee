/*
 * Analyses one level of a move once, to give tactics a summary. It records whether the move
 * attacks, fires a projectile or lands a hand-to-hand hit, how far it reaches, the first and last
 * frames of its impacts, its lowest impact height and whether it hits low. The constructor walks
 * the level frame by frame, reading each frame's events. It also tracks how far the move's own
 * movement events have carried the fighter, so that reach includes that travel. Finally it records
 * which moves override this one and any cutscene id.
 */
using System.Collections.Generic;

namespace Pellabex.Quaneno.Enjin
{
	public class MoveTacticInfo
	{
		public MoveTacticInfo(Move move, int level)
		{
			IsProjectile = false;
			IsAttack = false;
			IsHandToHandHit = false;

			int counter = 0;
			Point2D delta = new Point2D(0, 0);
			float offsetX = 0;

			SMMove[] otherMoves = StaticModelManager.GetStaticModel<SMMove>()[move.id].OverriddenBy;
			if (otherMoves != null)
			{
				OverridenBy = new List<string>();
				for (int i = 0; i < otherMoves.Length; i++)
				{
					OverridenBy.Add(otherMoves[i].Id);
				}
			}

			this.move = move;
			this.MaxAttackDistance = 0;
			// The impact frames start at the extreme ints so that the first impact or grab found
			// replaces them; a move with neither keeps these values.
			this.FirstImpactFrame = int.MaxValue;
			this.LastImpactFrame = int.MinValue;
			this.MinImpactHeight = int.MaxValue;
			this.CrouchHeightAttack = false;

			MoveLevel moveLevel = move.GetLevel(level);
			moveLevel.ComputeTranslation();

			for (int i = 0; i < moveLevel.duration; i++)
			{
				List<MoveEvent> events = moveLevel.GetEventsAt(i);
				for (int j = 0; j < events.Count; j++)
				{
					MoveEvent ev = events[j];
					if (ev is MoveEventMove)
					{
						counter = (ev as MoveEventMove).duration;
						delta = (ev as MoveEventMove).delta;
					}
					else if (ev is MoveEventFire || ev is MoveEventGrenade)
					{
						MaxAttackDistance = int.MaxValue;
						IsAttack = true;
						ProjectileEvent = ev as MoveEventFire;
						IsProjectile = true;
					}
					else if (ev is MoveEventImpact)
					{
						MoveEventImpact impactEvent = ev as MoveEventImpact;
						// Reach adds the distance travelled so far, in hundredths: with offsetX at
						// 1000 and an area centred at x 1.5, reach is 11.5. An impact area centred
						// below height 100 marks the move as a low attack.
						float radius = impactEvent.area.Center().x + offsetX / 100;
						if (radius > MaxAttackDistance)
							MaxAttackDistance = radius;
						if (impactEvent.startTime < FirstImpactFrame)
							FirstImpactFrame = impactEvent.startTime;
						if (impactEvent.startTime + impactEvent.duration > LastImpactFrame)
							LastImpactFrame = impactEvent.startTime + impactEvent.duration;
						if (impactEvent.area.b < MinImpactHeight)
							MinImpactHeight = impactEvent.area.b;
						if (impactEvent.area.Center().y < 100)
							CrouchHeightAttack = true;
						IsAttack = true;
						IsHandToHandHit = true;
					}
					else if (ev is MoveEventGrab)
					{
						float grabDistance = (ev as MoveEventGrab).distance + offsetX / 100;
						if (grabDistance > MaxAttackDistance)
							MaxAttackDistance = grabDistance;
						if (ev.startTime < FirstImpactFrame)
							FirstImpactFrame = ev.startTime;
						if (ev.startTime + ev.duration > LastImpactFrame)
							LastImpactFrame = ev.startTime + ev.duration;
						IsAttack = true;
						MinImpactHeight = 150f;
						// A grab ends the analysis at once: later events and frames are skipped,
						// the minimum height is set to 150 and the move is not marked as
						// hand-to-hand.
						return;
					}
					else if (ev is MoveEventCutscene)
					{
						CutsceneId = ((MoveEventCutscene)ev).cutsceneId;
					}
				}

				// The latest movement event's x delta is added once per frame for its duration,
				// after that frame's events are read; an event at frame 0 with duration 5 and x
				// delta 200 brings offsetX to 1000 after frame 4.
				if (counter > 0)
				{
					counter--;
					offsetX += delta.x;
				}
			}
		}

		public string CutsceneId { get; private set; }
		public List<string> OverridenBy { get; private set; }
		public Move move { get; private set; }
		public bool IsAttack { get; private set; }
		public bool IsHandToHandHit {get; private set; }
		public bool IsProjectile { get; private set; }
		public float MaxAttackDistance { get; private set; }
		public int FirstImpactFrame { get; private set; }
		public int LastImpactFrame { get; private set; }
		public bool CrouchHeightAttack { get; private set; }
		public MoveEventFire ProjectileEvent { get; private set; }
		public float MinImpactHeight { get; private set; }
	}
}
