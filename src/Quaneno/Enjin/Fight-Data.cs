/*
 * Declares the event signatures the fight raises, the per-fight round settings, the frame counts
 * that time its pauses, and read-only properties over fight state. Initialize in the other part of
 * the class fills the settings once per call. The impact, timeout and round-end logic then reads
 * them, and the properties expose fields declared in that part.
 */
using UnityEngine;
using Pellabex.DLS;

namespace Pellabex.Quaneno.Enjin
{
	public partial class Fight
	{
		#region Events

		// Fight Events

		public delegate void RoundFinishedEventHandler (bool fightFinished, int winnerIndex, ResultIconViewType type);

		public delegate void RoundStartedEventHandler ();

		// Impact Events

		public delegate void ImpactAddedEventHandler (Impact impact, MortarBot mortarBot);

		public delegate void ImpactBlockEventHandler (Impact impact, Point3D point);

		public delegate void ImpactHitEventHandler (Impact impact, Point3D point);

		/// <summary>
		/// damage is the final value after multipliers, equipment modifiers and block reduction
		/// have been applied.
		/// </summary>
		public delegate void ImpactReceivedEventHandler (Fighter fighter, Impact impact, int damage, bool blocked);

		public delegate void ImpactRemovedEventHandler (Impact impact);

		// Bot Events

		public delegate void BotAddedEventHandler (Bot bot);

		public delegate void BotRemovedEventHandler (Bot bot);

		// Projectile Events

		public delegate void ProjectileAnihilationEventHandler (Point3D point);

		// Mortar Events

		public delegate void MortarExplodeEventHandler (Mortar mortar);

		// Grenade Events

		public delegate void GrenadeExplodeEventHandler (Grenade grenade);

		public delegate void GrenadeArmedEventHandler (Grenade grenade);

		// Doppelganger Events

		public delegate void DoppelgangerActivatedEventHandler (Fighter fighter);

		// Sound events

		public delegate void SoundEventHandler (Fighter fighter, string eventName);

		// cutscene events

		public delegate void CutsceneTriggeredEventHandler (Fighter fighter, string cutsceneId);

		public delegate void CutsceneFinishedEventHandler ();

		// vfx events

		public delegate void VfxTriggeredEventHandler (Fighter fighter, MoveEventVfx vfx);

		// fighter-hit-ground events

		public delegate void FighterHitGroundEventHandler (Fighter fighter);

        public delegate void FighterDeadEventHandler(Fighter fighter);
        
        // dead fighters events

        public delegate void EndKnockoutPauseEventHandler ();

        /// <summary>
        /// The grab handler raises this with the grabbing fighter as master and the grabbed
        /// opponent as slave.
        /// </summary>
        public delegate void SynchronizeAnimationsEventHandler (Fighter master, Fighter slave);
        
        public delegate void FightersConfrontEventHandler (Fighter fighterA, Fighter fighterB);
        #endregion

        #region Fields

        // round settings

        private int attackerImpactFreeze;
		private int defenderImpactFreeze;
		private int blockDamagePercent;
		/// <summary>
		/// Added to the grab move's own distance, so a move distance of 50 with a threshold of 10
		/// grabs at any attack distance below 60.
		/// </summary>
		private float grabDistanceThreshold;
        /// <summary>
        /// When the round number reaches this value the fight ends, whatever the victory counts
        /// are.
        /// </summary>
        private int roundCount;
		private int roundDuration;

		// constants

		private const int PAUSE_TIME = 15;
		/// <summary>
		/// Frames of slow motion at 0.2 time scale that follow a knockout pause.
		/// </summary>
		private const int SLOW_DOWN_TIME = 150;
		/// <summary>
		/// Shared length in frames of both the knockout pause and the timeout pause.
		/// </summary>
		private const int KNOCKOUT_PAUSE_TIME = 120;

		#endregion

		#region Public Properties

		public Team[] Teams {
			get { return teams; }
		}

		public FightState State {
			get { return state; }
		}

		public int Round {
			get { return round; }
		}

        public bool TimerEnabled {
            get { return timerEnabled; }
        }

        public bool SpecialsEnabled {
            get { return specialsEnabled; }
        }

        /// <summary>
        /// True from a cutscene trigger until DestroyCutscene clears the fighter.
        /// </summary>
        public bool CutsceneActive {
			get { return cutsceneFighter != null; }
		}

		public bool IsInPredictiveMode {
			get { return predictiveMode; }
		}

		/// <summary>
		/// Reports only the open-ended pause set by Pause or PauseEngine; short impact pauses after
		/// hits do not show here.
		/// </summary>
		public bool IsPaused {
			get { return undefinedPause; }
		}

		/// <summary>
		/// Counts every Update call since Initialize. It is not the round timer, which
		/// RemainingRoundTime reports.
		/// </summary>
		public int CurrentTime {
			get { return frame; }
		}

        #endregion
	}
}
