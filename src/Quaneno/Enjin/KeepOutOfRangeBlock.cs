/*
 * Keeps a fighter away from its opponent while guarding, switching between a standing block and
 * blocking walks for random numbers of calls. Each GetMove call either forces a walk, counts the
 * counter down, or, when the counter reaches zero, swaps between the idle and walking phases.
 * forcedMove stops the two override checks from firing again until that swap happens.
 */
using Pellabex.Quaneno;
using UnityEngine;
using System;

namespace Pellabex.Quaneno.Enjin
{
	public class KeepOutOfRangeBlock: Tactic
	{
		private int counter;
		private string move;
		private bool isIdle;
		private bool forcedMove;
		
		private int minMoveDuration = 30;
		private int maxMoveDuration = 60;
		private int minIdleDuration = 20;
		private int maxIdleDuration = 40;

		private int arenaRadius = 400;

		public KeepOutOfRangeBlock(): base(string.Empty, string.Empty, 0, false, false, 0)
		{
			this.Cancellable = true;
			this.counter = 0;
		}

		public override string GetMove ()
		{
			if (!this.fighter.IsStanding) {
				return "stand";
			}
			// With arenaRadius 400, a fighter whose x is beyond ±350 is sent forward. One closer
			// than 200 (400 / 2 in integer math) to the opponent is sent back. Either way the
			// counter starts at 30.
			if (Math.Abs(this.fighter.Position.x) > this.arenaRadius - 50 && !forcedMove) {
				this.isIdle = false;
				this.forcedMove = true;
				move = "move_forward_block";
				this.counter = this.minMoveDuration;
				return move;
			}
			if (Math.Abs(this.fighter.Position.x - this.fighter.Opponent.Position.x) < this.arenaRadius / 2 && !forcedMove) {
				this.isIdle = false;
				this.forcedMove = true;
				move = "move_back_block";
				this.counter = this.minMoveDuration;
				return move;
			}

			if (this.counter <= 0) {
				if (!this.isIdle) {
					this.forcedMove = false;
					move = "block";
					this.isIdle = true;
					this.counter = SeededRandom.R2.Next(this.minIdleDuration, this.maxIdleDuration);
				} else {
					this.forcedMove = false;
					// The fighter walks back while closer than 450 and forward otherwise. Next(30,
					// 60) returns 30 to 59.
					move = Math.Abs(this.fighter.Position.x - this.fighter.Opponent.Position.x) < (this.arenaRadius + 50) ? "move_back_block" : "move_forward_block";
					this.isIdle = false;
					this.counter = SeededRandom.R2.Next(this.minMoveDuration, this.maxMoveDuration);
				}
			} else {
				this.counter--;
			}

			return move;
		}
	}
}
