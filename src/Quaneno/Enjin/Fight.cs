/*
 * Runs a frame-stepped fight between teams. Initialize stores settings and subscribes to each
 * fighter's events, PrepareRound and StartRound reset and begin each round, and Update is called
 * once per frame. While the state is Fighting, Update advances fighters, doppelgangers,
 * projectiles, impacts, collisions, deaths and bots; between rounds it only keeps animations, bots
 * and projectiles moving. Impacts and bots sit in lists that are rebuilt each frame without the
 * expired entries. Hits start impact pauses and round ends start knockout or timeout pauses by
 * setting Unity's Time.timeScale, and all of these are timed by counting Update calls.
 * PredictiveUpdate steps the fighters' and projectiles' virtual copies for look-ahead.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Pellabex.Utils;
using Pellabex.DLS;

namespace Pellabex.Quaneno.Enjin
{
	public partial class Fight
	{
		#region Fields

		private Team[] teams;
		private int round;
		/// <summary>
		/// Round timer in frames, compared with roundDuration each Update. It is reset only outside
		/// scroller mode.
		/// </summary>
		private int time;
		/// <summary>
		/// Total Update calls since Initialize.
		/// </summary>
		private int frame;

		/// <summary>
		/// Set during impact pauses and open-ended pauses, and stops all simulation in the Fighting
		/// state.
		/// </summary>
		private bool paused;
        /// <summary>
        /// An open-ended pause, which does not count down and also stops the round timer.
        /// </summary>
        private bool undefinedPause;
        /// <summary>
        /// Counts paused frames up to pauseLimit.
        /// </summary>
        private int pauseTimer;

        /// <summary>
        /// Stays true through knockout and timeout pauses as well as the slow-motion phase, so
        /// Update routes all three through one branch.
        /// </summary>
        private bool slowDown;
		private int slowDownTimer;
		/// <summary>
		/// Shared by the knockout and timeout pauses.
		/// </summary>
		private int knockoutPauseTimer;

		private FightState state;
		private List<Impact> impacts;
		private List<Bot> bots;
		/// <summary>
		/// Arena size, centred on the origin; see IsInBounds.
		/// </summary>
		public int Width;
		public int Depth;

		private bool timerEnabled = true;
        private bool specialsEnabled = true;

        /// <summary>
        /// Non-null while a cutscene runs.
        /// </summary>
        private Fighter cutsceneFighter;

		/// <summary>
		/// Keyed by owner, holding at most one doppelganger per fighter.
		/// </summary>
		private Dictionary<Fighter, Doppelganger> doppelgangers;

		private bool knockoutPause;
		private bool timeoutPause;

		private int pauseLimit;
		/// <summary>
		/// Set from raidMode. It turns every pause and time-scale helper and cutscene handling into
		/// a no-op, and changes how rounds and victories are scored.
		/// </summary>
		public bool scrollerMode;
		private bool predictiveMode;
		/// <summary>
		/// Copies of the real pause state taken by EnterPredictiveMode, so predictive stepping
		/// never alters the real pause.
		/// </summary>
		private int virtualPauseTimer;
		private bool virtualPaused;

		/// <summary>
		/// Frames left in the current cutscene; while it is non-zero, CanTriggerNewTactics returns
		/// false.
		/// </summary>
		private int cutsceneTimer;

		#endregion

		#region Events binding

		public event RoundStartedEventHandler OnRoundStarted;

		public event RoundFinishedEventHandler OnRoundFinished;

		public event ImpactReceivedEventHandler OnImpactReceived;

		public event ImpactAddedEventHandler OnImpactAdded;

		public event ImpactRemovedEventHandler OnImpactRemoved;

		public event ImpactHitEventHandler OnImpactHit;

		public event ImpactBlockEventHandler OnImpactBlock;

		public event BotAddedEventHandler OnBotAdded;

		public event BotRemovedEventHandler OnBotRemoved;

		public event ProjectileAnihilationEventHandler OnProjectileAnihilation;

		public event GrenadeExplodeEventHandler OnGrenadeExplode;

		public event GrenadeArmedEventHandler OnGrenadeArmed;

		public event MortarExplodeEventHandler OnMortarExplode;

		public event DoppelgangerActivatedEventHandler OnDoppelgangerActivated;

		public event SoundEventHandler OnSoundEvent;

		public event CutsceneTriggeredEventHandler OnCutsceneTriggered;

		public event CutsceneFinishedEventHandler OnCutsceneFinished;

		public event VfxTriggeredEventHandler OnVfxTriggered;

		public event FighterHitGroundEventHandler OnFighterHitGround;

		public event FighterDeadEventHandler OnFighterDead;

		public event EndKnockoutPauseEventHandler OnEndKnockoutPause;

		public event SynchronizeAnimationsEventHandler OnSynchronizeAnimations;

        public event FightersConfrontEventHandler OnFightersConfront;

		#endregion

		#region Initialization

		// round settings

		public void Initialize (int width, int depth, int roundCount, int roundDuration, Team[] teams, int attackerImpactFreeze, int defenderImpactFreeze, int blockDamagePercent, float grabDistanceThreshold, bool raidMode)
		{
			// This must run before PrepareRound or Update, because the impact, bot and
			// doppelganger collections are only created here.
			Width = width;
			Depth = depth;
			this.roundCount = roundCount;
			this.roundDuration = roundDuration;
			this.attackerImpactFreeze = attackerImpactFreeze;
			this.defenderImpactFreeze = defenderImpactFreeze;
			this.blockDamagePercent = blockDamagePercent;
			this.grabDistanceThreshold = grabDistanceThreshold;
			this.teams = teams;
			this.scrollerMode = raidMode;

			// Each team is wired before the state is reset, so fighters are listening by the time
			// the first round is prepared.
			for (int i = 0; i < teams.Length; i++) {
				InitializeTeam (teams [i]);
			}

			// With state None, Update only animates until StartRound switches to Fighting.
			state = FightState.None;
			round = 0;

			paused = false;
			predictiveMode = false;
			cutsceneTimer = 0;
			frame = 0;

			impacts = new List<Impact>();
			bots = new List<Bot> ();

			doppelgangers = new Dictionary<Fighter, Doppelganger> ();

            undefinedPause = false;

            DLSManager.DispatchEvent("FIGHT_STARTED", null);
		}

		public void InitializeTeam (Team team)
		{
			// Each fighter gets a fresh deck, a KeepOutOfRange base tactic, the engine's fighter
			// listeners, and user or opponent impact handlers chosen by comparing its User with
			// Global.User.
			for (int i = 0; i < team.Fighters.Length; i++) {
				Fighter fighter = team.Fighters [i];

				fighter.InitializeDeck ();

				KeepOutOfRange keepOutTactic = new KeepOutOfRange();
				keepOutTactic.Initialize (fighter, this);
				fighter.InitializeTacticRunner (keepOutTactic, this);

				ListenFighterEvents (fighter);

				if (fighter.User == Global.User) {
					fighter.OnImpactReceived += UserFighter_OnImpactReceived;
					fighter.OnSpecialFull += UserFighter_OnSpecialFull;
				} else {
					fighter.OnImpactReceived += Opponent_OnImpactReceived;
				}
			}
		}

		public void ReplaceFighter (int teamIndex, int fighterIndex, Fighter fighter)
		{
			// The incoming fighter gets a DoNothing tactic instead of the KeepOutOfRange tactic
			// given at Initialize.
			DoNothing tactic = new DoNothing();
			tactic.Initialize (fighter, this);
			fighter.InitializeTacticRunner (tactic, this);

			Fighter oldFighter = teams [teamIndex].Fighters [fighterIndex];

			RemoveFighterEvents (oldFighter);

			// Unsubscribes along the same user/opponent split used when the old fighter was
			// subscribed, so its User must not have changed since then.
			if (oldFighter.User == Global.User) {
				oldFighter.OnImpactReceived -= UserFighter_OnImpactReceived;
				oldFighter.OnSpecialFull -= UserFighter_OnSpecialFull;
			} else {
				oldFighter.OnImpactReceived -= Opponent_OnImpactReceived;
			}
			
			teams [teamIndex].Fighters [fighterIndex] = fighter;

			ListenFighterEvents (fighter);

			if (fighter.User == Global.User) {
				fighter.OnImpactReceived += UserFighter_OnImpactReceived;
				fighter.OnSpecialFull += UserFighter_OnSpecialFull;
			} else {
				fighter.OnImpactReceived += Opponent_OnImpactReceived;
			}

			// Opponents are recomputed both ways because the new fighter can be a target as well
			// as an attacker. This needs at least two teams.
			SetOpponents (teams [0], teams [1]);
			SetOpponents (teams [1], teams [0]);
		}

		private void SetOpponents (Team team, Team enemyTeam)
		{
			// Returns without changes when the teams are the same, either team is empty, or no
			// enemy is alive, so the previous Opponent values stay in place.
			if (team == enemyTeam || team.Fighters.Length == 0 || enemyTeam.Fighters.Length == 0) {
				return;
			}

			List<Fighter> enemyFighters = new List<Fighter> ();
			for (int i = 0; i < enemyTeam.Fighters.Length; i++) {
				if (!enemyTeam.Fighters [i].DeadCertified) {
					enemyFighters.Add (enemyTeam.Fighters [i]);
				}
			}

			if (enemyFighters.Count == 0) {
				return;
			}

			// Living fighters get living enemies in round robin. With three living fighters and
			// enemies A and B, they get A, B, A.
			int index = 0;
			for (int i = 0; i < team.Fighters.Length; i++) {
				if (!team.Fighters [i].DeadCertified) {
					team.Fighters [i].Opponent = enemyFighters [index];
					index++;
					if (index == enemyFighters.Count) {
						index = 0;
					}
				}
			}
		}

		/// <summary>
		/// The new duration is in frames and is checked against the running timer on the next
		/// Update.
		/// </summary>
		public void SetRoundDuration(int duration) {
			this.roundDuration = duration;
		}

        /// <summary>
        /// A disabled timer stops time from advancing, so RoundTimeout cannot fire.
        /// </summary>
        public void EnableTimer() {
            timerEnabled = true;
        }

        public void DisableTimer() {
            timerEnabled = false;
        }

        /// <summary>
        /// This only gates special-point gains in SolveImpact.
        /// </summary>
        public void EnableSpecials() {
            specialsEnabled = true;
        }

        public void DisableSpecials() {
            specialsEnabled = false;
        }

		#endregion

		#region Events delegation

		/// <summary>
		/// The handler list must match RemoveFighterEvents exactly so that ReplaceFighter leaves no
		/// handler attached to the old fighter.
		/// </summary>
		private void ListenFighterEvents (Fighter fighter)
		{
			fighter.OnPositionChanged += Fighter_OnPositionChanged;
			fighter.OnImpactCreated += Fighter_OnImpactCreated;
			fighter.OnTeleport += Fighter_OnTeleport;
			fighter.OnGrabAttempt += Fighter_OnGrabAttempt;
			fighter.OnDoppelgangerActivated += Fighter_OnDoppelgangerActivated;
			fighter.OnSoundEvent += Fighter_OnSoundEvent;
			fighter.OnCutsceneTriggered += Fighter_OnCutsceneTriggered;
			fighter.OnVfxTriggered += Fighter_OnVfxTriggered;
			fighter.OnHitGround += Fighter_OnHitGround;
            fighter.OnTacticAdded += Fighter_OnTacticAdded;
            fighter.OnHookAttempt += Fighter_OnHookAttempt;
		}

		private void RemoveFighterEvents (Fighter fighter)
		{
			fighter.OnPositionChanged -= Fighter_OnPositionChanged;
			fighter.OnImpactCreated -= Fighter_OnImpactCreated;
			fighter.OnTeleport -= Fighter_OnTeleport;
			fighter.OnGrabAttempt -= Fighter_OnGrabAttempt;
			fighter.OnDoppelgangerActivated -= Fighter_OnDoppelgangerActivated;
			fighter.OnSoundEvent -= Fighter_OnSoundEvent;
			fighter.OnCutsceneTriggered -= Fighter_OnCutsceneTriggered;
			fighter.OnVfxTriggered -= Fighter_OnVfxTriggered;
			fighter.OnHitGround -= Fighter_OnHitGround;
            fighter.OnTacticAdded -= Fighter_OnTacticAdded;
            fighter.OnHookAttempt -= Fighter_OnHookAttempt;
		}

		/// <summary>
		/// Damages every bot not owned by the pulse's fighter whose position lies inside the pulse
		/// volume. It also scales the x and y speed of intersecting projectiles from other
		/// fighters. SolveImpact calls it on every frame the pulse is solved, so a multiplier of
		/// 0.5 turns a speed of (8,2) into (4,1) and then (2,0.5) while the two still overlap.
		/// </summary>
		private void ProcessPulse (Pulse pulse)
		{
			for (int i = 0; i < bots.Count; i++) {
				if (bots [i].Owner != pulse.fighter) {
					if (pulse.GetVolume ().Intersects (bots [i].Position)) {
						bots [i].DoDamage (pulse.evPulse.botDamage);
					}
				}
			}

			for (int i = 0; i < impacts.Count; i++) {
				if (impacts [i].fighter != pulse.fighter) {
					if (impacts [i] is Projectile) {
						if (impacts [i].GetVolume ().Intersects (pulse.GetVolume ())) {
							(impacts [i] as Projectile).speed.x *= pulse.evPulse.projectileSpeedMultiplier;
							(impacts [i] as Projectile).speed.y *= pulse.evPulse.projectileSpeedMultiplier;
						}
					}
				}
			}
		}


        /// <summary>
        /// Hooks the opponent with no range check here, so Opponent must be set.
        /// </summary>
        private void Fighter_OnHookAttempt(Fighter fighter, MoveEventHook ev) {
            fighter.Opponent.Hook();
		}

        private void Fighter_OnHitGround(Fighter fighter) {
			if(OnFighterHitGround != null) {
				OnFighterHitGround(fighter);
			}
		}

		private void Fighter_OnVfxTriggered(Fighter fighter, MoveEventVfx moveeventvfx) {
			if (OnVfxTriggered != null) {
				OnVfxTriggered(fighter, moveeventvfx);
			}
		}

		private void Fighter_OnCutsceneTriggered (Fighter fighter, string cutsceneid, int cutsceneLength)
		{
			// In scroller mode cutscene triggers are ignored completely.
			if (!scrollerMode) {
				for (int i = 0; i < teams.Length; i++) {
					Team team = teams [i];

					for (int j = 0; j < team.Fighters.Length; j++) {
						// Every other fighter, teammates included, loses its active tactics so
						// nothing acts during the cutscene.
						if (team.Fighters [j] != fighter) {
							team.Fighters [j].ClearActiveTactics ();
						}
					}
				}

				cutsceneFighter = fighter;
				DisableBots ();
				DestroyProjectiles ();
				// Update counts this down and calls DestroyCutscene when it reaches zero.
				cutsceneTimer = cutsceneLength;

				if (OnCutsceneTriggered != null) {
					OnCutsceneTriggered (fighter, cutsceneid);
				}


			}
		}

		private void Fighter_OnSoundEvent (Fighter fighter, string eventName) {
			if (OnSoundEvent != null) {
				OnSoundEvent (fighter, eventName);
			}
		}

        private void Fighter_OnTacticAdded(Fighter fighter, Tactic tactic) {
            // Copies the owner's new tactic to its doppelganger, except TimedPassiveTactic and
            // SetFlag. The copy's level is capped at the lower of the two levels, so tactic level
            // 5 with doppelganger level 3 gives 3.
            if (!(tactic is TimedPassiveTactic) && !(tactic is SetFlag) && doppelgangers.ContainsKey(fighter) && doppelgangers[fighter] != null) {
                Tactic doppelgangerTactic = doppelgangers[fighter].AddTactic(tactic.Id, fighter.GetLevelForTactic(tactic.Id));
                if(doppelgangerTactic != null) {
                    doppelgangerTactic.SetLevel(Math.Min(tactic.Level, doppelgangers[fighter].Level));
                }
            }
        }

		private void Fighter_OnDoppelgangerActivated (Fighter fighter)
		{
			CreateDoppelganger(fighter);
		}

		private Fighter CreateDoppelganger (Fighter owner)
		{
			// A second activation while one exists returns null and raises no event.
			if (!doppelgangers.ContainsKey (owner)) {
				Doppelganger doppelganger = new Doppelganger (this, owner);

				// The doppelganger gets only movement, impact, teleport and grab handlers, plus
				// its own impact handler that removes it.
				doppelganger.OnPositionChanged += Fighter_OnPositionChanged;
				doppelganger.OnImpactCreated += Fighter_OnImpactCreated;
				doppelganger.OnTeleport += Fighter_OnTeleport;
				doppelganger.OnGrabAttempt += Fighter_OnGrabAttempt;
				doppelganger.OnImpactReceived += F_OnImpactReceived;

				doppelgangers.Add (owner, doppelganger);

				if (OnDoppelgangerActivated != null) {
					OnDoppelgangerActivated (doppelganger);
				}

				return doppelganger;
			}

			return null;
		}

		private void F_OnImpactReceived (Fighter doppelganger, Impact impact, int damage, bool blocked, int freezeFrames, bool electrified)
		{
			// Any impact received, blocked or not and whatever its damage, ends the doppelganger.
			Fighter owner = (doppelganger as Doppelganger).Owner;
			doppelgangers.Remove (owner);
			doppelganger.FinalizeAll ();
		}

		private void UserFighter_OnImpactReceived (Fighter fighter, Impact impact, int damage, bool blocked, int freezeFrames, bool electrified)
		{
			// Dispatches the user-side event and sound, then forwards to OnImpactReceived without
			// the freeze and electrified values.
			if (blocked) {
				DLSManager.DispatchEvent("ON_BLOCK_SUCCESSFUL", null);
				Audio.AudioManager.TriggerAudioEvent ("fightBlock", fighter.Class);
			} else {
				DLSManager.DispatchEvent("ON_USER_HIT", null);	
				Audio.AudioManager.TriggerAudioEvent ("fightImpact", fighter.Class);
			}

			if (OnImpactReceived != null) {
				OnImpactReceived (fighter, impact, damage, blocked);
			}
		}

		private void UserFighter_OnSpecialFull (Fighter fighter)
		{
			DLSManager.DispatchEvent("ON_SPECIAL_CHARGED", null);
			Audio.AudioManager.TriggerAudioEvent ("fightSpecialCharged", fighter.Class);
		}

		private void Opponent_OnImpactReceived (Fighter fighter, Impact impact, int damage, bool blocked, int freezeFrames, bool electrified)
		{
			// The mirror of the user handler, with event names seen from the user's side.
			if (!blocked) {
				DLSManager.DispatchEvent("ON_HIT_ENEMY", null);
				Audio.AudioManager.TriggerAudioEvent ("fightImpact", fighter.Class);
			} else {
				DLSManager.DispatchEvent("ON_ENEMY_BLOCK", null);
				Audio.AudioManager.TriggerAudioEvent ("fightBlock", fighter.Class);
			}

			if (OnImpactReceived != null) {
				OnImpactReceived (fighter, impact, damage, blocked);
			}
		}

		private void Fighter_OnGrabAttempt (Fighter fighter, MoveEventGrab ev)
		{
			float distance = fighter.AttackDistanceFrom (fighter.Opponent);
			// A grab needs the opponent within the move distance plus the threshold, standing, and
			// exactly on the ground (y 0).
			if (distance < (ev.distance + grabDistanceThreshold) && fighter.Opponent.IsStanding && fighter.Opponent.Position.y == 0f) {
				fighter.Opponent.Grab (fighter, ev);

				if (OnSynchronizeAnimations != null)
				{
					OnSynchronizeAnimations (fighter, fighter.Opponent);
				}
			} else {
				// A failed grab forces the attacker back to standing, which ends the grab move.
				fighter.ForceMove ("stand", 0);
			}				
		}

		private void CheckDeath ()
		{
			// This only runs while Fighting, so deaths after a round has ended do not finish it a
			// second time.
			if (state == FightState.Fighting) {
				int teamsAlive = 0;
				int teamWhichMightWin = -1;

				for (int i = 0; i < teams.Length; i++) {
					Team team = teams [i];
					int fightersAlive = 0;

					for (int j = 0; j < team.Fighters.Length; j++) {
						Fighter fighter = team.Fighters [j];

						// DeadCertified makes each death handled once. The death move is skipped
						// for fighters who are already knocked down.
						if (!fighter.DeadCertified) {
							if (fighter.IsDead) {
								if (fighter.State != FighterState.Knockeddown) {
									fighter.ForceMove ("death", 0);
								}
								
								fighter.DeadCertified = true;

								if (OnFighterDead != null) {
									OnFighterDead (fighter);
								}
							} else {
								fightersAlive++;
							}
						}
					}

					// Certified-dead fighters are not counted, so a team counts as alive while it
					// has at least one living fighter.
					if (fightersAlive > 0) {
						teamWhichMightWin = team.teamIndex;
						teamsAlive++;
					}
				}

				// With fewer than two teams left, any running impact pause is ended so the
				// round-end pause takes control of the time scale.
				if (teamsAlive < 2) {
					EndImpactPause ();
				}

				switch (teamsAlive) {
				// No team left is a draw, timed by the timeout pause.
				case 0:
					StartTimeoutPause ();
													
					FinishRound (-1, ResultIconViewType.Draw);

					break;

				case 1:

					// Perfect means every fighter in the winning team, including fallen ones, is
					// still at initial health.
					bool perfect = true;

					for (int i = 0; i < teams.Length; i++) {
						Team team = teams [i];

						// Compares the array index with teamIndex, so this relies on teamIndex
						// equalling the team's position in teams.
						if (i == teamWhichMightWin) {
							for (int j = 0; j < team.Fighters.Length; j++) {
								Fighter fighter = team.Fighters [j];
								// In scroller mode winners celebrate only in the last round or
								// when team 1 wins.
								if (!scrollerMode || round == roundCount || teamWhichMightWin == 1) {
									fighter.WillCelebrate = true;
								}
								if (fighter.HealthPoints != fighter.InitialHealthPoints) {
									perfect = false;
								}
							}
						}
					}

					StartKnockoutPause ();

					FinishRound (teamWhichMightWin, perfect ? ResultIconViewType.Perfect : ResultIconViewType.Victory);

					break;
				}
			}
		}

        /// <summary>
        /// Points the first fighter of team 0 at the chosen enemy. It returns false for dead
        /// fighters, doppelgangers and team-0 fighters, and it does not change the chosen fighter's
        /// own Opponent.
        /// </summary>
        public bool FighterSelected(Fighter fighter) {
            if(!fighter.DeadCertified && !fighter.IsDoppelganger && fighter.Team != teams[0] ) {
                teams[0].Fighters[0].Opponent = fighter;

                if (OnFightersConfront != null)
                {
                    OnFightersConfront(teams[0].Fighters[0], fighter);
                }

                return true;
            }

            return false;
        }

		private void Fighter_OnTeleport (Fighter fighter, MoveEventTeleport ev)
		{
			if (fighter.Opponent != null) {
				// When the two fighters share the same x, direction is 0 and the teleport lands on
				// the opponent's x.
				int direction = Math.Sign (fighter.Position.x - fighter.Opponent.Position.x);
				float distanceApart = Math.Abs (fighter.Position.x - fighter.Opponent.Position.x);

				float teleportDistanceX = fighter.Position.x;
				// Closer than the threshold lands farDistance away on the same side; otherwise it
				// lands closeDistance away. With the fighter at 100, the opponent at 40, threshold
				// 100, far 200 and close 30, the distance apart is 60, so the fighter lands at
				// 240.
				if (distanceApart < ev.threshold) {
					teleportDistanceX = fighter.Opponent.Position.x + (direction * ev.farDistance);
				} else {
					teleportDistanceX = fighter.Opponent.Position.x + (direction * ev.closeDistance);
				}

				fighter.TranslateTo (new Point3D (teleportDistanceX, 0, fighter.Opponent.Position.z));

				SMTacticParameters teleportTactic = TacticManager.GetTacticParameters ("teleport", fighter.GetLevelForTactic ("teleport"));
				// Falls back to 1 stun frame when no teleport tactic parameters exist. A blocking
				// opponent is not stunned.
				int stunFrames = teleportTactic != null ? teleportTactic.StunDuration : 1;
			
				if (!fighter.Opponent.IsBlocking ()) {
					fighter.Opponent.Stun (stunFrames);
				}
			}
		}

		#endregion

		#region Entity Handlers

		private void DestroyProjectiles ()
		{
			// This list collects the impacts that are kept. Each removed projectile is finalized
			// and reported through OnImpactRemoved.
			List<Impact> projectiles = new List<Impact>();

			for (int i = 0; i < impacts.Count; i++) {
				Impact impact = impacts [i];
				if (!(impact is Projectile)) {
					projectiles.Add (impact);
				} else {
					(impact as Projectile).FinalizeAll();

					if (OnImpactRemoved != null) {
						OnImpactRemoved (impact);
					}
				}
			}

			impacts = projectiles;
		}

		/// <summary>
		/// Bots removed here raise no OnBotRemoved.
		/// </summary>
		private void DestroyBots ()
		{
			for (int i = 0; i < bots.Count; i++) {
				bots [i].Destroy ();
			}

			bots.Clear ();
		}

		private void DestroyDoppelgangers ()
		{
			foreach (Fighter doppelganger in doppelgangers.Values) {
				doppelganger.FinalizeAll ();
			}

			doppelgangers.Clear ();
		}

		/// <summary>
		/// Does nothing when no cutscene is active; otherwise it re-enables the bots that the
		/// trigger disabled.
		/// </summary>
		private void DestroyCutscene ()
		{
			if (cutsceneFighter != null) {
				EnableBots ();

				if (OnCutsceneFinished != null) {
					OnCutsceneFinished ();
				}

				cutsceneFighter = null;
				cutsceneTimer = 0;
			}
		}

		public void AddImpact (Impact impact, MortarBot mortarBot)
		{
			impacts.Add (impact);

			if (OnImpactAdded != null) {
				OnImpactAdded (impact, mortarBot);
			}
		}

		#endregion

		#region Impact Handlers

		private void Fighter_OnImpactCreated (Fighter fighter, MoveEventImpact ev, MortarBot mortarBot)
		{
			Impact impact = null;
			// The impact is flagged special when the fighter's current tactic is special.
			bool special = fighter.CurrentTactic != null ? fighter.CurrentTactic.Special : false;

			// Picks the impact subclass from the move event type. Mortars and grenades also
			// forward their explode and armed events.
			if (ev is MoveEventPulse) {
				impact = new Pulse (this, fighter, ev as MoveEventPulse, fighter.CurrentTactic, special);
			} else if (ev is MoveEventMortar) {
				impact = new Mortar (this, fighter, ev as MoveEventMortar, mortarBot, fighter.CurrentTactic, special);
				(impact as Mortar).OnMortarExplode += Fight_OnMortarExplode;
			} else if (ev is MoveEventGrenade) {
				impact = new Grenade (this, fighter, ev as MoveEventGrenade, fighter.CurrentTactic, special);
				(impact as Grenade).OnGrenadeExplode += Fight_OnGrenadeExplode;
				(impact as Grenade).OnGrenadeArmed += Fight_OnGrenadeArmed;
			} else if (ev is MoveEventFire) {
				impact = new Projectile (this, fighter, ev as MoveEventFire, fighter.CurrentTactic, special);
			} else {
				impact = new Impact (fighter, ev, fighter.CurrentTactic, special);
			}

			AddImpact (impact, mortarBot);
		}

		private void Fight_OnGrenadeArmed (Grenade grenade)
		{
			if (OnGrenadeArmed != null) {
				OnGrenadeArmed (grenade);
			}
		}

		private void Fight_OnMortarExplode (Mortar mortar)
		{
			if (OnMortarExplode != null) {
				OnMortarExplode (mortar);
			}
		}

		private void Fight_OnGrenadeExplode (Grenade grenade)
		{
			if (OnGrenadeExplode != null) {
				OnGrenadeExplode (grenade);
			}
		}

		#endregion

		#region Collisions

		private void Fighter_OnPositionChanged (Fighter fighter, Point3D delta)
		{
			// Grabbed, hooked or opponent-less fighters move freely.
			if (fighter.GrabbedBy != null || fighter.Hooked || fighter.Opponent == null) {
				fighter.Translate (delta);
			} else {
				Cylinder newVolume = fighter.GetVolume ().Translate (delta);

				if (fighter.Opponent == null) {
					fighter.Translate (delta);
				} else if (!newVolume.Intersects (fighter.Opponent.GetVolume ()) || fighter.Opponent.DeadCertified) {
					fighter.Translate (delta);
				} else {
					fighter.Translate (new Point3D (0f, delta.y, 0f));
					fighter.Collide ();
					fighter.Opponent.Collide ();
				}
			}
		}

		/// <summary>
		/// Pushes apart overlapping mutual opponents who are both alive and neither grabbed nor
		/// hooked. Every team pair is looped in both orders, so one overlapping pair can be pushed
		/// up to twice per frame.
		/// </summary>
		private void CheckCollisions ()
		{
			for (int teamIndex1 = 0; teamIndex1 < teams.Length; teamIndex1++) {
				Team team = teams [teamIndex1];

				for (int teamIndex2 = 0; teamIndex2 < teams.Length; teamIndex2++) {
					if (teamIndex1 != teamIndex2) {
						Team teamOpponent = teams [teamIndex2];

						for (int index1 = 0; index1 < team.Fighters.Length; index1++) {
							Fighter fighter1 = team.Fighters [index1];

							for (int index2 = 0; index2 < teamOpponent.Fighters.Length; index2++) {
								Fighter fighter2 = teamOpponent.Fighters [index2];

								if (fighter2 == fighter1.Opponent && fighter2.Opponent == fighter1 && !fighter1.DeadCertified && !fighter2.DeadCertified && fighter1.GrabbedBy == null && fighter2.GrabbedBy == null && !fighter1.Hooked && !fighter2.Hooked) {
									Cylinder volume1 = fighter1.GetVolume ();
									Cylinder volume2 = fighter2.GetVolume ();

									if (volume1.Intersects (volume2)) {
										// Within 10 units horizontally they are pushed 10 units
										// apart along x. Otherwise each is turned to face the
										// other, moved by (-10,0,0) rotated to that facing, and
										// then has its angle restored so that only its position
										// changes.
										if ((fighter1.Position - fighter2.Position).MagnitudeXZ () < 10f) {
											fighter1.Translate (new Point3D (-10f, 0f, 0f));
											fighter2.Translate (new Point3D (10f, 0f, 0f));
										} else {
											float angle1 = fighter1.Angle;
											float angle2 = fighter2.Angle;
											fighter1.Angle = fighter1.GetAngleToPoint (fighter2.Position);
											fighter2.Angle = fighter2.GetAngleToPoint (fighter1.Position);
											fighter1.Translate (fighter1.OrientatePoint (new Point3D (-10f, 0f, 0f)));
											fighter2.Translate (fighter2.OrientatePoint (new Point3D (-10f, 0f, 0f)));
											fighter1.Angle = angle1;
											fighter2.Angle = angle2;
										}
									}
								}
							}
						}
					}
				}
			}
		}

		public bool IsInBounds (Point3D point)
		{
			// Inclusive bounds that ignore y; a width of 800 allows x from -400 to 400.
			float halfWidth = Width / 2f;
			float halfDepth = Depth / 2f;

			if (point.x < -halfWidth || point.x > halfWidth) {
				return false;
			}

			if (point.z < -halfDepth || point.z > halfDepth) {
				return false;
			}

			return true;
		}

		#endregion

		#region Round Handlers

		public void PrepareRound ()
		{
			// Outside scroller mode the timer and positions reset, and team lines alternate by
			// index parity at -Width/4 and +Width/4 (-200 and 200 for width 800). Scroller mode
			// keeps both and resets only living fighters.
			if (!scrollerMode) {
				time = 0;
			}

			for (int i = 0; i < teams.Length; i++) {
				Team team = teams [i];

				if (!scrollerMode) {
					team.PositionFighters ((i % 2 == 0) ? -Width / 4 : Width / 4);	
				}
				
				for (int j = 0; j < team.Fighters.Length; j++) {
					if (scrollerMode) {
						if (!team.Fighters[j].DeadCertified) {
							team.Fighters [j].ResetForRound ();	
						}
					} else {
						team.Fighters [j].ResetForRound ();	
					}
				}
			}

			SetOpponents (teams [0], teams [1]);
			SetOpponents (teams [1], teams [0]);

			// Leftover projectiles, bots, doppelgangers and cutscenes from the previous round are
			// cleared before the next one starts.
			DestroyProjectiles ();
			DestroyBots ();
			DestroyDoppelgangers ();
			DestroyCutscene ();

			undefinedPause = false;
		}

		public void StartRound ()
		{
			// round is counted from 1, and FinishRound compares it with roundCount.
			round++;
			state = FightState.Fighting;
			
			// FIGHT_INTRO_COMPLETE is dispatched only when something listens to OnRoundStarted.
			if (OnRoundStarted != null) {
				DLSManager.DispatchEvent("FIGHT_INTRO_COMPLETE", null);
				OnRoundStarted ();
			}

			for (int i = 0; i < teams.Length; i++) {
				Team team = teams [i];

				for (int j = 0; j < team.Fighters.Length; j++) {
					if (!scrollerMode) {
						team.Fighters [j].StartRound ();
					}
				}
			}

			Audio.AudioManager.TriggerAudioEvent ("fightRoundStart", round.ToString ());
		}

		#endregion

		#region Bot Handlers

		public void RequestBotDeployment (Fighter fighter, string type, int duration, int level)
		{
			Bot bot;

			// Unknown type strings make a generic Bot that carries the type. Only MortarBot
			// receives the level, and every bot starts at (0, 400).
			switch (type) {
			case "heal_bot":
				bot = new HealBot (fighter, duration, new Point2D (0, 400f));
				break;

			case "energy_bot":
				bot = new EnergyBot (fighter, duration, new Point2D (0, 400f));
				break;

			case "mortar_bot":
				bot = new MortarBot (fighter, duration, level, new Point2D (0, 400f));
				break;

			default:
				bot = new Bot (fighter, duration, type, new Point2D (0, 400f));
				break;
			}

			bots.Add (bot);

			if (OnBotAdded != null) {
				OnBotAdded (bot);
			}
		}

		#endregion Bot Handlers

		#region Pause/Resume

		/// <summary>
		/// Halts simulation and the round timer without changing Time.timeScale, unlike Pause.
		/// </summary>
		public void PauseEngine ()
		{
			paused = true;
            undefinedPause = true;
        }

		public void ResumeEngine ()
		{
			paused = false;
            undefinedPause = false;
        }

		#endregion Pause/Resume

		#region Predictive Methods

		private void EnterPredictiveMode ()
		{
			// Copies the real pause state and resets every virtual projectile, fighter and
			// doppelganger. Update clears predictiveMode, so the first PredictiveUpdate after each
			// real frame resyncs.
			virtualPauseTimer = pauseTimer;
			virtualPaused = paused;

			for (int i = 0; i < impacts.Count; i++) {
				if (impacts [i] is Projectile) {
					(impacts [i] as Projectile).virtualProjectile.Reset ();
				}
			}

			for (int i = 0; i < teams.Length; i++) {
				for (int j = 0; j < teams[i].Fighters.Length; j++) {
					Fighter fighter = teams [i].Fighters [j];

					fighter.virtualFighter.Reset ();

					if (doppelgangers.ContainsKey (fighter)) {
						doppelgangers [fighter].virtualFighter.Reset ();
					}
				}
			}

			predictiveMode = true;
		}

		#endregion Predictive Methods

		#region Update

		public bool CanTriggerNewTactics() {
			return cutsceneTimer == 0;
		}

		/// <summary>
		/// predictiveMode is cleared first so the next predictive pass starts from this frame's
		/// real state.
		/// </summary>
		public void Update ()
		{
            // We always start with this quik to be ready in case we have to run virtual frames
            predictiveMode = false;
			frame++;
			
			switch (state) {
			case FightState.Fighting:

				if (!paused) {
					UpdateAllFighters (true);

					foreach (Fighter doppelganger in doppelgangers.Values) {
						doppelganger.UpdateAll (this, true);
					}

					// Projectile interactions run before SolveImpacts so that annihilated
					// projectiles, set to life 1, are removed this frame without dealing hits.
					// CheckDeath follows the damage, so a lethal hit ends the round on the same
					// frame.
					SolveProjectiles ();

					SolveImpacts ();
					CheckCollisions ();
					CheckDeath ();
					SolveBots ();

					if (cutsceneTimer > 0) {
						cutsceneTimer--;

						if (cutsceneTimer == 0) {
							DestroyCutscene ();
						}
					}
				} else if (!undefinedPause) {
					// With pauseLimit 15, the pause ends on the 16th paused Update after it
					// starts.
					if (pauseTimer >= pauseLimit) {
						EndImpactPause ();
					}

					pauseTimer++;
				}
			
				// The round timer keeps running through impact pauses; only an open-ended pause or
				// a disabled timer stops it. Timeout fires when time equals roundDuration.
				if (!undefinedPause && timerEnabled) {
					time++;

					if (time == roundDuration) {
						RoundTimeout ();
					}
				}

				break;

			case FightState.None:
			case FightState.Finished:

				// Between rounds, and before the first StartRound, fighters animate without their
				// tactic runners.
				UpdateAllFighters (false);
				KeepUpdatingBots ();

				if (slowDown) {
					if (knockoutPause) {
						// A knockout pause lasts KNOCKOUT_PAUSE_TIME + 1 updates and then starts
						// the slow motion.
						if (knockoutPauseTimer >= KNOCKOUT_PAUSE_TIME) {
							EndKnockoutPause ();
						}

						knockoutPauseTimer++;
					} else if (timeoutPause) {
						if (knockoutPauseTimer >= KNOCKOUT_PAUSE_TIME) {
							EndTimeoutPause ();
						}

						knockoutPauseTimer++;
					} else {
						// After a timeout pause slowDownTimer is already at SLOW_DOWN_TIME, so
						// slow motion ends on the next update. Projectiles keep moving in slow
						// motion but not during either pause.
						if (slowDownTimer >= SLOW_DOWN_TIME) {
							EndSlowDown ();
						}

						slowDownTimer++;
						KeepUpdatingProjectiles ();
					}
				} else {
					KeepUpdatingProjectiles ();
				}

				break;

			case FightState.Results:
				Debug.Log ("FIGHT UPDATED IN RESULT STATE");
				break;
			}
		}

		public void PredictiveUpdate ()
		{
			if (!predictiveMode) {
				EnterPredictiveMode ();
			}

			// An open-ended pause does not hold the virtual copies, which keep stepping.
			if (virtualPaused  && !undefinedPause) {
				if (virtualPauseTimer >= pauseLimit) {
					EndVirtualPause ();
				}

				virtualPauseTimer++;
			} else {
				for (int i = 0; i < impacts.Count; i++) {
					if (impacts [i] is Projectile) {
						(impacts [i] as Projectile).virtualProjectile.Update ();
					}
				}

				for (int i = 0; i < teams.Length; i++) {
					for (int j = 0; j < teams[i].Fighters.Length; j++) {
						teams [i].Fighters [j].virtualFighter.Update ();
					}
				}
			}
		}

		private void UpdateAllFighters (bool updateTacticRunner)
		{
			// Skipped whenever the time scale is 0, which freezes fighters through knockout and
			// timeout pauses.
			if (Time.timeScale > 0f) {
				for (int teamIndex = 0; teamIndex < teams.Length; teamIndex++) {
					for (int fighterIndex = 0; fighterIndex < teams [teamIndex].Fighters.Length; fighterIndex++) {
						teams [teamIndex].Fighters [fighterIndex].UpdateAll (this, updateTacticRunner);
					}
				}
			}
		}

		/// <summary>
		/// Every fighter is forced to stand and health is summed per team.
		/// </summary>
		private void RoundTimeout ()
		{
			int teamWithMostHealthPoints = -1;
			int mostHealthPoints = -1;

			for (int i = 0; i < teams.Length; i++) {
				Team team = teams [i];
				team.totalHealthPoints = 0;

				for (int j = 0; j < team.Fighters.Length; j++) {
					Fighter fighter = teams [i].Fighters [j];
					fighter.ForceMove ("stand", 0);
					team.totalHealthPoints += fighter.HealthPoints;
				}
					
				// A tie with the current best clears the winner, and only a strictly higher total
				// sets a new one. Totals of 50 and 50 give -1, while 50, 50 and 60 give team 2.
				if (team.totalHealthPoints == mostHealthPoints) {
					teamWithMostHealthPoints = -1;
				}

				if (team.totalHealthPoints > mostHealthPoints) {
					teamWithMostHealthPoints = team.teamIndex;
					mostHealthPoints = team.totalHealthPoints;
				}
			}

			for (int i = 0; i < teams.Length; i++) {
				Team team = teams [i];

				for (int j = 0; j < team.Fighters.Length; j++) {
					Fighter fighter = team.Fighters [j];
					fighter.WillCelebrate = teamWithMostHealthPoints == team.teamIndex;
				}
			}

			StartTimeoutPause();

			ResultIconViewType type = teamWithMostHealthPoints == -1 ? ResultIconViewType.Draw : ResultIconViewType.Timeout;
			FinishRound (teamWithMostHealthPoints, type);
		}

		/// <summary>
		/// Checks every projectile, including the fighter's own, for approach within distance of
		/// its x.
		/// </summary>
		public bool ProjectileWillImpact (Fighter fighter, int distance)
		{
			for (int i = 0; i < impacts.Count; i++) {
				if (impacts [i] is Projectile) {
					if ((impacts [i] as Projectile).ApproachingPosition (fighter.Position.x, distance)) {
						return true;
					}
				}
			}

			return false;
		}

		/// <summary>
		/// An open-ended impact pause with a zero limit. In scroller mode only undefinedPause
		/// changes.
		/// </summary>
		public void Pause ()
		{
			undefinedPause = true;
			StartImpactPause (0);
		}

		public void Resume ()
		{
			undefinedPause = false;
			EndImpactPause ();
		}

		private void StartImpactPause (int time)
		{
			if (!scrollerMode) {
				// -1 selects PAUSE_TIME, and any other value is used as the frame limit.
				pauseLimit = ((time == -1) ? PAUSE_TIME : time);
				paused = true;
				pauseTimer = 0;
				Time.timeScale = 0f;	
			}
		}

		private void EndImpactPause ()
		{
			if (!scrollerMode) {
				paused = false;
				pauseTimer = 0;
				Time.timeScale = 1f;	
			}
		}

		private void EndVirtualPause ()
		{
			if (!scrollerMode) {
				virtualPaused = false;
				virtualPauseTimer = 0;
			}
		}

		private void StartSlowDown ()
		{
			if (!scrollerMode) {
				Time.timeScale = 0.2f;
				slowDown = true;
				slowDownTimer = 0;	
			}
		}

		private void EndSlowDown ()
		{
			if (!scrollerMode) {
				Time.timeScale = 1f;
				slowDown = false;
				slowDownTimer = 0;	
			}
		}

		/// <summary>
		/// slowDownTimer is preset to SLOW_DOWN_TIME so that no slow motion follows a timeout
		/// pause.
		/// </summary>
		private void StartTimeoutPause ()
		{
			if (!scrollerMode) {
				Time.timeScale = 0f;
				slowDown = true;
				slowDownTimer = SLOW_DOWN_TIME;
				timeoutPause = true;
				knockoutPauseTimer = 0;	
			}
		}

		private void EndTimeoutPause ()
		{
			if (!scrollerMode) {
				Time.timeScale = 1f;
				timeoutPause = false;
				knockoutPauseTimer = 0;
				if(OnEndKnockoutPause != null) { OnEndKnockoutPause(); }					
			}
		}

		private void StartKnockoutPause ()
		{
			if (!scrollerMode) {
				Time.timeScale = 0f;
				slowDown = true;
				knockoutPause = true;
				knockoutPauseTimer = 0;	
			}
		}

		/// <summary>
		/// Raises the same event as EndTimeoutPause and then starts slow motion.
		/// </summary>
		private void EndKnockoutPause ()
		{
			if (!scrollerMode) {
				Time.timeScale = 1f;
				knockoutPause = false;
				knockoutPauseTimer = 0;
				if(OnEndKnockoutPause != null) { OnEndKnockoutPause(); }

				StartSlowDown ();
			}
		}

		private bool ProjectilesCollide (Projectile A, Projectile B)
		{
			return A.GetVolume ().Intersects (B.GetVolume ());
		}

		private bool ProjectileImpactCollision (Projectile A, Impact B)
		{
			return A.GetVolume ().Intersects (B.GetVolume ());
		}

		private void SolveProjectiles ()
		{
			for (int i = 0; i < impacts.Count; i++) {
				if (impacts [i] is Projectile) {
					// Each unordered pair is checked once, and each projectile is only checked
					// against impacts later in the list.
					for (int j = i + 1; j < impacts.Count; j++) {
						if (impacts [j] is Projectile) {
							// Projectiles whose owners target different opponents annihilate at
							// their midpoint. Life 1 makes SolveImpacts remove them without
							// solving a hit.
							if (impacts [i].fighter.Opponent != impacts [j].fighter.Opponent && ProjectilesCollide (impacts [i] as Projectile, impacts [j] as Projectile)) {
								impacts [i].life = 1;
								impacts [j].life = 1;

								if (OnProjectileAnihilation != null) {
									Point3D point = ((impacts [i] as Projectile).Position + (impacts [j] as Projectile).Position) / 2f;
									OnProjectileAnihilation (point);
								}
							}
						} else if (impacts [j].ev.reflectsProjectiles && impacts [i].fighter.Opponent != impacts [j].fighter.Opponent &&
							ProjectileImpactCollision (impacts [i] as Projectile, impacts [j])) {
							Point3D point = impacts [i].GetVolume ().CenterBetween (impacts [j].GetVolume ());
							(impacts [i] as Projectile).Reflect (point);
						}
					}
				}
			}
		}

		private void SolveImpacts ()
		{
			// An impact with life above 1 is solved against its owner's opponent, unless that
			// opponent is the active cutscene fighter. Life then drops by one, and impacts
			// reaching 0 are finalized and reported as removed.
			List<Impact> realImpacts = new List<Impact>();

			for (int impactIndex = 0; impactIndex < impacts.Count; impactIndex++) {
				Impact impact = impacts [impactIndex];

				if (impact.life > 1) {
					Fighter fighter = impact.fighter.Opponent;

					if (cutsceneFighter != fighter || cutsceneTimer <= 0) {
						SolveImpact (fighter, impact);
					}
				}

				impact.life--;

				if (impact.life > 0) {
					if(impact is Projectile) {
						(impact as Projectile).Update ();
					}
					realImpacts.Add (impact);
				} else {
					if(impact is Projectile) {
						(impact as Projectile).FinalizeAll();
					}

					if (OnImpactRemoved != null) {
						OnImpactRemoved (impact);
					}
				}
			}

			impacts = realImpacts;
		}

		private void SolveImpact (Fighter fighter, Impact impact)
		{
			if (impact is Pulse) {
				Pulse pulse = impact as Pulse;

				// A pulse processes bots and projectiles on every frame. The defender is marked
				// done before the intersection test, so each defender is checked at most once per
				// pulse, whether it touched or not.
				ProcessPulse (pulse);

				if (pulse.IsFighterDone (fighter)) {
					return;
				}

				pulse.AddFighter (fighter);
			}

			if (fighter.DeadCertified) {
				return;
			}

			Cylinder impactVolume = impact.GetVolume ();
			Cylinder fighterVolume = fighter.GetVolume ();

			// An impact that does not intersect the defender stays untouched and keeps living.
			if (fighterVolume.Intersects (impactVolume)) {
				Point3D center = fighterVolume.CenterBetween (impactVolume);

				// A melee attacker stops moving on contact.
				if (!(impact is Projectile) && impact.fighter != null) {
					impact.fighter.StopMovement ();
				}

				if (!fighter.Invulnerable) {
					// A catch needs the catch flag, a block and a catchable projectile. The
					// projectile is destroyed and a SmashProjectile tactic is queued.
					if (impact is Projectile && fighter.IsFlagActive (TacticRunnerFlags.Catch) && fighter.IsBlocking () && (impact as Projectile).fireEvent.catcheable) {
						fighter.tacticRunner.StopBlocking ();
						fighter.RemoveFlag (TacticRunnerFlags.Catch);
						fighter.CatchProjectile ((impact as Projectile).ev as MoveEventFire);
						impact.life = 0;
						fighter.tacticRunner.AddTactic (new SmashProjectile ());
					} else if (impact is Projectile && fighter.IsFlagActive (TacticRunnerFlags.Reflect) && (impact as Projectile).CanReflect ()) {
						(impact as Projectile).Reflect (center);

						if (OnSoundEvent != null) {
							OnSoundEvent (fighter, (impact as Projectile).FireEventReflectSound);
						}

						if (OnSoundEvent != null) {
							OnSoundEvent (null, "SFX_Reflect");
						}

						fighter.Reflect (center, (impact as Projectile));
					} else if (impact is Projectile && fighter.CatchedFire != null) {
						fighter.CatchProjectile (null);
						fighter.CancelMove ();

						if (!(impact is Pulse)) {
							impact.life = 0;
						}

						if (OnProjectileAnihilation != null) {
							OnProjectileAnihilation ((impact as Projectile).Position);
						}
					} else {
						bool blocked = impact.ev.blockable && fighter.IsBlocking ();
						// With base 100, attacker multiplier 1.2 and impact multiplier 1 the
						// damage is 120. Equipment 1.5 makes it 180, resistance 0.8 makes it 144,
						// and a 50% block makes it 72. Each step truncates to an integer.
						int damage = (int)(impact.ev.baseDamage * impact.fighter.DamageMultiplier * impact.damageMultiplier);

                        if(impact.fighter != null) {
                            float damageMultiplierFromEquipment = impact.fighter.GetDamageEquipmentModifier(impact.tactic.Id);
                            if(!MathUtils.Approximately(damageMultiplierFromEquipment, 1)) {
                                damage = (int)(damage * damageMultiplierFromEquipment);
                            }
                        }

                        if(fighter != null) {
                            float resistanceMultiplierFromEquipment = fighter.GetResistanceEquipmentModifier(impact.tactic.Id);
                            if(!MathUtils.Approximately(resistanceMultiplierFromEquipment, 1)) {
                                damage = (int)(damage * resistanceMultiplierFromEquipment);
                            }
                        }

						bool ignoreImpact = false;

						if (!(impact is Projectile)) {
							// A melee impact is ignored when the defender's current move is listed
							// in OverridenBy of the current move of the defender's opponent. An
							// ignored impact is still consumed below.
							MoveTacticInfo opponentActiveMoveTacticInfo = TacticManager.GetTacticInfo (fighter.Opponent.CurrentMove.id, fighter.Opponent.CurrentTactic != null ? fighter.Opponent.CurrentTactic.Level : 0);
							if (opponentActiveMoveTacticInfo.OverridenBy != null && opponentActiveMoveTacticInfo.OverridenBy.Contains (fighter.CurrentMove.id)) {
								ignoreImpact = true;
							}

							impact.fighter.ResetVerticalSpeed ();
						} else {
							(impact as Projectile).ResetSpeed ();
						}

						if (!ignoreImpact) {
							if (blocked) {
								damage = damage * blockDamagePercent / 100;

								if (specialsEnabled) {
									fighter.AddSpecialPoints (impact.ev.specialBlockGain); 	
								}

								// Energy gains are the event's value times 10.
								fighter.Energize (impact.ev.blockGain * 10);

								if (OnImpactBlock != null) {
									OnImpactBlock (impact, center);
								}

								if (!(impact is Projectile) && fighter.IsParrying () && impact.ev.parryable) {
									fighter.Opponent.ClearActiveTactics ();
									// A parry of a parryable melee impact clears the attacker's
									// tactics and stuns it for the configured time.
									fighter.Opponent.Stun (ConfigManager.GetConfig<int> ("parry_stun_time"));
								}
							} else {
								if (specialsEnabled) {
									impact.fighter.AddSpecialPoints (impact.ev.specialHitGain);
								}

								impact.fighter.Energize (impact.ev.hitGain * 10);

								if (OnImpactHit != null) {
									OnImpactHit (impact, center);
								}

								fighter.Opponent.IncreaseHitCount ();
								// A clean hit starts an impact pause of the event's pauseTime,
								// where -1 means PAUSE_TIME.
								StartImpactPause (impact.ev.pauseTime);
							}

							fighter.CatchProjectile (null);
							fighter.ProcessImpact (impact, blocked, defenderImpactFreeze, damage, fighter.Opponent.IsElectrified);

							// Freeze frames apply only to melee impacts with positive base damage.
							if (!(impact is Projectile)) {
								if (impact.ev.baseDamage > 0) {
									fighter.AddMoveDuration (defenderImpactFreeze);
									impact.fighter.AddMoveDuration (attackerImpactFreeze);
								}
							}

							// Any damage dismisses the defender's own doppelganger.
							if (damage > 0) {
								if (doppelgangers.ContainsKey (fighter)) {
									doppelgangers [fighter].FinalizeAll ();
									doppelgangers.Remove (fighter);
								}
							}
						}

						// Non-pulse impacts are consumed whether they hit, were blocked or were
						// ignored.
						if (!(impact is Pulse)) {
							impact.life = 0;
						}
					}
				} else {
					// Reached when the defender is invulnerable; the impact is consumed with no
					// effect, pulses included.
					impact.life = 0;
				}
			}
		}

		private void SolveBots ()
		{
			List<Bot> realBots = new List<Bot>();

			for (int i = 0; i < bots.Count; i++) {
				Bot bot = bots [i];
				// Each frame costs every bot one point, which acts as its lifespan. Dead bots are
				// destroyed and reported.
				bot.DoDamage (1);
				bot.UpdateAll (this, false);

				if (bot.Dead) {
					bot.Destroy ();

					if (OnBotRemoved != null) {
						OnBotRemoved (bot);
					}
				} else {
					realBots.Add (bot);
				}
			}

			bots = realBots;
		}

		/// <summary>
		/// Same as SolveBots, but UpdateAll receives true, for use between rounds.
		/// </summary>
		private void KeepUpdatingBots ()
		{
			List<Bot> realBots = new List<Bot>();

			for (int i = 0; i < bots.Count; i++) {
				Bot bot = bots [i];
				bot.DoDamage (1);
				bot.UpdateAll (this, true);

				if (bot.Dead) {
					bot.Destroy ();

					if (OnBotRemoved != null) {
						OnBotRemoved (bot);
					}
				} else {
					realBots.Add (bot);
				}
			}

			bots = realBots;
		}

		private void KeepUpdatingProjectiles ()
		{
			// Non-projectile impacts are dropped here without OnImpactRemoved, and expired
			// projectiles are finalized without an event.
			List<Impact> realImpacts = new List<Impact>();

			for (int i = 0; i < impacts.Count; i++) {
				Impact impact = impacts [i];
				if (impact is Projectile) {
					Projectile projectile = impact as Projectile;
					projectile.life--;

					if (projectile.life > 0) {
						projectile.Update ();
						realImpacts.Add (projectile);
					} else {
						projectile.FinalizeAll();
					}
				}
			}

			impacts = realImpacts;
		}

		/// <summary>
		/// Frames left in the round.
		/// </summary>
		public int RemainingRoundTime ()
		{
			return roundDuration - time;
		}

		private void FinishRound (int winnerIndex, ResultIconViewType type)
		{
			bool fightFinished = false;
			// Outside scroller mode a winner gains a victory, and two victories end the fight
			// whatever roundCount is. In scroller mode the fight ends when team 1 wins.
			if (!scrollerMode) {
				if (winnerIndex != -1) {
					teams [winnerIndex].Victories++;

					if (teams [winnerIndex].Victories >= 2) {
						fightFinished = true;
					}
				}
			} else {
				if (winnerIndex == 1) {
					fightFinished = true;
				}
			}

			// Reaching roundCount always ends the fight. With roundCount 3 and wins at 1-1, round
			// 3 finishes it even as a draw.
			if (round == roundCount) {
				fightFinished = true;
			}

			state = fightFinished ? FightState.Finished : FightState.None;

			if (OnRoundFinished != null) {
				OnRoundFinished (fightFinished, winnerIndex, type);
			}

			for (int i = 0; i < teams.Length; i++) {
				for (int j = 0; j < teams[i].Fighters.Length; j++) {
					Fighter fighter = teams[i].Fighters[j];
					// Fighters caught in the middle of a special lose their special points.
					if(fighter.CurrentTactic != null && fighter.CurrentTactic.Special) {
						fighter.ResetSpecialPoints();
					}
				}
			}

			Audio.AudioManager.TriggerAudioEvent ("fightRoundComplete", round.ToString ());
		}

		/// <summary>
		/// After this, Update only logs.
		/// </summary>
		public void ShowResults ()
		{
			state = FightState.Results;
		}

		#endregion Round Handlers

		#region Misc Methods

		private void DisableBots ()
		{
			foreach (Bot bot in bots)
				bot.Disable ();
		}

		private void EnableBots ()
		{
			foreach (Bot bot in bots)
				bot.Enable ();
		}

		/// <summary>
		/// Compares the projectile's virtual volume with the other projectiles' virtual copies and
		/// with every fighter's virtual copy, the owner's included.
		/// </summary>
		public bool VirtualProjectileColliding (Projectile projectile)
		{
			Cylinder projectileVolume = projectile.virtualProjectile.GetVolume ();

			for (int i = 0; i < impacts.Count; i++) {
				if (impacts [i] is Projectile) {
					Projectile p = impacts [i] as Projectile;
					if (impacts [i] != projectile && projectileVolume.Intersects (p.virtualProjectile.GetVolume ())) {
						return true;
					}
				}
			}

			for (int i = 0; i < teams.Length; i++) {
				for (int j = 0; j < teams[i].Fighters.Length; j++) {
					Fighter fighter = teams [i].Fighters [j];

					if (fighter.virtualFighter.GetVolume ().Intersects (projectileVolume)) {
						return true;
					}
				}
			}

			return false;
		}

		/// <summary>
		/// Checks every other fighter, teammates included; doppelganger copies are not checked.
		/// </summary>
		public bool VirtualFighterColliding (Fighter fighter)
		{
			Cylinder fighterVolume = fighter.virtualFighter.GetVolume ();

			for (int i = 0; i < teams.Length; i++) {
				for (int j = 0; j < teams[i].Fighters.Length; j++) {
					Fighter otherFighter = teams [i].Fighters [j];

					if (otherFighter != fighter && otherFighter.virtualFighter.GetVolume ().Intersects (fighterVolume)) {
						return true;
					}
				}
			}

			return false;
		}

		#endregion Misc Methods

	}
}
