/*
 * Picks a fighter's move on each NextMove call and runs its block meter, drawing on four sources
 * of behaviour. Queued active tactics run one at a time as the current tactic. A single timed
 * active tactic, a single timed passive tactic and a list of SetFlag tactics count down in
 * UpdateAll. The default tactic fills in when none of the others is present. The priority is
 * current active, then timed active, then timed passive, then default, and GetRunningTactic,
 * GetRegularMove and Reset all follow it. The constructor leaves BlockEnergy at zero, so blocking
 * needs ClearTactics, ForceBlocking or enough UpdateAll ticks to refill the meter first.
 */
namespace Pellabex.Quaneno.Enjin
{
    using System.Collections.Generic;

    public class TacticRunner
    {
        /// <summary>
        /// SetFlag tactics currently counting down; AddTactic keeps at most one entry per Id.
        /// </summary>
        private List<SetFlag> timedFlagTactics;
        private TimedPassiveTactic timedPassiveTactic;
        private TimedActiveTactic timedActiveTactic;
        /// <summary>
        /// Tactics waiting to run; GetRegularMove dequeues and initializes the next one only when
        /// no tactic is current or the current one is Cancellable.
        /// </summary>
        private Queue<Tactic> activeTactics;
        /// <summary>
        /// Set by CurrentTactic_OnTacticFinished; the following GetRegularMove call reports the
        /// finish and clears currentActiveTactic.
        /// </summary>
        private bool tacticFinished;
        private Tactic currentActiveTactic;
        /// <summary>
        /// The tactic that the previous GetRegularMove used; a different tactic on the next call
        /// triggers its Reset and OnRunningTacticChanged.
        /// </summary>
        private Tactic lastTactic;
        private Tactic defaultTactic;
        private Fighter fighter;
        private Fight fight;
        private bool blocking;
        /// <summary>
        /// Both limits are counted in UpdateAll calls.
        /// </summary>
        private int maxBlockEnergy;
        private int blockStunDuration;
        /// <summary>
        /// A one-shot move set by ProcessSwipe, with empty meaning none; GetRegularMove returns and
        /// clears it ahead of any tactic.
        /// </summary>
        private string forceNextMove = string.Empty;
        /// <summary>
        /// When false, UpdateAll does not drain energy during a block; DepleteBlockEnergy drains
        /// regardless.
        /// </summary>
        private bool penaltyEnabled; 
        /// <summary>
        /// True once GetBlockingMove has supplied a move, and false again when GetRegularMove
        /// reaches tactic selection; UpdateAll drains energy only while it is true.
        /// </summary>
        private bool effectiveBlock;
        /// <summary>
        /// Static, so every TacticRunner shares one list, and each constructor replaces it, so
        /// runners built earlier also switch to the new list.
        /// </summary>
        private static List<Combo> combos;

        /// <summary>
        /// Ranges from 0 to maxBlockEnergy; StartBlocking needs it full.
        /// </summary>
        public int BlockEnergy { get; private set; }

        /// <summary>
        /// Remaining stun ticks; while above zero StartBlocking refuses and NextDefaultMove returns
        /// stand.
        /// </summary>
        public int BlockPenalty { get; private set; }

        public int MaxBlockEnergy
        {
            get => this.maxBlockEnergy;
        }

        /// <summary>
        /// Block limits scale base values of 240 and 180 ticks and truncate toward zero:
        /// multipliers 1.5 and 0.5 give a meter of 360 and a stun of 90.
        /// </summary>
        public TacticRunner(Tactic defaultTactic, Fighter fighter, Fight fight, float blockDurationMultiplier, float blockStunDurationMultiplier)
        {
            this.fighter = fighter;
            this.fight = fight;
            this.activeTactics = new Queue<Tactic>();
            this.timedActiveTactic = null;
            this.timedPassiveTactic = null;
            this.defaultTactic = defaultTactic;
            this.timedFlagTactics = new List<SetFlag>();
            this.blocking = false;
            this.effectiveBlock = false;
            this.maxBlockEnergy = (int)(240 * blockDurationMultiplier);
            this.blockStunDuration = (int)(180 * blockStunDurationMultiplier);

            // The only combo defined is hook, knockback, close_combat.
            combos = new List<Combo>();
            combos.Add(new Combo(new string[] { "hook", "knockback", "close_combat" }));

            this.ResetCombos();
        }
        
        private void ResetCombos()
        {
            for (int i = 0; i < TacticRunner.combos.Count; ++i)
            {
                TacticRunner.combos[i].Reset();
            }
        }

        /// <summary>
        /// Passes a completed tactic's id to each combo in order and returns the final tactic of
        /// the first combo whose Check reports true, or empty if none does.
        /// </summary>
        private string CheckCombos(string tactic)
        {
            for (int i = 0; i < TacticRunner.combos.Count; ++i)
            {
                if (TacticRunner.combos[i].Check(tactic))
                {
                    return TacticRunner.combos[i].GetFinalTactic();
                }
            }
            return string.Empty;
        }

        public event TacticRunner.TimedTacticsChangeEventHandler OnTimedTacticsChange;
        public event TacticRunner.ActiveTacticsChangeEventHandler OnActiveTacticsChange;
        public event TacticRunner.TacticStartedEventHandler OnTacticStarted;
        public event TacticRunner.TacticFinishedEventHandler OnTacticFinished;

        public event TacticRunner.TimedTacticFinishedEventHandler OnTimedTacticFinished;

        public event TacticRunner.RunningTacticChangedEventHandler OnRunningTacticChanged;

        public event TacticRunner.BlockPenaltyStunHandler OnBlockPenalyStun;

        public delegate void TimedTacticsChangeEventHandler(TimedActiveTactic timedActiveTactic, TimedPassiveTactic timedPassiveTactic, SetFlag[] flagTactics);

        public delegate void ActiveTacticsChangeEventHandler(Tactic currentTactic, Tactic[] queue);

        public delegate void TacticStartedEventHandler(Tactic tactic);

        public delegate void TacticFinishedEventHandler(Tactic tactic);

        public delegate void TimedTacticFinishedEventHandler(Tactic tactic);

        public delegate void RunningTacticChangedEventHandler(Tactic tactic);

        public delegate void BlockPenaltyStunHandler();

        /// <summary>
        /// Applies the priority order; the result is the default tactic when no other slot is
        /// filled.
        /// </summary>
        private Tactic GetRunningTactic()
        {
            Tactic tactic = this.defaultTactic;
            if (this.currentActiveTactic != null)
            {
                tactic = this.currentActiveTactic;
            }
            else if (this.timedActiveTactic != null)
            {
                tactic = this.timedActiveTactic;
            }
            else if (this.timedPassiveTactic != null)
            {
                tactic = this.timedPassiveTactic;
            }
            return tactic;
        }

        /// <summary>
        /// Refuses while blocking or when the current move level does not loop. Otherwise a swipe
        /// toward the side the fighter faces sets dash_forward and any other direction sets
        /// dash_back. The move is used once by the next regular move, so if blocking starts first
        /// it waits until blocking ends.
        /// </summary>
        public bool ProcessSwipe(Side direction)
        {
            if (this.blocking || !this.fighter.CurrentMoveLevel.loop)
            {
                return false;
            }

            Side lookingSide = this.fighter.LookingSide();

            this.forceNextMove = direction == lookingSide ? "dash_forward" : "dash_back";
            return true;
        }

        /// <summary>
        /// This and the two methods below hand the request to whichever tactic GetRunningTactic
        /// picks, so the current active tactic answers when there is one.
        /// </summary>
        public bool ProcessGroundTap(Point3D position)
        {
            Tactic tactic = this.GetRunningTactic();
            return tactic.ProcessGroundTap(position);
        }

        public bool FaceToPoint()
        {
            Tactic tactic = this.GetRunningTactic();

            return tactic.FaceToPoint();
        }

        public Point3D GetPointToFace()
        {
            Tactic tactic = this.GetRunningTactic();

            return tactic.GetPointToFace();
        }

        /// <summary>
        /// The new tactic is reset and reported by GetRegularMove the first time it is chosen
        /// there.
        /// </summary>
        public void SetDefaultTactic(Tactic tactic)
        {
            this.defaultTactic = tactic;
        }

        /// <summary>
        /// Ignores null so empty slots can be passed straight in; finalizes before notifying, so
        /// listeners receive an already finalized tactic.
        /// </summary>
        private void DispatchTimedTacticFinishedEvent(Tactic tactic)
        {
            if (tactic == null)
            {
                return;
            }

            tactic.FinalizeAll();

            if (this.OnTimedTacticFinished != null)
            {
                this.OnTimedTacticFinished(tactic);
            }
        }

        private void DispatchTimedTacticsChangedEvent()
        {
            if (this.OnTimedTacticsChange != null)
            {
                this.OnTimedTacticsChange(this.timedActiveTactic, this.timedPassiveTactic, this.timedFlagTactics.ToArray());
            }
        }

        /// <summary>
        /// Finalizes and reports the current tactic and every queued active tactic, then the timed
        /// active tactic; the timed passive tactic and flag tactics are kept.
        /// </summary>
        public void ClearActiveTactics()
        {
            if (this.currentActiveTactic != null)
            {
                this.currentActiveTactic.FinalizeAll();
                if (this.OnTacticFinished != null)
                {
                    this.OnTacticFinished(this.currentActiveTactic);
                }
            }

            while (this.activeTactics.Count > 0)
            {
                Tactic tactic = this.activeTactics.Dequeue();
                tactic.FinalizeAll();
                if (this.OnTacticFinished != null)
                {
                    this.OnTacticFinished(tactic);
                }
            }

            this.currentActiveTactic = null;

            if (this.OnActiveTacticsChange != null)
            {
                // Listeners receive a null current tactic and an empty queue.
                this.OnActiveTacticsChange(this.currentActiveTactic, this.activeTactics.ToArray());
            }

            // Also remove Timed Active tactics
            if (this.timedActiveTactic != null)
            {
                this.timedActiveTactic.FinalizeAll();
                if (this.OnTimedTacticFinished != null)
                {
                    this.OnTimedTacticFinished(this.timedActiveTactic);
                }

                this.timedActiveTactic = null;
            }

            this.DispatchTimedTacticsChangedEvent();
        }

        /// <summary>
        /// Also ends the timed passive tactic. The Reflect flag is only marked expired here; it
        /// leaves the list, with its finish event, at the next UpdateTimedTactics.
        /// </summary>
        public void ClearTacticsOnKnockdown()
        {
            // First, remove all active tactics
            this.ClearActiveTactics();

            if (this.timedPassiveTactic != null)
            {
                this.DispatchTimedTacticFinishedEvent(this.timedPassiveTactic);
                this.timedPassiveTactic = null;
            }

            this.ForceFlagExpiration(TacticRunnerFlags.Reflect);

            // Dispatch the event
            this.DispatchTimedTacticsChangedEvent();
        }

        /// <summary>
        /// Ends every tactic with finish events and resets combo progress. It also restores the
        /// block state to a full meter, no stun, penalties enabled and blocking off.
        /// </summary>
        public void ClearTactics()
        {
            this.ResetCombos();

            if (this.currentActiveTactic != null)
            {
                this.currentActiveTactic.FinalizeAll();
                if (this.OnTacticFinished != null)
                {
                    this.OnTacticFinished(this.currentActiveTactic);
                }
            }

            // Iterate tactics collections
            // Dispatch event for each individual tactic
            this.DispatchTimedTacticFinishedEvent(this.timedActiveTactic);
            this.DispatchTimedTacticFinishedEvent(this.timedPassiveTactic);

            for (int i = 0; i < this.timedFlagTactics.Count; ++i)
            {
                this.timedFlagTactics[i].FinalizeAll();
                this.DispatchTimedTacticFinishedEvent(this.timedFlagTactics[i]);
            }

            while (this.activeTactics.Count > 0)
            {
                Tactic tactic = this.activeTactics.Dequeue();
                tactic.FinalizeAll();
                if (this.OnTacticFinished != null)
                {
                    this.OnTacticFinished(tactic);
                }
            }

            this.currentActiveTactic = null;
            this.timedActiveTactic = null;
            this.timedPassiveTactic = null;
            this.timedFlagTactics = new List<SetFlag>();

            // Dispatch the events
            if (this.OnActiveTacticsChange != null)
            {
                this.OnActiveTacticsChange(this.currentActiveTactic, this.activeTactics.ToArray());
            }
            this.DispatchTimedTacticsChangedEvent();
            this.tacticFinished = false;
            this.BlockEnergy = this.maxBlockEnergy;
            this.BlockPenalty = 0;
            this.penaltyEnabled = true;
            this.blocking = false;
        }

        /// <summary>
        /// Routes by runtime type, and the first match wins. A SetFlag replaces any flag tactic
        /// with the same Id, and TimedPassiveTactic and TimedActiveTactic each replace their single
        /// slot; these three are initialized and hooked to F_OnTacticFinished at once. Any other
        /// tactic empties the timed active slot and joins the queue uninitialized, and
        /// GetRegularMove initializes it when it is dequeued.
        /// </summary>
        public void AddTactic(Tactic tactic)
        {
            if (tactic is SetFlag)
            {
                SetFlag sf = tactic as SetFlag;
                tactic.Initialize(this.fighter, this.fight);

                // Remove any tactic with same ID
                this.timedFlagTactics = this.timedFlagTactics.FindAll((SetFlag t)=> { return t.Id != sf.Id; });

                this.timedFlagTactics.Add(sf);
                sf.OnTacticFinished += new Tactic.TacticFinishedEventHandler(this.F_OnTacticFinished);
                this.DispatchTimedTacticsChangedEvent();
            }
            else if (tactic is TimedPassiveTactic)
            {
                tactic.Initialize(this.fighter, this.fight);

                this.timedPassiveTactic = tactic as TimedPassiveTactic;
                this.timedPassiveTactic.OnTacticFinished += new Tactic.TacticFinishedEventHandler(this.F_OnTacticFinished);
                this.DispatchTimedTacticsChangedEvent();
            }
            else if (tactic is TimedActiveTactic)
            {
                tactic.Initialize(this.fighter, this.fight);

                this.timedActiveTactic = tactic as TimedActiveTactic;
                this.timedActiveTactic.OnTacticFinished += new Tactic.TacticFinishedEventHandler(this.F_OnTacticFinished);
                this.DispatchTimedTacticsChangedEvent();
            }
            else
            {
                this.timedActiveTactic = null;
                this.DispatchTimedTacticsChangedEvent();

                this.activeTactics.Enqueue(tactic);
                if (this.OnActiveTacticsChange != null)
                {
                    this.OnActiveTacticsChange(this.currentActiveTactic, this.activeTactics.ToArray());
                }
            }
        }

        /// <summary>
        /// Finalizes and reports a timed or flag tactic that raises its finish event, but leaves
        /// its slot or list entry in place; UpdateTimedTactics removes it once Expired is true.
        /// </summary>
        private void F_OnTacticFinished(Tactic tactic, bool complete)
        {
            this.DispatchTimedTacticFinishedEvent(tactic);
        }

        /// <summary>
        /// Without an opponent the fighter stands, and while blocking no tactic is consulted.
        /// </summary>
        public string NextMove()
        {
            if (this.fighter.Opponent == null)
            {
                return "stand";
            }

            if (this.blocking)
            {
                return this.GetBlockingMove();
            }

            return this.GetRegularMove();
        }

        /// <summary>
        /// Matches the opponent's stance before blocking. Against a standing opponent, a standing
        /// fighter returns block and any other returns stand first. Against a non-standing
        /// opponent, a standing fighter returns crouch first and any other returns crouch_block.
        /// effectiveBlock turns true even for the stance-changing moves.
        /// </summary>
        private string GetBlockingMove()
        {
            this.effectiveBlock = true;
            const string block = "block";
            const string crouchBlock = "crouch_block";
            const string stand = "stand";
            const string crouch = "crouch";
            if (this.fighter.Opponent.IsStanding)
            {
                if (this.fighter.IsStanding)
                {
                    return block;
                }
                return stand;
            }
            else
            {
                if (this.fighter.IsStanding)
                {
                    return crouch;
                }
                return crouchBlock;
            }

        }

        public bool HoldBlocking
        {
            get { return this.blocking; }
        }

        public void RemoveBlockPenalty()
        {
            this.BlockPenalty = 0;
        }

        /// <summary>
        /// Clears any stun and fills the meter first, so the following StartBlocking always sets
        /// blocking.
        /// </summary>
        public void ForceBlocking(bool penaltyEnabled = true)
        {
            this.BlockPenalty = 0;
            this.BlockEnergy = this.maxBlockEnergy;
            this.StartBlocking(penaltyEnabled);
        }

        /// <summary>
        /// Blocking starts only with no stun and a full meter; penaltyEnabled is updated even when
        /// the start is refused.
        /// </summary>
        public void StartBlocking(bool penaltyEnabled = true)
        {
            this.penaltyEnabled = penaltyEnabled;
            if (this.BlockPenalty == 0 && this.CanBlock())
            {
                this.blocking = true;
            }
        }

        /// <summary>
        /// Releasing a block empties the meter, so with a 240 meter StartBlocking succeeds again
        /// only after 240 UpdateAll ticks.
        /// </summary>
        public void StopBlocking()
        {
            if (this.blocking)
            {
                this.BlockEnergy = 0;
                this.blocking = false;
            }
        }

        public bool CanBlock()
        {
            return this.BlockEnergy >= this.maxBlockEnergy;
        }
        
        /// <summary>
        /// A forced dash returns before effectiveBlock is cleared and before any queue bookkeeping,
        /// which then waits for the next call.
        /// </summary>
        private string GetRegularMove()
        {
            if (this.forceNextMove != string.Empty)
            {
                string move = this.forceNextMove;
                this.forceNextMove = string.Empty;
                return move;
            }

            this.effectiveBlock = false;

            // A finish recorded by the event handler is acted on here: listeners are told, the
            // slot is emptied and the queue change is published.
            if (this.currentActiveTactic != null && this.tacticFinished)
            {
                if (this.OnTacticFinished != null)
                {
                    this.OnTacticFinished(this.currentActiveTactic);
                }

                this.currentActiveTactic = null;

                if (this.OnActiveTacticsChange != null)
                {
                    this.OnActiveTacticsChange(this.currentActiveTactic, this.activeTactics.ToArray());
                }
            }

            // A Cancellable current tactic is replaced as soon as another is queued; any other
            // keeps running until it finishes.
            if (this.currentActiveTactic == null || this.currentActiveTactic.Cancellable)
            {
                if (this.activeTactics.Count > 0)
                {
                    this.tacticFinished = false;
                    this.currentActiveTactic = this.activeTactics.Dequeue();
                    this.currentActiveTactic.Initialize(this.fighter, this.fight);
                    this.currentActiveTactic.OnTacticFinished += new Tactic.TacticFinishedEventHandler(this.CurrentTactic_OnTacticFinished);
                    if (this.OnActiveTacticsChange != null)
                    {
                        this.OnActiveTacticsChange(this.currentActiveTactic, this.activeTactics.ToArray());
                    }

                    if (this.OnTacticStarted != null)
                    {
                        this.OnTacticStarted(this.currentActiveTactic);
                    }
                }
            }

            // An active or timed active tactic drops an AutoBlock or Counterattack passive before
            // taking over.
            Tactic tactic = this.defaultTactic;
            if (this.currentActiveTactic != null)
            {
                this.DisableAutoblock();
                tactic = this.currentActiveTactic;
            }
            else if (this.timedActiveTactic != null)
            {
                this.DisableAutoblock();
                tactic = this.timedActiveTactic;
            }
            else if (this.timedPassiveTactic != null)
            {
                tactic = this.timedPassiveTactic;
            }

            // Reference comparison; for example, when a timed active tactic expires, the passive
            // or default tactic that takes over is reset and announced.
            if (tactic != this.lastTactic)
            {
                this.lastTactic = tactic;

                tactic.Reset();

                if (this.OnRunningTacticChanged != null)
                {
                    this.OnRunningTacticChanged(tactic);
                }
            }

            return tactic.GetMove();
        }

        public void Reset()
        {
            Tactic tactic = this.GetRunningTactic();

            tactic.Reset();
        }

        /// <summary>
        /// Bypasses the queue and all timed tactics, and returns stand while a stun lasts.
        /// </summary>
        public string NextDefaultMove()
        {
            if (this.BlockPenalty > 0)
            {
                return "stand";
            }
            return this.defaultTactic.GetMove();
        }

        /// <summary>
        /// Ends and reports the passive tactic only when it is an AutoBlock or Counterattack; other
        /// passive tactics stay.
        /// </summary>
        private void DisableAutoblock()
        {
            if (this.timedPassiveTactic != null)
            {
                if (this.timedPassiveTactic is AutoBlock || this.timedPassiveTactic is Counterattack)
                {
                    this.DispatchTimedTacticFinishedEvent(this.timedPassiveTactic);
                    this.timedPassiveTactic = null;
                    this.DispatchTimedTacticsChangedEvent();
                }
            }
        }

        /// <summary>
        /// True only when nothing is current and the queue's head is a DoBreakingMove, which the
        /// next GetRegularMove will start.
        /// </summary>
        public bool NextActiveTacticIsBreaking
        {
            get
            {
                return this.currentActiveTactic == null && this.activeTactics.Count > 0 && this.activeTactics.Peek() is DoBreakingMove;
            }
        }
        
        /// <summary>
        /// Runs one tick: timed tactics count down first, then the block meter. While blocking,
        /// with penalties enabled and a blocking move issued, energy drops by one, and reaching
        /// zero ends the block with a stun. When not blocking, a stun counts down before any
        /// refill. With defaults a drained meter needs 180 + 240 = 420 ticks before CanBlock is
        /// true again.
        /// </summary>
        public void UpdateAll()
        {
            this.UpdateTimedTactics();

            if (this.blocking)
            {
                if (this.penaltyEnabled && this.effectiveBlock)
                {
                    this.BlockEnergy--;
                    if (this.BlockEnergy <= 0)
                    {
                        this.BlockEnergy = 0;
                        this.blocking = false;
                        this.BlockPenalty = this.blockStunDuration;
                        if (this.OnBlockPenalyStun != null)
                        {
                            this.OnBlockPenalyStun();
                        }
                    }
                }
            }
            else if (this.BlockPenalty > 0)
            {
                this.BlockPenalty--;
            }
            else if (this.BlockEnergy < this.maxBlockEnergy)
            {
                this.BlockEnergy++;
            }
        }

        /// <summary>
        /// Applies only while blocking, and ignores penaltyEnabled. For example, 240 minus 100
        /// leaves 140; a further 150 clamps at 0, ends the block and starts the stun.
        /// </summary>
        public void DepleteBlockEnergy(int amount)
        {
            if (this.blocking)
            {
                this.BlockEnergy -= amount;

                if (this.BlockEnergy <= 0)
                {
                    this.BlockEnergy = 0;
                    this.blocking = false;
                    this.BlockPenalty = this.blockStunDuration;

                    if (this.OnBlockPenalyStun != null)
                    {
                        this.OnBlockPenalyStun();
                    }
                }
            }
        }

        /// <summary>
        /// Sends at most one change event per tick, however many tactics expired.
        /// </summary>
        private void UpdateTimedTactics()
        {
            bool tacticsChanged = false;

            // Active tactic
            if (this.timedActiveTactic != null)
            {
                this.timedActiveTactic.Update();
                if (this.timedActiveTactic.Expired())
                {
                    this.DispatchTimedTacticFinishedEvent(this.timedActiveTactic);
                    this.timedActiveTactic = null;
                    tacticsChanged = true;
                }
            }

            // Passive tactic
            if (this.timedPassiveTactic != null)
            {
                this.timedPassiveTactic.Update();
                if (this.timedPassiveTactic.Expired())
                {
                    this.DispatchTimedTacticFinishedEvent(this.timedPassiveTactic);
                    this.timedPassiveTactic = null;
                    tacticsChanged = true;
                }
            }

            // Flag tactic
            for (int i = this.timedFlagTactics.Count-1; i >= 0; --i)
            {
                this.timedFlagTactics[i].Update();
                if (this.timedFlagTactics[i].Expired())
                {
                    this.DispatchTimedTacticFinishedEvent(this.timedFlagTactics[i]);
                    this.timedFlagTactics.RemoveAt(i);
                    tacticsChanged = true;
                }
            }

            if (tacticsChanged)
            {
                this.DispatchTimedTacticsChangedEvent();
            }
        }

        /// <summary>
        /// Matches on Flag, not Id; a force-expired entry still counts until the next
        /// UpdateTimedTactics removes it.
        /// </summary>
        public bool IsFlagActive(string flag)
        {
            for (int i = 0; i < this.timedFlagTactics.Count; ++i)
            {
                if (this.timedFlagTactics[i].Flag == flag)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Drops every entry with this Flag without finalizing, finish events or a change event.
        /// </summary>
        public void RemoveFlag(string flag)
        {
            List<SetFlag> newTFT = new List<SetFlag>();
            for (int i = 0; i < this.timedFlagTactics.Count; ++i)
            {
                if (this.timedFlagTactics[i].Flag != flag)
                {
                    newTFT.Add(this.timedFlagTactics[i]);
                }
            }

            this.timedFlagTactics = newTFT;
        }

        /// <summary>
        /// Marks matching entries expired; their removal and events come from the next
        /// UpdateTimedTactics.
        /// </summary>
        public void ForceFlagExpiration(string flag)
        {
            for (int i = 0; i < this.timedFlagTactics.Count; ++i)
            {
                if (this.timedFlagTactics[i].Flag == flag)
                {
                    this.timedFlagTactics[i].ForceExpiration();
                }
            }
        }

        /// <summary>
        /// Gives the same answer as HoldBlocking.
        /// </summary>
        public bool IsBlocking()
        {
            bool newVar = true;
            return this.blocking == newVar;
        }

        public bool EffectiveBlock()
        {
            return this.effectiveBlock;
        }

        /// <summary>
        /// Only records the finish for GetRegularMove; combos advance only on complete finishes,
        /// and a completed combo is only logged.
        /// </summary>
        private void CurrentTactic_OnTacticFinished(Tactic tactic, bool complete)
        {
            this.tacticFinished = true;
            if (complete)
            {
                string finaltactic = this.CheckCombos(tactic.Id);
                if (finaltactic != string.Empty)
                {
                    UnityEngine.Debug.Log("COMBO " + finaltactic);
                }
            }
        }

        /// <summary>
        /// True whenever no queued tactic is current, even while a timed active or passive tactic
        /// runs.
        /// </summary>
        public bool DefaultTacticRunning()
        {
            return this.currentActiveTactic == null;
        }

        /// <summary>
        /// Unlike GetRunningTactic, skips timed tactics and falls back straight to the default
        /// tactic.
        /// </summary>
        public Point2D GetVirtualMovement()
        {
            if (this.currentActiveTactic != null)
            {
                return this.currentActiveTactic.GetVirtualMovement();
            }

            return this.defaultTactic.GetVirtualMovement();
        }
    }
}
