/*
 * Drives player-controlled footwork: a swipe queues a forward or backward dash, a ground tap makes
 * the fighter walk to the tapped point while facing it, and otherwise the fighter stands. GetMove
 * checks a queued dash first, then keeps the fighter standing while it is not upright or once the
 * opponent is certified dead. The tactic also keeps per-fight tables of random step durations with
 * read pointers, and a virtual copy of its timers and pointers that GetVirtualMovement snapshots
 * and the next GetMove drops. A collision resets it to idle and cancels the walk.
 */
using System.Collections.Generic;

namespace Pellabex.Quaneno.Enjin
{
	public class KeepOutOfRange : Tactic
	{
		private const int ARENA_RADIUS = 400;
		private const int NEUTRAL_DISTANCE = 400;
		private const int COMBAT_DISTANCE = 200;
		private const int EDGE_DISTANCE = 50;
		/// <summary>
		/// EDGE_RADIUS comes to 350, the arena radius less the edge margin.
		/// </summary>
		private const int EDGE_RADIUS = ARENA_RADIUS - EDGE_DISTANCE;
		private const int RANDOM_ARRAY_LENGTH = 50;

		private const string STATIONARY_MOVE = "stand";
		private const string DASH_STEP_FORWARD_MOVE = "dash_forward";
		private const string LONG_STEP_FORWARD_MOVE = "move_forward";
		private const string SHORT_STEP_FORWARD_MOVE = "step_forward";
		private const string DASH_STEP_BACKWARD_MOVE = "dash_back";
		private const string LONG_STEP_BACKWARD_MOVE = "move_back";
		private const string SHORT_STEP_BACKWARD_MOVE = "step_back";

		private int moveTimer;
		private bool isIdle;

		private string move;
		private bool forcedMove;

		private bool virtualMode;
		private int virtualTimer;
		private bool virtualForcedMove;
		private bool virtualIsIdle;

		/// <summary>
		/// Each range is an inclusive pair of frame counts, so long forward steps last 40 to 50
		/// frames and short steps always last 14.
		/// </summary>
		private readonly Point2D longStepForwardDurationRange = new Point2D(40, 50);
		private readonly Point2D longStepBackwardDurationRange = new Point2D(50, 50);
		private readonly Point2D shortStepForwardDurationRange = new Point2D(14, 14);
		private readonly Point2D shortStepBackwardDurationRange = new Point2D(14, 14);
		private readonly int idleLoopLength = 21;

		/// <summary>
		/// Each table holds 50 durations drawn once per Initialize. The pointers below walk them in
		/// a cycle, and the virtual pointers let a lookahead read ahead without moving the real
		/// ones.
		/// </summary>
		private int[] longStepForwardRandoms;
		private int[] longStepBackwardRandoms;
		private int[] shortStepForwardRandoms;
		private int[] shortStepBackwardRandoms;

		private int longStepForwardPointer;
		private int longStepBackwardPointer;
		private int shortStepForwardPointer;
		private int shortStepBackwardPointer;

		private int virtualLongStepForwardPointer;
		private int virtualLongStepBackwardPointer;
		private int virtualShortStepForwardPointer;
		private int virtualShortStepBackwardPointer;

		private bool willWalkToDestination;
		private bool walkingToDestination;
		private Point3D walkDestination;

		private bool virtualWalkingToDestination;
		private Point2D virtualMove;

		private readonly int walkDurationOnSwipe = 100;
		private string nextMove;

		private static Dictionary<string, int> aip;

		public KeepOutOfRange() : base(string.Empty, string.Empty, 0, false, false, 0)
		{
			Cancellable = true;
			moveTimer = 0;
			move = STATIONARY_MOVE;
			isIdle = true;
			virtualMode = false;
		}

		/// <summary>
		/// The swipe is compared with the side the fighter faces: swiping that way queues
		/// dash_forward, and the other way queues dash_back. The dash is only stored here, GetMove
		/// returns it on its next call, and the swipe is always reported as handled.
		/// </summary>
		public override bool ProcessSwipe(Side direction)
		{
			UnityEngine.Debug.Log("swipe " + direction);
			Side side = fighter.LookingSide();
			base.ProcessSwipe(direction);

			bool sameDirection = side == direction;
			
			if (sameDirection)
			{
				nextMove = DASH_STEP_FORWARD_MOVE;
			}
			else
			{
				nextMove = DASH_STEP_BACKWARD_MOVE;
			}

			return true;
		}

		/// <summary>
		/// Only records the destination; GetMove walks toward it, and FaceToPoint and
		/// GetPointToFace keep the fighter turned toward it while the walk lasts.
		/// </summary>
		public override bool ProcessGroundTap(Point3D position)
		{			
			walkingToDestination = true;
			walkDestination = position;

			return true;
		}

		public override bool FaceToPoint()
		{
			return walkingToDestination;
		}

		public override Point3D GetPointToFace()
		{
			return walkDestination;
		}

		/// <summary>
		/// Copies the real timer, idle and forced flags, table pointers and walk flag into the
		/// virtual fields. It then sets a virtual step from the current move: a forward move steps
		/// 4 along x toward the opponent, and a backward move steps 3 away. With the opponent at a
		/// larger x, move_back gives (-3, 0); standing or any other move gives zero.
		/// </summary>
		private void EnterVirtualMode()
		{
			float dif = fighter.Opponent.virtualFighter.position.x - fighter.virtualFighter.position.x;
			virtualMode = true;
			virtualTimer = moveTimer;
			virtualForcedMove = forcedMove;
			virtualIsIdle = isIdle;

			virtualLongStepForwardPointer = longStepForwardPointer;
			virtualLongStepBackwardPointer = longStepBackwardPointer;
			virtualShortStepForwardPointer = shortStepForwardPointer;
			virtualShortStepBackwardPointer = shortStepBackwardPointer;

			virtualWalkingToDestination = walkingToDestination;
			switch (move)
			{
			case DASH_STEP_FORWARD_MOVE:
			case LONG_STEP_FORWARD_MOVE:
			case SHORT_STEP_FORWARD_MOVE:
				if (dif > 0)
				{
					virtualMove = new Point2D(4, 0);
				}
				else
				{
					virtualMove = new Point2D(-4, 0);
				}
				break;
			case DASH_STEP_BACKWARD_MOVE:
			case LONG_STEP_BACKWARD_MOVE:
			case SHORT_STEP_BACKWARD_MOVE:
				if (dif > 0)
				{
					virtualMove = new Point2D(-3, 0);
				}
				else
				{
					virtualMove = new Point2D(3, 0);
				}
				break;
			case STATIONARY_MOVE:
			default:
				virtualMove = new Point2D(0, 0);
				break;
			}
		}
		
		private void LeaveVirtualMode()
		{
			virtualMode = false;
		}
		
		/// <summary>
		/// Increments the pointer before reading, so after Initialize the first value read is entry
		/// 1; from 49 the pointer wraps to 0 and entry 0 is returned. The other step getters, real
		/// and virtual, follow the same rule on their own pointers.
		/// </summary>
		private int GetNextLongStepForward()
		{
			longStepForwardPointer++;
			if (longStepForwardPointer == RANDOM_ARRAY_LENGTH)
			{
				longStepForwardPointer = 0;
			}
			
			return longStepForwardRandoms[longStepForwardPointer];
		}
		
		private int GetNextLongStepBackward()
		{
			longStepBackwardPointer++;
			if (longStepBackwardPointer == RANDOM_ARRAY_LENGTH)
			{
				longStepBackwardPointer = 0;
			}
			
			return longStepBackwardRandoms[longStepBackwardPointer];
		}

		private int GetNextShortStepForward()
		{
			shortStepForwardPointer++;
			if (shortStepForwardPointer == RANDOM_ARRAY_LENGTH)
			{
				shortStepForwardPointer = 0;
			}
			
			return shortStepForwardRandoms[shortStepForwardPointer];
		}
		
		private int GetNextShortStepBackward()
		{
			shortStepBackwardPointer++;
			if (shortStepBackwardPointer == RANDOM_ARRAY_LENGTH)
			{
				shortStepBackwardPointer = 0;
			}
			
			return shortStepBackwardRandoms[shortStepBackwardPointer];
		}
		
		private int GetNextIdle()
		{
			return idleLoopLength;
		}

		/// <summary>
		/// Reads the same table as the real getter but through the virtual pointer, so reads made
		/// during a lookahead leave the real sequence untouched.
		/// </summary>
		private int GetNextVirtualLongStepForward()
		{
			virtualLongStepForwardPointer++;
			if (virtualLongStepForwardPointer == RANDOM_ARRAY_LENGTH)
			{
				virtualLongStepForwardPointer = 0;
			}

			return longStepForwardRandoms[virtualLongStepForwardPointer];
		}
		
		private int GetNextVirtualLongStepBackward()
		{
			virtualLongStepBackwardPointer++;
			if (virtualLongStepBackwardPointer == RANDOM_ARRAY_LENGTH)
			{
				virtualLongStepBackwardPointer = 0;
			}

			return longStepBackwardRandoms[virtualLongStepBackwardPointer];
		}
		
		private int GetNextVirtualShortStepForward()
		{
			virtualShortStepForwardPointer++;
			if (virtualShortStepForwardPointer == RANDOM_ARRAY_LENGTH)
			{
				virtualShortStepForwardPointer = 0;
			}

			return shortStepForwardRandoms[virtualShortStepForwardPointer];
		}
		
		private int GetNextVirtualShortStepBackward()
		{
			virtualShortStepBackwardPointer++;
			if (virtualShortStepBackwardPointer == RANDOM_ARRAY_LENGTH)
			{
				virtualShortStepBackwardPointer = 0;
			}

			return shortStepBackwardRandoms[virtualShortStepBackwardPointer];
		}
		
		private int GetNextVirtualIdle()
		{
			return idleLoopLength;
		}

		/// <summary>
		/// Any virtual snapshot is dropped first, so it lasts only until the next real move is
		/// chosen.
		/// </summary>
		public override string GetMove()
		{
			if (virtualMode)
			{
				LeaveVirtualMode();
			}

			// A queued dash wins over everything else and is used up, so one swipe yields one
			// dash.
			if (nextMove != null)
			{
				move = nextMove;
				nextMove = null;
				return move;
			}

			if (!fighter.IsStanding)
			{
				return STATIONARY_MOVE;
			}

			if (fighter.Opponent.DeadCertified)
			{
				return STATIONARY_MOVE;
			}

			if (walkingToDestination)
			{
				// The walk ends once the fighter is within 30 of the tapped point; until then each
				// call returns a long forward step.
				if ((fighter.Position - walkDestination).Magnitude() < 30)
				{
					walkingToDestination = false;
				}
				else
				{
					return LONG_STEP_FORWARD_MOVE;
				}
			}

			return STATIONARY_MOVE;
		}

		/// <summary>
		/// Returns a 4-unit x step toward the opponent's virtual position, matching the forward
		/// case in EnterVirtualMode; MoveAwayMove matches the backward case with 3 units.
		/// </summary>
		private Point2D GetCloserMove()
		{
			if (fighter.Opponent.virtualFighter.position.x > fighter.virtualFighter.position.x)
			{
				return new Point2D(4, 0);
			}
			else
			{
				return new Point2D(-4, 0);
			}
		}

		private Point2D MoveToDestinationMove()
		{
			return new Point2D(4, 0);
		}

		private Point2D MoveAwayMove()
		{
			if (fighter.Opponent.virtualFighter.position.x > fighter.virtualFighter.position.x)
			{
				return new Point2D(-3, 0);
			}
			else
			{
				return new Point2D(3, 0);
			}
		}
		
		/// <summary>
		/// Steps 4 toward positive x when the opponent's virtual x is negative, and 4 toward
		/// negative x otherwise.
		/// </summary>
		private Point2D MoveFromBorderMove()
		{
			if (fighter.Opponent.virtualFighter.position.x < 0)
			{
				return new Point2D(4, 0);
			}
			else
			{
				return new Point2D(-4, 0);
			}
		}

		/// <summary>
		/// Snapshots the current state into virtual mode at most once until GetMove clears it, and
		/// itself reports no movement.
		/// </summary>
		public override Point2D GetVirtualMovement()
		{
			if (!virtualMode)
			{
				EnterVirtualMode();
			}

			return new Point2D(0,0);
		}

		/// <summary>
		/// The tables are filled from SeededRandom's fight generator, so InitFightGenerator must
		/// have run first, and the same fight seed gives the same durations. All pointers restart
		/// at 0.
		/// </summary>
		public override void Initialize(Fighter fighter, Fight fight)
		{
			base.Initialize(fighter, fight);

			fighter.OnCollide+= Fighter_OnCollide;

			longStepForwardRandoms = new int[RANDOM_ARRAY_LENGTH];
			longStepBackwardRandoms = new int[RANDOM_ARRAY_LENGTH];
			shortStepForwardRandoms = new int[RANDOM_ARRAY_LENGTH];
			shortStepBackwardRandoms = new int[RANDOM_ARRAY_LENGTH];

			for (int i = 0; i < RANDOM_ARRAY_LENGTH; i++)
			{
				longStepForwardRandoms[i] = SeededRandom.ValueFromRangeFightGenerator(longStepForwardDurationRange);
				longStepBackwardRandoms[i] = SeededRandom.ValueFromRangeFightGenerator(longStepBackwardDurationRange);
				shortStepForwardRandoms[i] = SeededRandom.ValueFromRangeFightGenerator(shortStepForwardDurationRange);
				shortStepBackwardRandoms[i] = SeededRandom.ValueFromRangeFightGenerator(shortStepBackwardDurationRange);
			}

			longStepForwardPointer = 0;
			longStepBackwardPointer = 0;
			shortStepForwardPointer = 0;
			shortStepBackwardPointer = 0;
		}

		public override void Reset()
		{
			walkingToDestination = false;
		}

		/// <summary>
		/// A collision sets both real and virtual state to idle for 21 frames with no movement and,
		/// through Reset, drops any walk in progress.
		/// </summary>
		private void Fighter_OnCollide()
		{
			isIdle = true;
			moveTimer = GetNextIdle();
			move = STATIONARY_MOVE;
			virtualIsIdle = true;
			virtualTimer = GetNextVirtualIdle();
			virtualMove = new Point2D(0, 0);
			Reset();
		}

		public override void FinalizeAll()
		{
			base.FinalizeAll();
		}
	}
}
