namespace Pellabex.Quaneno.Enjin
{
	/// <summary>
	/// A copy of a fighter's position that prediction steps ahead between network ticks. It plays
	/// out the scripted translation of the current move, then follows the running tactic's virtual
	/// movement.
	/// </summary>
	public class VirtualFighter
	{
		public delegate void MoveFinishedEventHandler();
		public event MoveFinishedEventHandler OnMoveFinished;

		public Point3D position;

		private Fighter fighter;
		private MoveLevel moveLevel;
		private int frame;
		private string virtualMove;

		public VirtualFighter(Fighter fighter)
		{
			this.fighter = fighter;
			Reset();
		}

		/// <summary>
		/// Starts again from the fighter's real position and the rest of its current move; a
		/// looping move has no rest.
		/// </summary>
		public void Reset()
		{
			position = fighter.Position;
			virtualMove = null;
			moveLevel = null;
			frame = 0;
			if (fighter.CurrentMove != null)
			{
				MoveLevel level = fighter.CurrentMoveLevel;
				if (!level.loop && fighter.CurrentMoveFrame < level.duration)
				{
					moveLevel = level;
					frame = fighter.CurrentMoveFrame;
				}
			}
		}

		public Cylinder GetVolume()
		{
			return fighter.GetVolume().Translate(position - fighter.Position);
		}

		/// <summary>
		/// Like a real step, a step that would run into another fighter is refused.
		/// </summary>
		public void Update()
		{
			if (fighter.fight == null || fighter.tacticRunner == null || fighter.DeadCertified)
			{
				return;
			}
			Point3D previous = position;
			if (moveLevel != null)
			{
				Point2D translation = moveLevel.GetTranslation(frame);
				position += fighter.OrientatePoint(new Point3D(translation.x, translation.y, 0f)) / 100f;
				frame++;
				if (frame >= moveLevel.duration)
				{
					moveLevel = null;
					if (OnMoveFinished != null)
					{
						OnMoveFinished();
					}
				}
			}
			else
			{
				// The tactic's virtual movement is a step along world x.
				Point2D step = fighter.tacticRunner.GetVirtualMovement();
				string move = "stand";
				if (step.x != 0f)
				{
					move = step.x * fighter.OrientatePoint(new Point3D(1f, 0f, 0f)).x > 0f ? "move_forward" : "move_back";
				}
				if (move != virtualMove)
				{
					virtualMove = move;
					fighter.StartVirtualMove(move);
				}
				position += new Point3D(step.x, step.y, 0f);
			}
			if (position.y < 0f)
			{
				position.y = 0f;
			}
			if (fighter.fight.VirtualFighterColliding(fighter))
			{
				position = previous;
			}
		}
	}
}
