/*
 * Runs one combatant frame by frame. UpdateAll ticks the counters, moves the current move on or
 * picks a new one, runs that move's events for the current frame, and then turns speed, impulses
 * and scripted motion into a position step that goes out through OnPositionChanged. Moves start
 * through DoMove, which clears per-move state, switches State to the move level's target state and
 * raises OnMoveStarted. A TacticRunner (from InitializeTacticRunner) supplies next moves and
 * blocking, and a TacticDeck (from InitializeDeck) tracks card readiness and the special meter.
 * Selected equipment items add onto multipliers at construction, and incoming hits pass through
 * ProcessImpact, which picks a reaction move before DoDamage lowers health.
 */
using System;
using System.Collections.Generic;
using Pellabex;

namespace Pellabex.Quaneno.Enjin
{
    
    public class Fighter
    {
        /// <summary>
        /// Number of UpdateAll ticks after the last IncreaseHitCount before UpdateCounters resets
        /// HitCount to zero.
        /// </summary>
        private const int HIT_COUNT_TIMER_PERIOD = 60;
        /// <summary>
        /// Added to Speed.y on every UpdateSpeed call unless a gravity move event is still counting
        /// down. Since UpdatePosition steps by Speed / 500, each frame of default gravity lowers
        /// the vertical step by another 0.6 units.
        /// </summary>
        private const float GRAVITY = -300f;

        public string Class;
        public int Level;
        public bool IsDoppelganger;
        /// <summary>
        /// Set by InitializeDeck from the deck's special cost, scaled by equipment.
        /// AddSpecialPoints clamps to it and SpecialIsFull compares against it.
        /// </summary>
        public int SpecialMaxPoints;
        /// <summary>
        /// Health maximum. ResetForRound restores HealthPoints to it, Heal caps at it, and
        /// ApplyEquipmentModifiers adds the summed equipment health modifier on top.
        /// </summary>
        public int InitialHealthPoints = 0;
        /// <summary>
        /// Starts at 1 and gains the bot modifier of every selected item. Within the shown code it
        /// is only accumulated.
        /// </summary>
        public float EquipmentBotMultiplier;
        /// <summary>
        /// ReflectedDamage of the "reflect" tactic parameters at the deck's level, or 0 when no
        /// parameters exist. Set by InitializeDeck.
        /// </summary>
        public float ReflectMultiplier;
        
        /// <summary>
        /// Base value behind the DamageMultiplier property. It starts at 1 and is scaled on read
        /// while electrify is active.
        /// </summary>
        private float damageMultiplier;
        /// <summary>
        /// Only when true can an unbalancing hit in ProcessImpact knock this fighter down or launch
        /// it.
        /// </summary>
        private bool Knockable;
        /// <summary>
        /// Base cylinder size. GetVolume scales both values by dimMultiplier percentages, and
        /// radius is half of size.x.
        /// </summary>
        private float height;        
        private float radius;        
        /// <summary>
        /// Number of blockCounter ticks after a block_start during which IsParrying is true. It is
        /// read from config and then scaled by the parry chance multiplier.
        /// </summary>
        private int parryTime;
        
                
        /// <summary>
        /// Each equipment value starts at 1 (health at 0) and grows by the matching modifier of
        /// every selected item. For example, two items each giving 0.1 speed make
        /// EquipmentSpeedMultiplier 1.2.
        /// </summary>
        private float EquipmentSpecialChargeMultiplier;
        private float EquipmentBlockingDamageMultiplier;
        private float EquipmentBlockDurationMultiplier;
        private float EquipmentBlockStunDurationMultiplier;
        private float EquipmentParryChanceMultiplier;
        private int EquipmentHealthModifier;
        private float EquipmentSpeedMultiplier;
        
        /// <summary>
        /// Counted up by IncreaseHitCount and cleared when HitCountTimer runs down to zero.
        /// </summary>
        public int HitCount = 0;
        /// <summary>
        /// Kept across rounds but halved with integer division by ResetForRound, so 7 becomes 3.
        /// </summary>
        public int SpecialPoints = 0;
        public int HealthPoints = 0;
        /// <summary>
        /// While true, UpdateAll skips move and tactic logic, non-forced DoMove calls return early,
        /// and AddTactic refuses input. ResetForRound clears it and plays "wakeup" instead of
        /// "stand".
        /// </summary>
        public bool DeadCertified = false;
        /// <summary>
        /// A y above 0 means airborne everywhere in this class: landing detection, cutscene
        /// deferral and the in-air branches of ProcessImpact all test it.
        /// </summary>
        public Point3D Position;
        /// <summary>
        /// Facing in radians, used by OrientatePoint to rotate local offsets. The standard and 2D
        /// look directions are plus or minus pi/2.
        /// </summary>
        public float Angle;
        public FighterState State;
        /// <summary>
        /// Assigned by DoMove. Many members read CurrentMove.GetLevel or CurrentMove.id directly,
        /// so they need a move to have started, as the constructor's ResetForRound does with
        /// "stand".
        /// </summary>
        public Move CurrentMove = null;
        /// <summary>
        /// Index into the current move level's event timeline. DoMove sets it to 0, runs frame 0
        /// and then advances it to 1.
        /// </summary>
        public int CurrentMoveFrame;
        /// <summary>
        /// Replaced by willBeOpponent at the start of the next CheckForNewMove, not at the moment
        /// SetOpponent is called.
        /// </summary>
        public Fighter Opponent;
        /// <summary>
        /// Read by CheckForNewMove to start the stand-then-victory sequence.
        /// </summary>
        public bool WillCelebrate;
        /// <summary>
        /// While set, UpdatePosition reports only the oriented scripted moveDelta and skips all
        /// physics. Every DoMove clears it, as does an unblocked hit.
        /// </summary>
        public Fighter GrabbedBy;
        /// <summary>
        /// Lets one CheckForNewMove pick a move while airborne. It is cleared as soon as it is
        /// used.
        /// </summary>
        public bool UpdateOnAir;
        /// <summary>
        /// While true, GetWorldSpaceForces pulls the fighter toward the opponent until they are
        /// within 70 units on the ground.
        /// </summary>
        public bool Hooked;
        public Tactic CurrentTactic;
        /// <summary>
        /// Projectile held by the fighter. A later smash impact turns it into a new fire event, and
        /// ResetForRound clears it.
        /// </summary>
        public MoveEventFire CatchedFire;
        /// <summary>
        /// Frames left for the scripted moveDelta motion. UpdateCounters lowers it and StopMovement
        /// zeroes it.
        /// </summary>
        public int moveCounter;
        /// <summary>
        /// Scripted local motion per frame in hundredths of a unit: UpdatePosition divides it by
        /// 100, after applying the speed multiplier when not grabbed.
        /// </summary>
        public Point3D moveDelta;
        /// <summary>
        /// Percent scale and offset applied by GetVolume. DoMove resets them to 100 and 0, and
        /// dimension events change them.
        /// </summary>
        private Point2D dimMultiplier;
        private Point2D dimOffset;
        /// <summary>
        /// Gravity that replaces GRAVITY while customGravityCounter is above 0.
        /// </summary>
        private float customGravity;
        private int customGravityCounter;
        private int HitCountTimer;
        private int invulnerabilityCounter;
        /// <summary>
        /// Frames since the last block_start. It increments every UpdateCounters without an upper
        /// limit and is compared against parryTime.
        /// </summary>
        private int blockCounter;
        /// <summary>
        /// Remaining stun frames. UpdateCounters raises it to the runner's BlockPenalty before
        /// lowering it by one each tick.
        /// </summary>
        private int stunned;
        /// <summary>
        /// Counts down the standing pause before the victory move begins.
        /// </summary>
        private int preCelebrateCounter;
        /// <summary>
        /// Length of the current move in frames. It may come from the move level, from an override
        /// passed to DoMove, or be extended by AddMoveDuration.
        /// </summary>
        private int CurrentMoveDuration;
        /// <summary>
        /// Accumulated velocity. UpdatePosition moves the fighter by Speed / 500 per frame, in
        /// local space.
        /// </summary>
        private Point3D Speed;
        /// <summary>
        /// Each impulse adds its magnitude to Speed once per frame for as many frames as its life.
        /// </summary>
        private List<Impulse> Impulses;
        private bool PreCelebrate;
        private bool Celebrate;
        /// <summary>
        /// Mirror of the runner's current active tactic, updated through OnActiveTacticsChange and
        /// read by Threatening.
        /// </summary>
        private Tactic currentActiveTactic;
        /// <summary>
        /// Cutscene requested while airborne. It is held here with its length until UpdatePosition
        /// detects the landing.
        /// </summary>
        private string willTriggerCinematic;
        private int cinematicWillLast;
        private Fighter willBeOpponent;
        
        public Team Team;

        /// <summary>
        /// Set only by the UserFighter constructor. The UserFighter property falls back to
        /// User.Fighter when it is null.
        /// </summary>
        private UserFighter userFighter;

        /// <summary>
        /// The delegates and events below carry simulation results outward. Each raise site checks
        /// for a null subscriber list first.
        /// </summary>
        public delegate void TimedTacticsChangeEventHandler (TimedActiveTactic timedActiveTactic, TimedPassiveTactic timedPassiveTactic, SetFlag[] flagTactics);
        public delegate void TacticFinishedEventHandler(Fighter fighter, Tactic tactic);
        public delegate void MoveStartedEventHandler(Fighter fighter, Move move);
        public delegate void AnimationSpeedChangedEventHandler(float speed);
        public delegate void PositionChangeEventHandler(Fighter fighter, Point3D delta);
        public delegate void ImpactCreatedEventHandler(Fighter fighter, MoveEventImpact ev, MortarBot mortarBot);
        public delegate void ImpactReceivedEventHandler(Fighter fighter, Impact impact, int damage, bool blocked, int freezeFrames, bool electrified);
        public delegate void TeleportEventHandler(Fighter fighter, MoveEventTeleport ev);
        public delegate void GrabAttemptEventHandler(Fighter fighter, MoveEventGrab ev);
        public delegate void HookAttemptEventHandler(Fighter fighter, MoveEventHook ev);
        public delegate void SpecialFullEventHandler(Fighter fighter);
        public delegate void ResetForRoundEventHandler();
        public delegate void OnResetSpecialEventHandler();
        public event TimedTacticsChangeEventHandler OnTimedTacticsChange;
        public event TacticFinishedEventHandler OnTacticFinished;
        public delegate void DoppelgangerActivatedEventHandler(Fighter fighter);
        public delegate void FinalizeEventHandler(Fighter fighter);
        public delegate void RunningTacticChangedEventHandler(Fighter fighter, Tactic tactic);
        public delegate void ProjectileCatchedEventHandler(Fighter fighter, MoveEventFire fire);
        public delegate void SoundEventHandler(Fighter fighter, string eventName);
        public delegate void VirtualMoveStartedEventHandler(Fighter fighter, string move);
        public delegate void BlockPenaltyStunHandler(Fighter fighter);
        
        public delegate void StunStartHandler(Fighter fighter);
        public delegate void StunEndHandler(Fighter fighter);


        public delegate void CutsceneTriggeredEventHandler(Fighter fighter, string cutsceneId, int length);
        public delegate void VfxTriggeredEventHandler(Fighter fighter, MoveEventVfx moveEventVfx);
        public delegate void HitGroundEventHandler(Fighter fighter);
        public delegate void VfxSwooshTriggeredEventHandler(Fighter fighter, MoveEventSwoosh moveEventSwoosh);
        public delegate void ReflectActivatedEventHandler(Fighter fighter, Point3D position, Projectile projectile);
        public delegate void EquipmentGraspedEventHandler(string bone, Point3D pos, Point3D rot);
        public delegate void EquipmentReleasedEventHandler();
        public delegate void TacticAddedEventHandler(Fighter fighter, Tactic tactic);
        public delegate void CollideEventHandler();
        
		public event MoveStartedEventHandler OnMoveStarted;
        public event VirtualMoveStartedEventHandler OnVirtualMoveStarted;
		public event PositionChangeEventHandler OnPositionChanged;
		public event ImpactCreatedEventHandler OnImpactCreated;
		public event AnimationSpeedChangedEventHandler OnAnimationSpeedChanged;
		public event ImpactReceivedEventHandler OnImpactReceived;
		public event TeleportEventHandler OnTeleport;
		public event GrabAttemptEventHandler OnGrabAttempt;
		public event HookAttemptEventHandler OnHookAttempt;
		public event SpecialFullEventHandler OnSpecialFull;
		public event ResetForRoundEventHandler OnResetForRound;
		public event OnResetSpecialEventHandler OnResetSpecial;
		public event DoppelgangerActivatedEventHandler OnDoppelgangerActivated;
		public event FinalizeEventHandler OnFinalize;
		public event RunningTacticChangedEventHandler OnRunningTacticChanged;
		public event ProjectileCatchedEventHandler OnProjectileCatched;

		public event SoundEventHandler OnSoundEvent;
        
        public event BlockPenaltyStunHandler OnBlockPenalyStun;
        
        public event StunStartHandler OnStunStart;
        public event StunEndHandler OnStunEnd;
        
        public event CutsceneTriggeredEventHandler OnCutsceneTriggered;
        public event VfxTriggeredEventHandler OnVfxTriggered;
        public event HitGroundEventHandler OnHitGround;
        public event VfxSwooshTriggeredEventHandler OnSwooshTriggered;
        public event ReflectActivatedEventHandler OnReflectActivated;
        public event EquipmentGraspedEventHandler OnEquipmentGrasped;
        public event EquipmentReleasedEventHandler OnEquipmentReleased;
        public event TacticAddedEventHandler OnTacticAdded;
        public event CollideEventHandler OnCollide;
        
        public delegate void SwipeEventHandler(Side direction);
        public event SwipeEventHandler OnSwipe;

        public delegate void BlockCommandReceivedEventHandler();
        public event BlockCommandReceivedEventHandler OnBlockCommandReceived;
        
        /// <summary>
        /// Prefers the fighter passed to the UserFighter constructor, then the User's fighter,
        /// otherwise null.
        /// </summary>
        public UserFighter UserFighter
        {
            get
            {
                if (userFighter != null)
                {
                    return userFighter;
                }
                return User != null ? User.Fighter : null;
            }
        }
        
        public bool SpecialIsFull()
        {
            // True once the meter reaches SpecialMaxPoints. AddSpecialPoints never stores more
            // than that.
            return SpecialPoints >= SpecialMaxPoints;
        }
        
        public bool AttackWillKO(string tacticId)
        {
            // Takes the tactic's base damage at level 1, with no multipliers or equipment applied,
            // and compares it to this fighter's health. For example, 20 base damage against 20
            // health returns true.
            int potentialDamage = TacticManager.GetTacticBaseDamage(tacticId, 1);
            return potentialDamage >= HealthPoints;
        }
        
        /// <summary>
        /// The getter falls back to a localised unknown label when there is no User. The setter
        /// writes through to User, so it requires User to be set.
        /// </summary>
        public string Name
        {
            get
            {
                if (User != null)
                {
                    return User.Name;
                }
                return LocalisationManager.GetLocale("TXT_LOBBY_UNKNOWN");
            }
            set
            {
                User.Name = value;
            }
        }
        
        /// <summary>
        /// Frames left in the current move; for example, duration 30 at frame 12 gives 18.
        /// ProcessImpact uses it for hit stun and block advantage.
        /// </summary>
        private int RemainingMoveTime
        {
            get
            {
                return CurrentMoveDuration - CurrentMoveFrame;
            }
        }

        public bool Invulnerable
        {
            get
            {
                return invulnerabilityCounter > 0;
            }
        }
        
        public bool IsStanding
        {
            get
            {
                return State == FighterState.Standing;
            }
        }
        
        public bool KnockedDown
        {
            get
            {
                return State == FighterState.Knockeddown;
            }
        }
        
        /// <summary>
        /// True from the first standing pause of the celebration on, so CheckForNewMove stops
        /// choosing other reactions.
        /// </summary>
        public bool Celebrating
        {
            get
            {
                return PreCelebrate || Celebrate;
            }
        }

        public float DamageMultiplier
        {
            get
            {
                // Multiplies the stored base by the electrify parameters' DamageMultiplier while
                // that flag is active; for example, 1.0 with 1.5 gives 1.5. The setter replaces
                // only the base.
                float multi = damageMultiplier;
                if (tacticRunner != null && tacticRunner.IsFlagActive(TacticRunnerFlags.Electrify))
                {
                    SMTacticParameters parameters = GetParametersForTactic("electrify");
                    if (parameters != null)
                    {
                        multi *= parameters.DamageMultiplier;
                    }
                }
                return multi;
            }
            set
            {
                damageMultiplier = value;
            }
        }
        
        /// <summary>
        /// Same flag test that DamageMultiplier and AddSpecialPoints use to add their electrify
        /// bonuses.
        /// </summary>
        public bool IsElectrified
        {
            get
            {
                return tacticRunner != null && tacticRunner.IsFlagActive(TacticRunnerFlags.Electrify);
            }
        }
        
        public MoveLevel CurrentMoveLevel
        {
            // Indexes the move level by CurrentTactic.Level as it stands, or by 0 when there is no
            // tactic. Requires CurrentMove to be set.
            get
            {
                if (CurrentTactic != null)
                {
                    return CurrentMove.GetLevel(CurrentTactic.Level);
                }
                return CurrentMove.GetLevel(0);
            }
        }
        
        public string CurrentActiveTacticId
        {
            get
            {
                return currentActiveTactic == null ? null : currentActiveTactic.Id;
            }
        }
        
        /// <summary>
        /// Used for arena bounds, for scrollerMode facing and for the CanTriggerNewTactics gate.
        /// Several paths allow it to be null.
        /// </summary>
        public Fight fight;
        
        public VirtualFighter virtualFighter;
        
        /// <summary>
        /// Set only by the User constructor. It stays null for fighters built from a UserFighter.
        /// </summary>
        public readonly User User;
        
        /// <summary>
        /// Null until InitializeTacticRunner runs, so most members check it before use.
        /// </summary>
        public TacticRunner tacticRunner;
        
        public TacticDeck Deck;

        

        public void Collide()
        {
            // Only raises OnCollide. No state in this class changes.
            if (OnCollide != null)
            {
                OnCollide();
            }
        }

        /// <summary>
        /// Adds the modifiers of every item selected for the fighter's class index, then applies
        /// the parry and health results. HealthPoints, already set by the constructor's
        /// ResetForRound, keeps its value until the next ResetForRound. Runs after the base
        /// constructor, so the multipliers it adds to have already been set to 1.
        /// </summary>
        private void ApplyEquipmentModifiers(UserFighter userFighter)
        {
            if (userFighter != null && userFighter.EquipmentItems != null)
            {
                for (int i = 0; i < userFighter.EquipmentItems.Count; i++)
                {
                    FighterEquipmentItem item = userFighter.EquipmentItems[i];
                    if (item.IsSelected(userFighter.ClassIndex))
                    {
                        EquipmentBlockingDamageMultiplier += item.BlockingDamageModifier;
                        EquipmentBlockDurationMultiplier += item.BlockDurationModifier;
                        EquipmentBlockStunDurationMultiplier += item.BlockStunDurationModifier;
                        EquipmentParryChanceMultiplier += item.ParryChanceModifier;
                        EquipmentHealthModifier += item.HealthModifier;
                        EquipmentSpeedMultiplier += item.SpeedModifier;
                        EquipmentBotMultiplier += item.BotModifier;
                        EquipmentSpecialChargeMultiplier += item.SpecialChargeModifier;
                    }
                }
                // Parry time changes only when the summed multiplier differs from 1. The cast
                // truncates, so 10 frames times 1.25 gives 12.
                if (!Pellabex.Utils.MathUtils.Approximately(EquipmentParryChanceMultiplier, 1f))
                {
                    parryTime = (int)(parryTime * EquipmentParryChanceMultiplier);
                }
                if (EquipmentHealthModifier != 0)
                {
                    InitialHealthPoints += EquipmentHealthModifier;
                }
            }
        }


        /// <summary>
        /// Returns 1 plus the duration modifiers of the selected items, matched against the
        /// tactic's tags; for example, 0.2 and 0.1 give 1.3. It returns 1 for an empty id, for no
        /// equipment, or for a tactic id with no static model.
        /// </summary>
        public float GetDefensiveTacticDurationEquipmentMultiplier(string tacticId)
        {
            if (string.IsNullOrEmpty(tacticId))
            {
                return 1f;
            }
            if (UserFighter == null || UserFighter.EquipmentItems == null || UserFighter.EquipmentItems.Count == 0)
            {
                return 1f;
            }
            SMTactic tactic = StaticModelManager.GetStaticModelObject<SMTactic>(tacticId);
            if (tactic == null)
            {
                return 1f;
            }
            int classIndex = UserFighter.ClassIndex;
            float multiplier = 1f;
            foreach (FighterEquipmentItem item in UserFighter.EquipmentItems)
            {
                if (item.IsSelected(classIndex))
                {
                    multiplier += item.GetDefensiveTacticDurationModifier(tactic.Tags);
                }
            }
            return multiplier;
        }

        /// <summary>
        /// Same summing pattern as the duration multiplier, but over each item's damage modifier
        /// for the tactic's tags.
        /// </summary>
        public float GetDamageEquipmentModifier(string tacticId)
        {
            if (string.IsNullOrEmpty(tacticId))
            {
                return 1f;
            }
            if (UserFighter == null || UserFighter.EquipmentItems == null || UserFighter.EquipmentItems.Count == 0)
            {
                return 1f;
            }
            SMTactic tactic = StaticModelManager.GetStaticModelObject<SMTactic>(tacticId);
            if (tactic == null)
            {
                return 1f;
            }
            int classIndex = UserFighter.ClassIndex;
            float result = 1f;
            foreach (FighterEquipmentItem item in UserFighter.EquipmentItems)
            {
                if (item.IsSelected(classIndex))
                {
                    result += item.GetDamageModifier(tactic.Tags);
                }
            }
            return result;
        }

        /// <summary>
        /// Same summing pattern again, over each item's resistance modifier for the tactic's tags.
        /// </summary>
        public float GetResistanceEquipmentModifier(string tacticId)
        {
            if (string.IsNullOrEmpty(tacticId))
            {
                return 1f;
            }
            if (UserFighter == null || UserFighter.EquipmentItems == null || UserFighter.EquipmentItems.Count == 0)
            {
                return 1f;
            }
            SMTactic tactic = StaticModelManager.GetStaticModelObject<SMTactic>(tacticId);
            if (tactic == null)
            {
                return 1f;
            }
            int classIndex = UserFighter.ClassIndex;
            float result = 1f;
            foreach (FighterEquipmentItem item in UserFighter.EquipmentItems)
            {
                if (item.IsSelected(classIndex))
                {
                    result += item.GetResistanceModifier(tactic.Tags);
                }
            }
            return result;
        }
        
        public Fighter(Point3D position, Point3D size, bool knockable, string fighterClass, Team team, Fight fight, int level, int setHealth)
        {
            // A setHealth of -1 means use the "fight_health" config value. A result of 0, from
            // config or from setHealth, falls back to the Health of the static level model for
            // this level.
            int healthPoints = setHealth != -1 ? setHealth : ConfigManager.GetConfig<int>("fight_health");

            if (healthPoints == 0)
            {
                SMLevel smLevel = StaticModelManager.GetStaticModelObjectByProperty("Pellabex.Quaneno.SMLevel", "Level", level) as SMLevel;
                healthPoints = smLevel.Health;
            }
            height = size.y;
            // Radius is half of size.x, so a size.x of 60 gives a cylinder of radius 30.
            radius = size.x / 2;
            Class = fighterClass;
            this.fight = fight;
            Knockable = knockable;
            Position = position;
            Angle = 0;
            Team = team;
            InitialHealthPoints = healthPoints;
            SpecialPoints = 0;
            damageMultiplier = 1f;
            Level = level;
            IsDoppelganger = false;
            // Impulses must exist before ResetForRound, because its ResetForces clears this list.
            Impulses = new List<Impulse>();
            // Sets HealthPoints and the opening stand move. tacticRunner and Deck are still null
            // here, so those reset steps are skipped.
            ResetForRound();
            // Created after ResetForRound, so the reset's virtualFighter.Reset call is skipped
            // during construction.
            virtualFighter = new VirtualFighter(this);
            EquipmentBlockDurationMultiplier = 1f;
            EquipmentBlockingDamageMultiplier = 1f;
            EquipmentBlockStunDurationMultiplier = 1f;
            EquipmentParryChanceMultiplier = 1f;
            EquipmentHealthModifier = 0;
            EquipmentSpeedMultiplier = 1f;
            EquipmentBotMultiplier = 1f;
            EquipmentSpecialChargeMultiplier = 1f;
            // Read last in the base constructor. The derived constructors then scale it through
            // ApplyEquipmentModifiers.
            parryTime = ConfigManager.GetConfig<int>("parry_time");
        }
           
		/// <summary>
		/// Takes the level from the user's fighter, or 1 when it is missing. User is assigned only
		/// after the base constructor, including its ResetForRound, has finished.
		/// </summary>
		public Fighter(User user, Point3D position, Point3D size, bool knockable, string fighterClass, Team team, Fight fight, int setHealth) : this (position, size, knockable, fighterClass, team, fight, user != null && user.Fighter != null ? user.Fighter.Level : 1, setHealth)
        {
            User = user;
            ApplyEquipmentModifiers(user != null ? user.Fighter : null);
            
        }
        
        /// <summary>
        /// Leaves User null, so Name returns the unknown label and InitializeDeck, which reads
        /// User, needs the User constructor instead.
        /// </summary>
        public Fighter(UserFighter userFighter, Point3D position, Point3D size, bool knockable, string fighterClass, Team team, Fight fight, int setHealth) : this (position, size, knockable, fighterClass, team, fight, userFighter != null ? userFighter.Level : 1, setHealth)
        {
            this.userFighter = userFighter;
            ApplyEquipmentModifiers(userFighter);
            
        }
        
        public void InitializeDeck() {
            Deck = new TacticDeck();
            // Draws 3 cards, or 2 when the deck belongs to someone other than the global user and
            // that fighter has 5 or fewer tactics.
            int numOfDraws = 3;
			if (User.Id != Global.User.Id && User.Fighter.tactics.Count <= 5) {
				numOfDraws -= 1;
			}
            Deck.Initialize (User, numOfDraws);
            Deck.FillHand ();
            SpecialMaxPoints = Deck.GetSpecialCost ();
            // The special cost is scaled by the charge multiplier and truncated; for example, 100
            // times 1.5 gives 150.
            SpecialMaxPoints = (int)(SpecialMaxPoints * EquipmentSpecialChargeMultiplier);
            SMTacticParameters sm = TacticManager.GetTacticParameters("reflect", Deck.GetLevelForTactic("reflect"));
            ReflectMultiplier = sm != null ? sm.ReflectedDamage : 0f;
        }

        /// <summary>
        /// Both normal and timed finishes go to the same handler, so both spend their card.
        /// virtualFighter is rebuilt here after the runner exists.
        /// </summary>
        public void InitializeTacticRunner (Tactic defaultTactic, Fight fight) {
            tacticRunner = new TacticRunner (defaultTactic, this, fight, EquipmentBlockDurationMultiplier, EquipmentBlockStunDurationMultiplier);
            tacticRunner.OnTacticFinished += TacticRunner_OnTacticFinished;
			tacticRunner.OnTimedTacticFinished += TacticRunner_OnTacticFinished;
            tacticRunner.OnRunningTacticChanged += TacticRunner_OnRunningTacticChanged;
            tacticRunner.OnBlockPenalyStun += TacticRunner_OnBlockPenalyStun;
            tacticRunner.OnActiveTacticsChange += TacticRunner_OnActiveTacticsChange;
            tacticRunner.OnTimedTacticsChange += TacticRunner_OnTimedTacticsChange;
            virtualFighter = new VirtualFighter(this);
        }

        public void SetOpponent (Fighter opponent)
        {
            // Deferred: CheckForNewMove copies this into Opponent the next time it runs.
            willBeOpponent = opponent;
        }
        
        private void TacticRunner_OnTimedTacticsChange(TimedActiveTactic timedActiveTactic, TimedPassiveTactic timedPassiveTactic, SetFlag[] flagTactics)
        {
            if (OnTimedTacticsChange != null)
            {
                OnTimedTacticsChange(timedActiveTactic, timedPassiveTactic, flagTactics);
            }
        }
        
        /// <summary>
        /// Keeps only the current tactic. The queue argument is not stored.
        /// </summary>
        private void TacticRunner_OnActiveTacticsChange(Tactic currenttactic, Tactic[] queue)
        {
            currentActiveTactic = currenttactic;
        }

        private void TacticRunner_OnBlockPenalyStun()
        {
            if (OnBlockPenalyStun != null)
            {
                OnBlockPenalyStun(this);
            }
        }
        
        private void TacticRunner_OnRunningTacticChanged(Tactic tactic)
        {
            // Kept in CurrentTactic, which sets the level used for move levels, tactic info and
            // set-flag events.
            CurrentTactic = tactic;
            if (OnRunningTacticChanged != null)
            {
                OnRunningTacticChanged(this, tactic);
            }
        }

        /// <summary>
        /// A finished tactic spends its card: a hand card starts burning (recharging), and the
        /// special goes back to its queue and empties the meter.
        /// </summary>
        private void TacticRunner_OnTacticFinished(Tactic tactic)
        {
            // Without a deck, nothing is spent; only OnTacticFinished is raised.
            if (Deck != null)
            {
                if (tactic.Special)
                {
                    Deck.ReturnSpecialTactic();
                    ResetSpecialPoints();
                }
                else
                {
                    Deck.BurnTactic(tactic.Id);
                }
            }
            if (OnTacticFinished != null)
            {
                OnTacticFinished(this, tactic);
            }
        }

        public SMTacticParameters GetTacticParameters(string tactic)
        {
            // Uses the deck's level for the tactic, or 1 when there is no deck.
            return TacticManager.GetTacticParameters(tactic, GetLevelForTactic(tactic));
        }

        public float AttackDistanceFrom(Fighter fighter)
        {
            // Horizontal distance between the two volume origins minus only this fighter's radius.
            // For example, 100 apart with a radius of 20 gives 80. Dimension events change both
            // volumes.
            Cylinder userVolume = GetVolume();
            Cylinder enemyVolume = fighter.GetVolume();
            return (enemyVolume.origin - userVolume.origin).MagnitudeXZ() - userVolume.radius;
        }

        public float VirtualAttackDistanceFrom(Fighter fighter)
        {
            // Same measure as AttackDistanceFrom, taken between the two virtual fighters.
            Cylinder userVolume = virtualFighter.GetVolume();
            Cylinder enemyVolume = fighter.virtualFighter.GetVolume();
            return (enemyVolume.origin - userVolume.origin).MagnitudeXZ() - userVolume.radius;
        }

        public bool CanBlock()
        {
            // Checks are ordered so that a fight refusing new tactics or an active stun blocks
            // first. Without a runner, blocking is allowed.
            if (fight != null && !fight.CanTriggerNewTactics())
            {
                return false;
            }
            if (IsStunned())
            {
                return false;
            }
            if (tacticRunner == null)
            {
                return true;
            }
            return tacticRunner.CanBlock();
        }

        /// <summary>
        /// Resets the fighter for a new round. Tactics are cleared, the hand is rotated and forces
        /// are dropped before the opening move starts from rest. Listeners are told last.
        /// </summary>
        public void ResetForRound()
        {
            CatchedFire = null;
            WillCelebrate = false;
            willTriggerCinematic = null;
            willBeOpponent = null;
            PreCelebrate = false;
            Celebrate = false;
            if (tacticRunner != null)
            {
                tacticRunner.ClearTactics();
            }
            if (Deck != null)
            {
                Deck.RotateHand();
            }
            ResetForces();
            stunned = 0;
            HealthPoints = InitialHealthPoints;
            // Integer halving carries part of the meter into the next round, so 9 becomes 4.
            SpecialPoints = SpecialPoints / 2;
            customGravityCounter = 0;
            UpdateOnAir = false;
            Hooked = false;
            if (DeadCertified)
            {
                DeadCertified = false;
                // DoMove is forced here, so the wakeup plays even though the fighter was dead.
                DoMove("wakeup", true, 0, 0);
            }
            else
            {
                DoMove("stand", true, 0, 0);
            }
            // Passing null drops any held projectile and still raises OnProjectileCatched.
            CatchProjectile(null);
            LookAtStandardDirection();
            if (virtualFighter != null)
            {
                virtualFighter.Reset();
            }
            if (OnResetForRound != null)
            {
                OnResetForRound();
            }
        }

        public void ResetVerticalSpeed()
        {
            Speed.y = 0;
        }

        public void CatchProjectile(MoveEventFire fire)
        {
            CatchedFire = fire;
            if (OnProjectileCatched != null)
            {
                OnProjectileCatched(this, fire);
            }
        }

        public bool IsBlocking()
        {
            // Knocked-down or dead fighters and fighters without a runner are not blocking.
            // Otherwise the current move must be "block" with no stun left, which requires
            // CurrentMove to be set.
            if (State == FighterState.Knockeddown || State == FighterState.Dead)
            {
                return false;
            }
            if (tacticRunner == null)
            {
                return false;
            }
            return CurrentMove.id == "block" && stunned == 0;
        }

        public bool EffectiveBlock()
        {
            if (State == FighterState.Knockeddown || State == FighterState.Dead)
            {
                return false;
            }
            if (tacticRunner == null)
            {
                return false;
            }
            return tacticRunner.EffectiveBlock();
        }

        /// <summary>
        /// Compares only the counter to parryTime, with no check that a block is running. With
        /// parryTime 10, it is true for counter values 0 through 9.
        /// </summary>
        public bool IsParrying()
        {
            return blockCounter < parryTime;
        }

        public bool IsStunned()
        {
            return stunned > 0;
        }

        public void StopMovement()
        {
            moveCounter = 0;
        }
        
        public void Stun(int time)
        {
            // Scripted motion stops, then the forced "stunned" move is given the stun length as
            // its duration.
            StopMovement();
            stunned = time;
            if (OnStunStart != null)
            {
                OnStunStart(this);
            }
            DoMove("stunned", true, 0, time);
        }
        public void RemoveStun()
        {
            if (tacticRunner != null)
            {
                // The runner's block penalty is removed too, because UpdateCounters would
                // otherwise raise stunned back up to it on the next tick. OnStunEnd fires even if
                // the fighter was not stunned.
                tacticRunner.RemoveBlockPenalty();
            }
            stunned = 0;
            if (OnStunEnd != null)
            {
                OnStunEnd(this);
            }
        }

        public void Hook()
        {
            // Hooked stays set until GetWorldSpaceForces brings the fighter within 70 units on the
            // ground.
            Hooked = true;
            ForceMove("hook_passive", 0);
        }

        public void ForceMove(string moveId, int level)
        {
            // Blocking and stun are cleared before the forced move, so neither carries into it.
            if (tacticRunner != null)
            {
                tacticRunner.StopBlocking();
            }
            RemoveStun();
            DoMove(moveId, true, level, 0);
        }

        private void DoMove(string moveId, bool force, int level, int moveDuration = 0)
        {
            // Equipment release is raised before any checks, so it fires even when the move is
            // then rejected.
            if (OnEquipmentReleased != null)
            {
                OnEquipmentReleased();
            }
            if (!force && DeadCertified)
            {
                return;
            }
            if (IsDoppelganger && OnSoundEvent != null)
            {
                OnSoundEvent(this, "SFX_Doppelganger_Move");
            }
            Move move = TacticManager.GetMove(moveId);
            MoveLevel moveLevel = move != null ? move.GetLevel(level) : null;
            // Unknown move ids are ignored. Without force, the move level's fromStates mask must
            // share a bit with State; for example, a level allowed from Standing only is refused
            // while knocked down.
            if (move == null || (!force && ((moveLevel.fromStates & State) == 0)))
            {
                return;
            }
            // Per-move state returns to defaults: normal volume, frame 0, no invulnerability,
            // custom gravity or scripted motion, and no grabber.
            dimOffset.x = 0;
            dimOffset.y = 0;
            dimMultiplier.x = 100;
            dimMultiplier.y = 100;
            CurrentMoveFrame = 0;
            invulnerabilityCounter = 0;
            customGravityCounter = 0;
            moveCounter = 0;
            moveDelta.x = 0;
            moveDelta.y = 0;
            GrabbedBy = null;
            CurrentMove = move;
            // A positive moveDuration overrides the level's duration, as used for hit stun, stun
            // and landing lengths.
            if (moveDuration > 0)
            {
                CurrentMoveDuration = moveDuration;
            }
            else
            {
                CurrentMoveDuration = moveLevel.duration;
            }
            State = moveLevel.toState;
            if (OnMoveStarted != null)
            {
                OnMoveStarted(this, move);
            }
            // Tactic info uses CurrentTactic.Level, not the level argument. An attack that is a
            // projectile loads its fire event as the held projectile.
            MoveTacticInfo tacticInfo = TacticManager.GetTacticInfo(moveId, CurrentTactic != null ? CurrentTactic.Level : 0);
            if (tacticInfo.IsAttack && tacticInfo.IsProjectile)
            {
                CatchProjectile(tacticInfo.ProjectileEvent);
            }
            // Animation speed returns to 1 at every move start that passes the checks above;
            // animation speed events in the new move can change it again.
            if (OnAnimationSpeedChanged != null)
            {
                OnAnimationSpeedChanged(1f);
            }
            // Frame 0 events run here and the frame then advances, so the next UpdateAll starts at
            // frame 1 and does not repeat frame 0.
            RunMoveEventsInCurrentFrame(level, DeadCertified);
            CurrentMoveFrame++;
        }

        private int GetLevelForCurrentTactic()
        {
            // Tactic level minus one, clamped to at least 0. Level 3 gives 2, level 0 gives 0, and
            // no tactic or an empty id gives 0.
            int level = 0;
            if (CurrentTactic != null && CurrentTactic.Id != string.Empty)
            {
                level = CurrentTactic.Level - 1;
            }
            if (level < 0)
            {
                level = 0;
            }
            return level;
        }

        private void UpdateCounters()
        {
            // Each countdown stops at 0. HitCount clears on the tick where HitCountTimer reaches 0
            // from 1.
            if (invulnerabilityCounter > 0)
            {
                invulnerabilityCounter--;
            }
            if (customGravityCounter > 0)
            {
                customGravityCounter--;
            }
            if (moveCounter > 0)
            {
                moveCounter--;
            }
            if (HitCountTimer > 0)
            {
                HitCountTimer--;
                if (HitCountTimer == 0)
                {
                    HitCount = 0;
                }
            }
            if (tacticRunner != null)
            {
                // A block penalty of 5 with stunned at 0 becomes 4 after this tick, because it is
                // raised before the decrement below.
                if (tacticRunner.BlockPenalty > stunned)
                {
                    stunned = tacticRunner.BlockPenalty;
                }
            }
            if (stunned > 0)
            {
                stunned--;
            }
            blockCounter++;
            if (preCelebrateCounter > 0)
            {
                preCelebrateCounter--;
            }
        }

        public void UpdateAll(Fight fight, bool tacticRunnerActive)
        {
            // The level is fixed before counters and move changes, and the same value is used for
            // this tick's move events.
            int level = GetLevelForCurrentTactic();
            UpdateCounters();
            if (!DeadCertified)
            {
                if (CurrentMove.GetLevel(level).loop)
                {
                    UpdateLoopMove(fight, tacticRunnerActive, level);
                }
                else
                {
                    UpdateMove(fight, tacticRunnerActive, level);
                }
                // The deck recharges only while the fighter is neither stunned nor blocking.
                if (stunned <= 0 && !IsBlocking() && Deck != null)
                {
                    Deck.UpdateAll();
                }
                if (tacticRunner != null && tacticRunnerActive)
                {
                    tacticRunner.UpdateAll();
                }
            }
            // Runs even when dead certified; the dead flag then limits it to presentation events.
            RunMoveEventsInCurrentFrame(level, DeadCertified);
            CurrentMoveFrame++;
            // Position is updated after the events, so a move or impulse event on this frame
            // already affects this step.
            UpdatePosition();
        }

        private void UpdateLoopMove(Fight fight, bool tacticRunnerActive, int level)
        {
            // Loop moves wrap back to frame 0 at their end and look for a new move every tick.
            if (CurrentMoveFrame >= CurrentMoveDuration)
            {
                CurrentMoveFrame = 0;
            }
            CheckForNewMove(fight, tacticRunnerActive, level);
        }

        public void CancelMove()
        {
            // Switches to stand without DoMove: State, counters, events and OnMoveStarted are left
            // as they were.
            CurrentMove = TacticManager.GetMove("stand");
            CurrentMoveFrame = 0;
            ResetForces();
        }

        private void UpdateMove(Fight fight, bool tacticRunnerActive, int level)
        {
            // One-shot moves wait for their end before asking for a new move. The exception is a
            // knocked-down, ungrabbed fighter whose next runner tactic is a breaking one, which
            // interrupts at once.
            if (CurrentMoveFrame >= CurrentMoveDuration)
            {
                CheckForNewMove(fight, tacticRunnerActive, level);
            }
            else if (tacticRunner != null && tacticRunnerActive && State == FighterState.Knockeddown && GrabbedBy == null && tacticRunner.NextActiveTacticIsBreaking)
            {
                DoMove(tacticRunner.NextMove(), true, level, 0);
            }
        }

        public bool ProcessGroundTap(Point3D destination)
        {
            if (tacticRunner != null)
            {
                return tacticRunner.ProcessGroundTap(destination);
            }
            return false;
        }

        private void CheckForNewMove(Fight fight, bool tacticRunnerActive, int level)
        {
            if (willBeOpponent != null)
            {
                Opponent = willBeOpponent;
                willBeOpponent = null;
            }
            // While airborne, a new move is chosen only when UpdateOnAir allows it once.
            if (Position.y > 0f && !UpdateOnAir)
            {
                return;
            }
            if (UpdateOnAir)
            {
                UpdateOnAir = false;
            }
            if (WillCelebrate)
            {
                if (tacticRunner != null)
                {
                    tacticRunner.StopBlocking();
                }
                if (!PreCelebrate)
                {
                    // The fighter stands for 150 ticks first. The victory move begins at the first
                    // CheckForNewMove after the counter has reached 0.
                    preCelebrateCounter = 150;
                    PreCelebrate = true;
                    DoMove("stand", true, 0, 0);
                }
                else if (!Celebrate && preCelebrateCounter <= 0)
                {
                    Celebrate = true;
                    DoMove("victory", true, 0, 0);
                }
            }
            if (!Celebrating)
            {
                string reaction = string.Empty;
                switch (State)
                {
                // Knocked-down fighters wake up and dead ones get no reaction. Otherwise the
                // runner chooses, but only when active, not stunned and the fight allows new
                // tactics.
                case FighterState.Knockeddown:
                    reaction = "wakeup";
                    break;
                case FighterState.Dead:
                    break;
                default:
                {
                        if (tacticRunner != null && tacticRunnerActive)
                        {
                            if (stunned > 0)
                            {
                                reaction = string.Empty;
                            }
                            else if (fight != null && fight.CanTriggerNewTactics())
                            {
                                reaction = tacticRunner.NextMove();
                            }
                        }
                        break;
                    }
                }
                if (reaction != string.Empty)
                {
                    MoveLevel moveLevel = CurrentMove.GetLevel(level);
                    // Repeating the same looping move keeps it running and only turns the fighter.
                    if (moveLevel.loop && reaction == CurrentMove.id)
                    {
                        FindNewAngle();
                        return;
                    }
                    // Leaving a one-shot move resets the runner before the next move.
                    if (!moveLevel.loop && tacticRunner != null)
                    {
                        tacticRunner.Reset();
                    }
                    // Not forced, so the new move's fromStates mask still applies.
                    DoMove(reaction, false, level, 0);
                    FindNewAngle();
                }
            }
        }

        private void RunMoveEventsInCurrentFrame(int level, bool dead)
        {
            // Gameplay events in the first chain run only when not dead. Presentation events in
            // the second chain run in both cases. Each event type matches at most one branch in
            // its chain.
            List<MoveEvent> eventsAt = CurrentMove.GetLevel(level).GetEventsAt(CurrentMoveFrame);
            for (int i = 0; i < eventsAt.Count; i++)
            {
                MoveEvent moveEvent = eventsAt[i];
                if (!dead)
                {
                    if (moveEvent is MoveEventMove)
                    {
                        ProcessMoveEventMove(moveEvent as MoveEventMove);
                    }
                    else if (moveEvent is MoveEventImpact)
                    {
                        ProcessMoveEventImpact(moveEvent as MoveEventImpact);
                    }
                    else if (moveEvent is MoveEventTeleport)
                    {
                        ProcessMoveEventTeleport(moveEvent as MoveEventTeleport);
                    }
                    else if (moveEvent is MoveEventDimension)
                    {
                        ProcessMoveEventDimension(moveEvent as MoveEventDimension);
                    }
                    else if (moveEvent is MoveEventInvulnerability)
                    {
                        ProcessMoveEventInvulnerability(moveEvent as MoveEventInvulnerability);
                    }
                    else if (moveEvent is MoveEventBlock)
                    {
                        ProcessMoveEventBlock(moveEvent as MoveEventBlock);
                    }
                    else if (moveEvent is MoveEventGrab)
                    {
                        ProcessMoveEventGrab(moveEvent as MoveEventGrab);
                    }
                    else if (moveEvent is MoveEventImpulse)
                    {
                        ProcessMoveEventImpulse(moveEvent as MoveEventImpulse);
                    }
                    else if (moveEvent is MoveEventGravity)
                    {
                        ProcessMoveEventGravity(moveEvent as MoveEventGravity);
                    }
                    else if (moveEvent is MoveEventSacrifice)
                    {
                        ProcessEventSacrifice(moveEvent as MoveEventSacrifice);
                    }
                    else if (moveEvent is MoveEventHook)
                    {
                        ProcessMoveEventHook(moveEvent as MoveEventHook);
                    }
                    else if (moveEvent is MoveEventDoppelganger)
                    {
                        ProcessMoveEventDoppelganger(moveEvent as MoveEventDoppelganger);
                    }
                }
                if (moveEvent is MoveEventAnimationSpeed)
                {
                    ProcessMoveEventAnimationSpeed(moveEvent as MoveEventAnimationSpeed);
                }
                else if (moveEvent is MoveEventSound)
                {
                    ProcessMoveEventSound(moveEvent as MoveEventSound);
                }
                else if (moveEvent is MoveEventVfx)
                {
                    ProcessMoveEventVFX(moveEvent as MoveEventVfx);
                }
                else if (moveEvent is MoveEventSwoosh)
                {
                    ProcessMoveEventSwoosh(moveEvent as MoveEventSwoosh);
                }
                else if (moveEvent is MoveEventCutscene)
                {
                    ProcessMoveEventCutscene(moveEvent as MoveEventCutscene);
                }
                else if (moveEvent is MoveEventGraspEquipment)
                {
                    ProcessMoveEventGraspEquipment(moveEvent as MoveEventGraspEquipment);
                }
                else if (moveEvent is MoveEventReleaseEquipment)
                {
                    ProcessMoveEventReleaseEquipment(moveEvent as MoveEventReleaseEquipment);
                }
                else if (moveEvent is MoveEventSetFlag)
                {
                    ProcessMoveEventSetFlag(moveEvent as MoveEventSetFlag);
                }
            }
        }

        private void ProcessMoveEventSetFlag(MoveEventSetFlag ev)
        {
            if (tacticRunner != null)
            {
                // Turns the flag event into a timed SetFlag tactic labelled with the current
                // tactic. It reads CurrentTactic whenever a runner exists.
                tacticRunner.AddTactic(new SetFlag(CurrentTactic.Id, CurrentTactic.Label, ev.flagName, 0, ev.time, false, false, 0));
            }
        }

        private void ProcessMoveEventDoppelganger(MoveEventDoppelganger ev)
        {
            if (OnDoppelgangerActivated != null)
            {
                OnDoppelgangerActivated(this);
            }
        }

        private void ProcessMoveEventHook(MoveEventHook ev)
        {
            if (OnHookAttempt != null)
            {
                OnHookAttempt(this, ev);
            }
        }

        private void ProcessMoveEventGraspEquipment(MoveEventGraspEquipment ev)
        {
            if (OnEquipmentGrasped != null)
            {
                OnEquipmentGrasped(ev.bone, ev.position, ev.rotation);
            }
        }

        private void ProcessMoveEventReleaseEquipment(MoveEventReleaseEquipment ev)
        {
            if (OnEquipmentReleased != null)
            {
                OnEquipmentReleased();
            }
        }

        private void ProcessMoveEventSwoosh(MoveEventSwoosh moveEventSwoosh)
        {
            if (OnSwooshTriggered != null)
            {
                OnSwooshTriggered(this, moveEventSwoosh);
            }
        }

        private void ProcessMoveEventVFX(MoveEventVfx ev)
        {
            if (OnVfxTriggered != null)
            {
                OnVfxTriggered(this, ev);
            }
        }

        private void ProcessMoveEventCutscene(MoveEventCutscene ev)
        {
            // On the ground the cutscene starts now. In the air it is stored and raised by
            // UpdatePosition on landing.
            if (Position.y <= 0f)
            {
                if (OnCutsceneTriggered != null)
                {
                    OnCutsceneTriggered(this, ev.cutsceneId, ev.duration);
                }
            }
            else
            {
                willTriggerCinematic = ev.cutsceneId;
                cinematicWillLast = ev.duration;
            }
        }

        private void ProcessMoveEventGravity(MoveEventGravity ev)
        {
            // Replaces GRAVITY in UpdateSpeed for ev.duration ticks.
            customGravityCounter = ev.duration;
            customGravity = ev.gravity;
        }

        private void ProcessMoveEventSound(MoveEventSound ev)
        {
            if (OnSoundEvent != null)
            {
                OnSoundEvent(this, ev.eventName);
            }
        }

        private SMTacticParameters GetParametersForTactic(string tacticId)
        {
            // Unlike GetLevelForTactic, this reads Deck with no null check.
            return TacticManager.GetTacticParameters(tacticId, Deck.GetLevelForTactic(tacticId));
        }

        private void ProcessEventSacrifice(MoveEventSacrifice sacrifice)
        {
            // Falls back to 1 charge for 1 health when no parameters exist.
            SMTacticParameters parameters = GetParametersForTactic("sacrifice");
            int specialCharge = parameters != null ? parameters.SpecialCharge : 1;
            int healthDrained = parameters != null ? parameters.HealthDrained : 1;
            if (healthDrained > 0)
            {
                int drained = healthDrained;
                // Leaves at least 1 health, scaling the special charge by the share actually
                // drained. For example, HealthDrained 20, SpecialCharge 30 and 11 health drain 10
                // and grant 30*10/20 = 15.
                if (drained > HealthPoints - 1)
                {
                    drained = HealthPoints - 1;
                }
                int points = specialCharge * drained / healthDrained;
                // Passed as blocked, so the blocking damage multiplier applies and health cannot
                // fall below 1.
                DoDamage(drained, true);
                AddSpecialPoints(points);
            }
        }

        private void UpdateSpeed()
        {
            // Walks backwards so RemoveAt does not skip entries. An impulse of life n adds its
            // magnitude on n calls and is removed on the call after.
            for (int i = Impulses.Count - 1; i >= 0; i--)
            {
                if (Impulses[i].life <= 0)
                {
                    Impulses.RemoveAt(i);
                }
                else
                {
                    Impulses[i].life--;
                    Speed += Impulses[i].magnitude;
                }
            }
            Speed += new Point3D(0f, (customGravityCounter <= 0) ? GRAVITY : customGravity, 0f);
            // A grounded fighter keeps no downward speed, so gravity does not build up between
            // jumps.
            if (Position.y <= 0f && Speed.y < 0f)
            {
                Speed.y = 0f;
            }
        }

        private void UpdatePosition()
        {
            // While grabbed, only the scripted delta, in hundredths and oriented, is reported,
            // with no physics or equipment speed.
            if (GrabbedBy != null)
            {
                Point3D delta = (moveDelta / 100f);
                Point3D point = OrientatePoint(delta);
                if (OnPositionChanged != null)
                {
                    OnPositionChanged(this, point);
                }
                return;
            }
            Point3D localStep = new Point3D();
            UpdateSpeed();
            localStep = Speed / 500f;
            if (moveCounter > 0)
            {
                // Scripted motion is scaled by equipment speed; for example, a delta of 300 at 1.2
                // adds 3.6 units.
                localStep += moveDelta * EquipmentSpeedMultiplier / 100f;
            }
            Point3D worldStep = OrientatePoint(localStep);
            // World forces are added after rotation, so they are not turned by Angle.
            Point3D worldSpaceForces = GetWorldSpaceForces();
            worldStep += worldSpaceForces;
            // Steps of 0.01 units or less are dropped, and no landing check runs for them.
            if (worldStep.Magnitude() > 0.01f)
            {
                // Airborne is sampled before the event. Position is read again afterwards, so
                // landing is seen only when a handler moves the fighter during OnPositionChanged,
                // for example through Translate.
                bool wasAirborne = Position.y > 0f;
                if (OnPositionChanged != null)
                {
                    OnPositionChanged(this, worldStep);
                }
                if (Position.y <= 0f)
                {
                    if (wasAirborne)
                    {
                        // Since && binds tighter than ||, this reads as knocked down, or dead and
                        // not celebrating.
                        if (State == FighterState.Knockeddown || State == FighterState.Dead && !Celebrating)
                            DoMove("knockdown_air", true, 0, 0);
                        else if (!string.IsNullOrEmpty(willTriggerCinematic) && !Celebrating)
                        {
                            if (OnCutsceneTriggered != null)
                            {
                                OnCutsceneTriggered(this, willTriggerCinematic, cinematicWillLast);
                            }
                            willTriggerCinematic = null;
                        }
                        else
                        {
                            // A one-shot move's remaining frames become the landing length; for
                            // example, duration 40 at frame 25 gives 15. Zero, used for loop
                            // moves, means the landing level's own duration.
                            int landingDuration = 0;
                            if (!CurrentMoveLevel.loop)
                            {
                                landingDuration = CurrentMoveDuration - CurrentMoveFrame;
                            }
                            DoMove("landing", true, 0, landingDuration);
                        }
                        if (OnHitGround != null)
                        {
                            OnHitGround(this);
                        }
                    }
                    // Ground friction keeps 75% of horizontal speed per frame: 400 becomes 300,
                    // then 225.
                    Speed.x = Speed.x * 75 / 100;
                    Speed.z = Speed.z * 75 / 100;
                }
                else if (IsDead && CurrentMove.id != "hit_air")
                {
                    DoMove("hit_air", true, 0, 0);
                }
            }
        }

        private Point3D GetWorldSpaceForces()
        {
            Point3D force = new Point3D();
            float multipler = 0f;
            // Pulls add up: 20 while hooked plus 5 while the opponent is electrified, so 25 with
            // both.
            if (Hooked)
            {
                multipler += 20f;
            }
            if (Opponent != null && Opponent.tacticRunner != null && Opponent.tacticRunner.IsFlagActive(TacticRunnerFlags.Electrify))
            {
                multipler += 5f;
            }
            if (multipler != 0f)
            {
                float distanceToOpponent = (Opponent.Position - Position).MagnitudeXZ();
                // The pull points along the angle to the opponent and acts only on the ground
                // beyond 70 units. Closer in, a hook ends with a forced stand.
                if (distanceToOpponent > 70f && Position.y == 0f)
                {
                    Point3D nf = new Point3D(multipler, 0f, 0f).RotateByAngle(GetAngleToPoint(Opponent.Position));
                    force += nf;
                }
                else if (Hooked)
                {
                    ForceMove("stand", 0);
                    Hooked = false;
                }
            }
            return force;
        }

        private void FindNewAngle()
        {
            // Facing changes only while standing. In scroller mode a runner face point wins, then
            // the standard direction without an opponent, then the opponent.
            if (State == FighterState.Standing)
            {
                if (fight != null && fight.scrollerMode)
                {
                    if (tacticRunner != null && tacticRunner.FaceToPoint())
                    {
                        Angle = GetAngleToPoint(tacticRunner.GetPointToFace());
                        return;
                    }
                    if (Opponent == null)
                    {
                        Angle = GetStandardDirection();
                        return;
                    }
                    if (IsStanding)
                    {
                        Angle = GetAngleToPoint(Opponent.Position);
                        return;
                    }
                }
                else
                {
                    if (Opponent == null)
                    {
                        Angle = GetStandardDirection();
                        return;
                    }
                    // Outside scroller mode, facing snaps to left or right depending on the
                    // opponent's x.
                    Angle = Get2DLookAtOpponentDirection();
                }
            }
        }

        public void Grab(Fighter fighter, MoveEventGrab ev)
        {
            // Places this fighter ev.distance ahead of the grabber along the grabber's facing,
            // then forces the reaction at the grabber's tactic level.
            Point3D point = fighter.OrientatePoint(new Point3D(ev.distance, 0, 0));
            TranslateTo(fighter.Position + point);
            ForceMove(ev.reaction, (fighter.CurrentTactic != null) ? fighter.CurrentTactic.Level : 0);
            // Assigned after ForceMove because DoMove clears GrabbedBy.
            GrabbedBy = fighter;

            if (fight.scrollerMode)
            {
                Angle = GetAngleToPoint(GrabbedBy.Position);
            }
            else
            {
                Angle = Get2DLookAtGrabberDirection();
            }
        }

        public void ResetTacticRunner()
        {
            // Requires InitializeTacticRunner to have run.
            tacticRunner.Reset();
        }

        public void LookAtStandardDirection()
        {
            Angle = GetStandardDirection();
        }

        private float GetStandardDirection()
        {
            // Team index 0 faces -pi/2 and every other team faces pi/2.
            return (float)(((Team.teamIndex == 0) ? -1.0 : 1.0) * Math.PI / 2.0);
        }

        private float Get2DLookAtOpponentDirection()
        {
            // An opponent at a larger x gives -pi/2, the same result GetAngleToPoint gives for a
            // target directly along +x.
            return (float)(((Opponent.Position.x > Position.x) ? -1.0 : 1.0) * Math.PI / 2.0);
        }

        private float Get2DLookAtGrabberDirection()
        {
            return (float)(((GrabbedBy.Position.x > Position.x) ? -1.0 : 1.0) * Math.PI / 2.0);
        }

        public float GetAngleToPoint(Point3D p)
        {
            // Atan2 of this fighter's x and z offsets from the point. A target at larger x with
            // the same z gives atan2(negative, 0), which is -pi/2.
            return (float)Math.Atan2((0f - p.x + Position.x), (0f - p.z + Position.z));
        }

        private void CheckArenaBounds(int width, int depth)
        {
            // Integer halves, so a width of 101 clamps x to plus or minus 50. y is also kept at 0
            // or above.
            int halfWidth = width / 2;
            int halfDepth = depth / 2;
            if (Position.x < -halfWidth)
            {
                Position.x = -halfWidth;
            }
            if (Position.x > halfWidth)
            {
                Position.x = halfWidth;
            }
            if (Position.z < -halfDepth)
            {
                Position.z = -halfDepth;
            }
            if (Position.z > halfDepth)
            {
                Position.z = halfDepth;
            }
            if (Position.y < 0f)
            {
                Position.y = 0f;
            }
        }

        private void ProcessMoveEventImpulse(MoveEventImpulse ev)
        {
            // A single-frame impulse in local x and y, with z dropped.
            Impulses.Add(new Impulse(new Point3D(ev.impulse.x, ev.impulse.y, 0f), 1));
        }

        private void ProcessMoveEventGrab(MoveEventGrab ev)
        {
            if (OnGrabAttempt != null)
            {
                OnGrabAttempt(this, ev);
            }
        }

        private void ProcessMoveEventBlock(MoveEventBlock ev)
        {
        }

        private void ProcessMoveEventInvulnerability(MoveEventInvulnerability ev)
        {
            // Invulnerable lasts ev.duration ticks, counted down by UpdateCounters.
            invulnerabilityCounter = ev.duration;
        }

        private void ProcessMoveEventDimension(MoveEventDimension ev)
        {
            dimOffset = ev.offset;
            dimMultiplier = ev.percent;
        }

        public bool IsFlagActive(string flag)
        {
            if (tacticRunner == null)
            {
                return false;
            }
            return tacticRunner.IsFlagActive(flag);
        }

        public void RemoveFlag(string flag)
        {
            if (tacticRunner == null)
            {
                return;
            }
            tacticRunner.RemoveFlag(flag);
        }

        public void ForceFlagExpiration(string flag)
        {
            if (tacticRunner == null)
            {
                return;
            }
            tacticRunner.ForceFlagExpiration(flag);
        }

        private void ProcessMoveEventMove(MoveEventMove ev)
        {
            // Scripted motion runs for ev.duration ticks. The delta is local and later rotated by
            // Angle.
            moveCounter = ev.duration;
            moveDelta = new Point3D(ev.delta.x, ev.delta.y, 0f);
        }

        private void ProcessMoveEventImpact(MoveEventImpact ev)
        {
            // A smash does something only while a projectile is held. It launches a new fire event
            // from the smash area's centre and then drops the held projectile.
            if (ev is MoveEventSmash)
            {
                if (CatchedFire != null)
                {
                    SMTacticParameters parameters = TacticManager.GetTacticParameters("catch", GetLevelForTactic("catch"));
                    // With catch parameters the current DamageMultiplier applies, otherwise 0.3.
                    // For example, base 50 with no parameters deals 15.
                    float multiplier = parameters != null ? DamageMultiplier : 0.3f;
                    int damage = (int)(CatchedFire.baseDamage * multiplier);
                    MoveEventFire ev2 = new MoveEventFire(ev.area.Center(), new Point2D(1000f, -1000f), 0, CatchedFire.area, damage, CatchedFire.prefabId, false, false, ev.hitGain, ev.blockGain, ev.startTime, CatchedFire.duration, ev.hitKnockback, ev.specialHitGain, ev.specialBlockGain, 0, ev.stunTime, 0, 1f, false, 0f);
                    ev2.Init(CatchedFire.GetMove());
                    CatchProjectile(null);
                    if (OnImpactCreated != null)
                    {
                        OnImpactCreated(this, ev2, null);
                    }
                }
            }
            else
            {
                if (OnImpactCreated != null)
                {
                    OnImpactCreated(this, ev, null);
                }
                // A fire event empties the held projectile slot after the impact is created.
                if (ev is MoveEventFire)
                {
                    CatchProjectile(null);
                }
            }
        }

        private void ProcessMoveEventAnimationSpeed(MoveEventAnimationSpeed ev)
        {
            if (OnAnimationSpeedChanged != null)
            {
                OnAnimationSpeedChanged(ev.speed);
            }
        }

        private void ProcessMoveEventTeleport(MoveEventTeleport ev)
        {
            if (OnTeleport != null)
            {
                OnTeleport(this, ev);
            }
        }

        public void FireMortar(MortarBot mortarBot, MoveEventMortar ev)
        {
            // Forwards the mortar event with its bot, so listeners can tell it from move impacts,
            // which pass null.
            if (OnImpactCreated != null)
            {
                OnImpactCreated(this, ev, mortarBot);
            }
        }

        public void ClearTactics()
        {
            if (tacticRunner != null)
            {
                tacticRunner.ClearTactics();
            }
        }

        public void ClearActiveTactics()
        {
            if (tacticRunner != null)
            {
                tacticRunner.ClearActiveTactics();
            }
        }

        public void AddMoveDuration(int duration)
        {
            // Lengthens the current move. Block advantage uses it on the attacker.
            CurrentMoveDuration += duration;
        }

        public void IncreaseHitCount()
        {
            HitCount++;
            // Each hit restarts the window, so hits within 60 ticks of each other keep counting.
            HitCountTimer = HIT_COUNT_TIMER_PERIOD;
        }

        public void ProcessImpact(Impact impact, bool blocked, int vibratingFrames, int damage, bool electrified)
        {
            // Unblocked hits play their sounds, pick a reaction, apply knockback and free the
            // fighter from a grab. Blocked hits only play a sound, adjust advantage and drain
            // block energy. Both paths then take damage.
            if (!blocked)
            {
                if (OnSoundEvent != null)
                {
                    OnSoundEvent(this, (impact.ev.hitSoundEvent != string.Empty) ? impact.ev.hitSoundEvent : "SFX_Default_Hit");
                    if (electrified)
                    {
                        OnSoundEvent(this, "SFX_Electrify_Hit");
                    }
                    if (impact.fighter.IsDoppelganger)
                    {
                        OnSoundEvent(this, "SFX_Doppelganger_Hit");
                    }
                }
                // Unbalancing hits knock down on the ground or launch in the air. Knockdown tactic
                // clearing also runs when the fighter was already down.
                if (impact.ev.unbalancing && Knockable)
                {
                    if (State != FighterState.Knockeddown)
                    {
                        RemoveStun();
                        if (Position.y > 0f)
                        {
                            HitOnAir("hit_air");
                        }
                        else
                        {
                            DoMove("knockdown", true, 0, 0);
                        }
                    }
                    if (tacticRunner != null)
                    {
                        tacticRunner.ClearTacticsOnKnockdown();
                    }
                }
                else
                {
                    RemoveStun();
                    // In the air, an optional stun is applied first and the launch move follows.
                    // The stun counter stays while the stunned move is replaced.
                    if (Position.y > 0f)
                    {
                        if (impact.ev.stunTime > 0)
                        {
                            Stun(impact.ev.stunTime);
                        }
                        HitOnAir("stand_air");
                    }
                    else if (impact.ev.stunTime > 0)
                    {
                        Stun(impact.ev.stunTime);
                    }
                    else
                    {
                        // Hit stun is the attacker's remaining frames plus the hit advantage; for
                        // example, 8 + 4 gives 12. Only crouched or standing fighters get a
                        // reaction move.
                        int hitStun = impact.fighter.RemainingMoveTime + impact.ev.hitAdvantage;
                        if (hitStun > 0)
                        {
                            switch (State)
                            {
                            case FighterState.Crouched:
                                DoMove("crouch_stunned", true, 0, hitStun);
                                break;
                            case FighterState.Standing:
                            {
                                // Height of the impact above the fighter's feet picks the
                                // animation: below 20 bottom, 20 to under 100 mid, 100 or more
                                // top.
                                float impactHeight = impact.GetVolume().origin.y - Position.y;
                                if (impactHeight < 20f)
                                {
                                    DoMove("stand_hit_bottom", true, 0, hitStun);
                                }
                                else if (impactHeight >= 20f && impactHeight < 100f)
                                {
                                    DoMove("stand_hit_mid", true, 0, hitStun);
                                }
                                else
                                {
                                    DoMove("stand_hit_top", true, 0, hitStun);
                                }
                                break;
                            }
                            }
                        }
                    }
                    if (tacticRunner != null)
                    {
                        // A queue-resetting hit clears tactics as a knockdown would. Other hits
                        // clear only the active ones.
                        if (impact.ev.resetTacticQueue)
                        {
                            tacticRunner.ClearTacticsOnKnockdown();
                        }
                        else
                        {
                            tacticRunner.ClearActiveTactics();
                        }
                    }
                }
                if (impact.ev.hitKnockback.x != 0 || impact.ev.hitKnockback.y != 0)
                {
                    // Knockback is added over 10 frames, unlike the single-frame move impulses.
                    Impulses.Add(new Impulse(new Point3D(impact.ev.hitKnockback.x, impact.ev.hitKnockback.y, 0f), 10));
                }
                GrabbedBy = null;
            }
            else
            {
                if (OnSoundEvent != null)
                {
                    OnSoundEvent(this, (impact.ev.blockSoundEvent != string.Empty) ? impact.ev.blockSoundEvent : "SFX_Default_Block");
                }
                // Own remaining frames plus block advantage minus the Opponent's remaining frames;
                // for example, 10 + 3 - 6 gives 7. A positive result extends the move of the
                // fighter that made the impact.
                int blockAdvantage = RemainingMoveTime + impact.ev.blockAdvantage - Opponent.RemainingMoveTime;
                if (blockAdvantage > 0)
                {
                    impact.fighter.AddMoveDuration(blockAdvantage);
                }
                if (EffectiveBlock())
                {
                    tacticRunner.DepleteBlockEnergy(damage);
                }
            }
            // Damage is applied after the reaction, so the reaction code above sees the health
            // from before the hit.
            DoDamage(damage, blocked);
            if (OnImpactReceived != null)
            {
                OnImpactReceived(this, impact, damage, blocked, vibratingFrames, electrified);
            }
        }

        private void HitOnAir(string moveId)
        {
            DoMove(moveId, true, 0, 0);
            ResetForces();
            // A single-frame local impulse. With default gravity, Speed.y becomes 4700 on its
            // first frame, a 9.4 unit rise.
            Impulses.Add(new Impulse(new Point3D(-1000f, 5000f, 0f), 1));
        }

        public void DoDamage(int damage, bool blocked)
        {
            if (blocked) {
                // Blocked damage is scaled and truncated; for example, 25 times 0.8 gives 20.
                damage = (int)(damage * EquipmentBlockingDamageMultiplier);
            }
            HealthPoints -= damage;
            if (HealthPoints < 0)
            {
                HealthPoints = 0;
            }
            // Health is floored at 0, and after a blocked hit it is at least 1.
            if (blocked && HealthPoints < 1)
            {
                HealthPoints = 1;
            }
        }

        public void Heal()
        {
            SMTacticParameters parameters = TacticManager.GetTacticParameters ("heal_bot", GetLevelForTactic ("heal_bot"));
            // Uses the heal_bot amount at the deck's level, or 5 without parameters, capped at
            // InitialHealthPoints.
            int healAmount = parameters != null ? parameters.HealthGained : 5;
            HealthPoints += healAmount;
            if (HealthPoints > InitialHealthPoints)
            {
                HealthPoints = InitialHealthPoints;
            }
            if (OnSoundEvent != null)
            {
                OnSoundEvent(this, "SFX_Healbot_Heal");
            }
        }
        
        public void Energize(int energyIncrement)
        {
            if (Deck != null)
            {
                Deck.Energize (energyIncrement);
            }
        }
        
        /// <summary>
        /// Without a deck every tactic counts as ready.
        /// </summary>
        public bool IsTacticReady (string id)
        {
            if (Deck != null)
            {
                return Deck.IsTacticReady (id);
            }
            return true;
        }

        public bool IsDead
        {
            get
            {
                return HealthPoints <= 0;
            }
        }

        public void AddSpecialPoints(int points)
        {
            int previousPoints = SpecialPoints;
            SpecialPoints += points;
            // The electrify bonus is added on every call while the flag is active, even when
            // points is 0.
            if (tacticRunner != null && tacticRunner.IsFlagActive(TacticRunnerFlags.Electrify))
            {
                SMTacticParameters parameters = GetParametersForTactic("electrify");
                if (parameters != null)
                {
                    SpecialPoints += parameters.SpecialCharge;
                }
            }
            // Clamped to the maximum. A draw and OnSpecialFull happen only when this call reached
            // it; for example, at 95 of 100, adding 10 draws, but at 100 it does not.
            if (SpecialPoints >= SpecialMaxPoints)
            {
                SpecialPoints = SpecialMaxPoints;
                if (SpecialPoints != previousPoints && Deck != null)
                {
                    Deck.DrawSpecialTactic();
                    if (OnSpecialFull != null)
                    {
                        OnSpecialFull(this);
                    }
                }
            }
        }

        public void Translate(Point3D delta)
        {
            // Unlike the reported deltas, this moves the fighter and clamps it to the arena when a
            // fight exists.
            Position += delta;
            if (fight != null)
            {
                CheckArenaBounds(fight.Width, fight.Depth);
            }
        }
        
        public void TranslateTo(Point3D position)
        {
            Position = position;
            if (fight != null) CheckArenaBounds(fight.Width, fight.Depth);
        }

        public void ResetForces()
        {
            // Drops velocity and all pending impulses. Gravity resumes on the next UpdateSpeed.
            Speed = new Point3D(0f, 0f, 0f);
            Impulses.Clear();
        }

        public Cylinder GetUnmodifiedVolume()
        {
            // Base cylinder at the local origin, ignoring position and dimension events.
            return new Cylinder(new Point3D(0f, 0f, 0f), radius, height);
        }

        public Cylinder GetVolume()
        {
            // Offset and percent scale from dimension events; for example, height 180 at 50
            // percent gives 90.
            Point3D origin = Position + dimOffset;
            float height = this.height * (dimMultiplier.y / 100f);
            float radius = this.radius * (dimMultiplier.x / 100f);
            return new Cylinder(origin, radius, height);
        }

        public Side LookingSide()
        {
            // Positive sine faces Right, so team 0's standard -pi/2 faces Left.
            return (Math.Sin(Angle) > 0.0) ? Side.Right : Side.Left;
        }

        public Cylinder TransformCylinder(Cylinder cylinder)
        {
            // Only the origin is moved into world space. Radius and height are unchanged.
            return new Cylinder(TransformPoint(cylinder.origin), cylinder.radius, cylinder.height);
        }
        
        public Point3D TransformPoint(Point3D point)
        {
            return OrientatePoint(point) + Position;
        }
        
        public Point3D OrientatePoint(Point3D point)
        {
            // Rotates a local offset by the facing angle. It does not add Position, unlike
            // TransformPoint.
            return point.RotateByAngle(Angle);
        }
        
        public Tactic AddTactic(string tacticId, int level)
        {
            if (DeadCertified)
            {
                return null;
            }
            // Block and swipe commands are handled here and return null without touching the deck
            // or runner queue.
            if (tacticId == "block_start" || tacticId == "block_stop" || tacticId == "swipe_right" || tacticId == "swipe_left")
            {
                if (tacticId == "block_start")
                {
                    if (OnBlockCommandReceived != null)
                    {
                        OnBlockCommandReceived();
                    }
                    if (CanBlock() && tacticRunner != null)
                    {
                        tacticRunner.StartBlocking(true);
                        // A successful block start restarts the parry window.
                        blockCounter = 0;
                    }
                    return null;
                }
                if (tacticId == "block_stop")
                {
                    if (OnBlockCommandReceived != null)
                    {
                        OnBlockCommandReceived();
                    }
                    if (tacticRunner != null)
                    {
                        tacticRunner.StopBlocking();
                    }
                    return null;
                }
                if (tacticId == "swipe_right")
                {
                    if (fight != null && fight.CanTriggerNewTactics())
                    {
                        ProcessSwipe(Side.Right);
                    }
                    return null;
                }
                if (tacticId == "swipe_left")
                {
                    if (fight != null && fight.CanTriggerNewTactics())
                    {
                        ProcessSwipe(Side.Left);
                    }
                    return null;
                }
            }
            // Readiness is enforced only after the tutorial.
            if (Global.TutorialComplete && Deck != null && !Deck.IsTacticReady(tacticId))
            {
                return null;
            }
            if (Deck != null)
            {
                // TriggerTactic runs before the fight check below, so it is also called when the
                // fight then refuses the tactic.
                Deck.TriggerTactic(tacticId);
            }
            if (fight != null && !fight.CanTriggerNewTactics())
            {
                return null;
            }
            Tactic tactic = TacticManager.GetTactic(tacticId, level);
            // Timed tactics have their duration scaled by equipment when the multiplier differs
            // from 1.
            if (tactic != null && tactic is TimedTactic)
            {
                float durationEquipmentMultiplier = GetDefensiveTacticDurationEquipmentMultiplier(tactic.Id);
                if (!Pellabex.Utils.MathUtils.Approximately(durationEquipmentMultiplier, 1f))
                {
                    (tactic as TimedTactic).ApplyDurationMultiplier(durationEquipmentMultiplier);
                }
            }
            if (tactic != null)
            {
                // Requires tacticRunner whenever the tactic id resolves.
                tacticRunner.AddTactic(tactic);
                if (OnTacticAdded != null)
                {
                    OnTacticAdded(this, tactic);
                }
            }
            return tactic;
        }
		
		public int GetLevelForTactic(string tacticId) {
			// Level 1 without a deck.
			return Deck != null ? Deck.GetLevelForTactic(tacticId) : 1;
		}
        
        public void ResetSpecialPoints()
        {
            // Empties the meter and tells listeners. TacticRunner_OnTacticFinished calls it after
            // a special.
            SpecialPoints = 0;
            if (OnResetSpecial != null)
            {
                OnResetSpecial();
            }
        }

        public void FinalizeAll()
        {
            if (OnFinalize != null)
            {
                OnFinalize(this);
            }
        }

        public void Reflect(Point3D center, Projectile projectile)
        {
            if (OnReflectActivated != null)
            {
                OnReflectActivated(this, center, projectile);
            }
        }

        public void StartVirtualMove(string move)
        {
            if (OnVirtualMoveStarted != null)
            {
                OnVirtualMoveStarted(this, move);
            }
        }
        
        public void ProcessSwipe(Side direction)
        {
            if (tacticRunner != null)
            {
                // OnSwipe fires only when the runner accepted the swipe.
                bool processed = tacticRunner.ProcessSwipe(direction);
                if (processed && OnSwipe != null)
                {
                    OnSwipe(direction);
                }
            }
        }

        public void StartRound()
        {
            // Forced, so it runs even when dead certified.
            DoMove("stand", true, 0, 0);
        }
        
        public MoveTacticInfo GetCurrentMoveInfo()
        {
            // Null without a current move or tactic. Otherwise it uses the deck's level for the
            // current tactic.
            if (CurrentMove == null || CurrentTactic == null)
            {
                return null;
            }
            return TacticManager.GetTacticInfo(CurrentMove.id, GetLevelForTactic(CurrentTactic.Id));
        }
        
        public bool Threatening(int distance)
        {
            if (tacticRunner == null)
            {
                return false;
            }
            // Only a MoveAndAttack active tactic within range can threaten. Requires Opponent to
            // be set.
            if (currentActiveTactic is MoveAndAttack && AttackDistanceFrom(Opponent) < distance)
            {
                return (currentActiveTactic as MoveAndAttack).IsThreatening();
            }
            return false;
        }
    }
}
