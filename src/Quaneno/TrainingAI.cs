/*
 * Runs a computer-controlled fighter frame by frame by raising OnTriggerTactic with tactic or
 * action ids. Update counts down a tactic delay; while it runs, only blocking and idle swipes are
 * handled. When the delay ends, Update picks a tactic in this order: the special tactic, then the
 * first triggerable card in hand, then a random card that is not a counter move. It raises the
 * tactic only if the fighter reports it ready. AlterBlockStatus starts a block after a reaction
 * delay and stops it after a minimum number of frames. After each block request it waits for the
 * fighter's block acknowledgement. Fighter events turn searching back on.
 */
using Pellabex.Quaneno.Enjin;
using System;
using System.Collections.Generic;

namespace Pellabex.Quaneno
{
	public class TrainingAI
	{
		public delegate void TriggerTacticEventHandler(TrainingAI source, string tacticId);

		public event TriggerTacticEventHandler OnTriggerTactic;

		private bool searching;

		private Fighter fighter;

		private Tactic nextTactic;

		private DoNothing doNothing;

		private bool block;

		/// <summary>
		/// Minimum number of frames a block is held once the fighter starts blocking.
		/// </summary>
		private int blockMinFrames;

		int blockCounter;

		bool isBlocking;

		/// <summary>
		/// Frames between deciding to block and raising block_start.
		/// </summary>
		int reactionTime;

		float blockChance;

		int projectileBlockDistance;

		int threatBlockDistance;

		private int reactionCounter;

        private Random rnd;

		/// <summary>
		/// Counts down each Update; totalDelayFrames is the value it is reset to.
		/// </summary>
		int delayFrames;

		int totalDelayFrames;

		/// <summary>
		/// Set when block_start or block_stop is raised. Cleared by the fighter's block
		/// acknowledgement or a round reset. While it is set, AlterBlockStatus does nothing.
		/// </summary>
		bool waitingBlockCommand;

		int swipeCounter;

        //--------------------------------------
        // Constructor
        //--------------------------------------

        public TrainingAI(Fighter fighter)
		{
			// The first pass maps the fighter's level to an AI level, defaulting to 1. The second
			// pass finds the entry whose Level equals that AI level. In both passes the last match
			// wins. If the second pass finds nothing, ai stays null and the next line throws.
			Dictionary<string, SMAILevel> levels = StaticModelManager.GetStaticModel<SMAILevel>();
			int aiLevel = 1;
			foreach (var level in levels.Values)
				if (level.Level == fighter.Level)
					aiLevel = level.AiLevel;

            SMAILevel ai = null;
			foreach (var level in levels.Values)
				if (level.Level == aiLevel)
					ai = level;

            this.block = ai.Block;
			this.blockMinFrames = ai.MinBlockFrames;
			this.blockChance = ai.BlockChance;
			this.projectileBlockDistance = ai.ProjectileBlockDistance;
			this.threatBlockDistance = ai.ThreatBlockDistance;
			this.reactionTime = ai.ReactionTime;

			this.delayFrames = ai.TacticDelay;
			this.totalDelayFrames = this.delayFrames;

            this.reactionCounter = 0;
			
			this.searching = true;
			this.waitingBlockCommand = false;
			
			this.fighter = fighter;
			this.nextTactic = null;
			this.fighter.OnTacticFinished += this.Fighter_OnTacticFinished;
			this.fighter.OnBlockCommandReceived += this.Fighter_OnBlockCommandReceived;
			this.fighter.OnResetForRound += this.Fighter_OnResetForRound;
			
			this.doNothing = new DoNothing();

            // Seeded from the current millisecond, so only 1000 seeds are possible.
            this.rnd = new Random(DateTime.Now.Millisecond);
        }


        /// <summary>
        /// Takes every tuning value directly instead of reading the static AI level model.
        /// </summary>
        public TrainingAI(Fighter fighter, bool block, int blockMinFrames, float blockChance, int projectileBlockDistance, int threatBlockDistance, int reactionTime, int delayFrames)
        {
            this.block = block;
			this.blockMinFrames = blockMinFrames;
			this.blockChance = blockChance;
			this.projectileBlockDistance = projectileBlockDistance;
			this.threatBlockDistance = threatBlockDistance;
			this.reactionTime = reactionTime;
			this.delayFrames = delayFrames;
			this.totalDelayFrames = delayFrames;
            this.reactionCounter = 0;
			this.searching = true;
			this.fighter = fighter;
			this.nextTactic = null;
			this.waitingBlockCommand = false;

			this.fighter.OnTacticFinished += this.Fighter_OnTacticFinished;
			this.fighter.OnBlockCommandReceived += this.Fighter_OnBlockCommandReceived;
			
			this.fighter.OnResetForRound += this.Fighter_OnResetForRound;
			
			this.doNothing = new DoNothing();

            this.rnd = new Random(DateTime.Now.Millisecond);
        }


	    //--------------------------------------
	    // Eventhandlers
	    //--------------------------------------

	    private void Fighter_OnResetForRound()
		{
			// Clears the pending tactic, the reaction countdown and the block wait. The isBlocking
			// flag, blockCounter and delayFrames are kept.
			this.nextTactic = null;

            this.reactionCounter = 0;
			
			this.searching = true;
			this.waitingBlockCommand = false;
		}


	    private void Fighter_OnBlockCommandReceived()
	    {
	        this.waitingBlockCommand = false;
	    }


	    /// <summary>
	    /// Unlike the round-reset event handler, this only turns searching back on.
	    /// </summary>
	    public void ResetForRound()
	    {
	        this.searching = true;
	    }


	    private void Fighter_OnTacticFinished(Fighter fighter, Tactic tactic)
	    {
	        this.searching = true;
	    }


	    //--------------------------------------
	    // Trained
	    //--------------------------------------

	    void AlterBlockStatus()
	    {
	        if (this.waitingBlockCommand) return;

	        // While a reaction is pending, each call counts down and raises block_start at zero.
	        // With reactionTime 3, that happens on the third call. With no subscriber,
	        // waitingBlockCommand stays false.
	        if (this.reactionCounter > 0)
	        {
	            this.reactionCounter--;

	            if (this.reactionCounter == 0)
	            {
	                if (this.OnTriggerTactic != null)
	                {
	                    this.waitingBlockCommand = true;
	                    this.OnTriggerTactic(this, "block_start");
	                }
	            }
	            return;
	        }


	        // A threat exists in any of three cases. The opponent's attack is still before its
	        // last impact frame. A projectile will hit within projectileBlockDistance. Or the
	        // opponent threatens within threatBlockDistance with a tactic that TryToBlock allows.
	        bool blockUntilMinFrames = false;

	        var opponentCurrentMoveInfo = this.fighter.Opponent.GetCurrentMoveInfo();
	        blockUntilMinFrames = opponentCurrentMoveInfo != null && opponentCurrentMoveInfo.IsAttack &&
	                              this.fighter.Opponent.CurrentMoveFrame < opponentCurrentMoveInfo.LastImpactFrame;
	        blockUntilMinFrames = blockUntilMinFrames || this.fighter.fight.ProjectileWillImpact(this.fighter, this.projectileBlockDistance);

	        bool opponentThreatens = this.fighter.Opponent.Threatening(this.threatBlockDistance) && this.TryToBlock(this.fighter.Opponent.CurrentTactic.Id);
	        blockUntilMinFrames = blockUntilMinFrames || opponentThreatens;


	        // On the first blocking frame the counter is set to blockMinFrames. With 5, it reaches
	        // 0 on the fifth frame, and block_stop is raised then if no threat remains.
	        if (this.fighter.IsBlocking())
	        {
	            if (!this.isBlocking)
	            {
	                this.isBlocking = true;
	                this.blockCounter = this.blockMinFrames;
	            }

	            this.blockCounter--;
	            if (this.blockCounter <= 0 && !blockUntilMinFrames)
	            {
	                if (this.OnTriggerTactic != null)
	                {
	                    this.waitingBlockCommand = true;
	                    this.OnTriggerTactic(this, "block_stop");
	                }
	            }
	        }
	        else
	        {
	            if (this.isBlocking)
	            {
	                this.isBlocking = false;
	            }

	            // Rolled once per non-blocking frame that has a threat. With blockChance 0.3, each
	            // such frame has a 30% chance of starting the reaction countdown.
	            if (blockUntilMinFrames && this.rnd.NextDouble() < this.blockChance)
	            {
	                this.reactionCounter = this.reactionTime;
	            }
	        }
	    }


	    /// <summary>
	    /// True means the AI keeps choosing tactics while this one runs. The counter moves count
	    /// only when the fighter's health is not above the opponent's. False leaves searching off
	    /// until the fighter reports the tactic finished.
	    /// </summary>
	    public bool KeepSearchingAfterTactic(string tacticId)
	    {
	        switch (tacticId)
	        {
	            case "reflect": return true;
	            case "electrify": return true;
	            case "stand_counter_attack": return this.fighter.HealthPoints <= this.fighter.Opponent.HealthPoints;
	            case "mega_counter": return this.fighter.HealthPoints <= this.fighter.Opponent.HealthPoints;
	            case "catch": return this.fighter.HealthPoints <= this.fighter.Opponent.HealthPoints;
	            case "doppelganger": return true;
	            case "heal_bot": return true;
	            case "mortar_bot": return true;
	        }
	        return false;
	    }


	    /// <summary>
	    /// For these tactics Update first raises a swipe toward the opponent when the attack
	    /// distance is over 100.
	    /// </summary>
	    public bool TryToGetCloserBeforeAttack(string tacticId)
	    {
	        switch (tacticId)
	        {
	            case "flurry":
	            case "throw":
	            case "haymaker":
	            case "kneedrop":
	            case "knockback":
	            case "break_kick":
	            case "close_combat":
	            case "mega_attack":
	            case "uppercut":
	            case "mirror_kick":
	            case "grab_suplex": return true;
	        }
	        return false;
	    }


	    /// <summary>
	    /// Throws and grab_suplex never start a block; every other tactic may.
	    /// </summary>
	    public bool TryToBlock(string tacticId)
	    {
	        switch (tacticId)
	        {

	            case "throw":
	            case "grab_suplex": return false;

	            default: return true;
	        }
	    }


	    public void BlockUpdate()
		{
			// With blocking disabled for this AI level, no block actions are ever raised.
			if (!this.block)
				return;

			this.AlterBlockStatus();
		}

		void Swipe()
		{
			// Waits a random 30 to 59 frames (Next excludes the upper bound) between swipes. A
			// swipe is raised only within attack distance 200, and its direction is taken from
			// LookingSide.
			if (swipeCounter > 0)
			{
				swipeCounter--;
			}
			else
			{
				swipeCounter = rnd.Next(30, 60);
				Side lookSide = fighter.LookingSide();
				if (this.fighter.AttackDistanceFrom(fighter.Opponent) < 200)
					if (OnTriggerTactic != null)
						OnTriggerTactic(this, lookSide == Side.Left ? "swipe_right" : "swipe_left");
			}
		}

		//--------------------------------------
		// Main methods
		//--------------------------------------
		
		public void Update()
		{
		    // A dead fighter takes no action at all.
		    if (this.fighter.DeadCertified)
		    {
		        return;
		    }

		    // With TacticDelay 10, calls 1 to 10 only count down; tactic selection happens on call
		    // 11.
		    if (this.delayFrames > 0)
			{
				this.delayFrames--;

				this.BlockUpdate();

				// Idle swipes during the delay happen only while the fighter's current move is
				// stand.
				if (this.fighter.CurrentMove.id == "stand")
				    this.Swipe();

                return;
			}

            this.delayFrames = this.totalDelayFrames;

			// With no living opponent the pending tactic becomes DoNothing and searching is left
			// unchanged.
			if (this.fighter.Opponent == null || this.fighter.Opponent.DeadCertified)
			{
				this.nextTactic = this.doNothing;
				return;
			}

			if (this.searching)
			{
			    this.Swipe();

                this.nextTactic = null;

				var hand = this.fighter.Deck.Hand;
				if (this.fighter.Deck.SpecialTactic != null && this.fighter.Deck.SpecialTactic.CanTrigger())
				{
					this.nextTactic = this.fighter.Deck.SpecialTactic;
				}
				else
				{
					// The first triggerable card in hand order is used, so earlier cards win.
					for (int i = 0; i < this.fighter.Deck.Hand.Count; i++)
					{
						Tactic tactic = this.fighter.Deck.Hand[i];
						if (tactic.CanTrigger())
						{
							this.nextTactic = tactic;
							break;
						}
					}
				}
				if (this.nextTactic == null)
				{
					bool foundTactic = false;
					bool hasCandidate = false;
					for (int i = 0; i < hand.Count; i++)
						if (hand[i].Id != "stand_counter_attack" && hand[i].Id != "mega_counter")
							hasCandidate = true;
					// With no card other than counter moves, searching stays on and another
					// pick is made after the next delay.
					if (!hasCandidate)
						return;
					while (!foundTactic)
					{
						// Any card in the hand may be picked; counter moves are skipped.
						this.nextTactic = hand[this.rnd.Next(0, hand.Count)];
						if (this.nextTactic.Id != "stand_counter_attack" && this.nextTactic.Id != "mega_counter")
							foundTactic = true;
					}
				}
				// If the tactic is not ready, searching stays on and a new pick is made after the
				// next delay.
				if (this.fighter.IsTacticReady(this.nextTactic.Id))
				{
				    // The approach swipe is raised in the same frame, just before the tactic
				    // itself.
				    if (this.fighter.AttackDistanceFrom(fighter.Opponent) > 100 && this.TryToGetCloserBeforeAttack(this.nextTactic.Id))
				    {
				        Side lookSide = this.fighter.LookingSide();
				        if (this.OnTriggerTactic != null)
				        {
				            this.OnTriggerTactic(this, lookSide == Side.Left ? "swipe_right" : "swipe_left");
				        }
				    }

					if (this.OnTriggerTactic != null)
					{
						this.OnTriggerTactic(this, this.nextTactic.Id);
					}

				    this.searching = this.KeepSearchingAfterTactic(this.nextTactic.Id);

					this.nextTactic = null;
				}
			}
		}
	}
}
