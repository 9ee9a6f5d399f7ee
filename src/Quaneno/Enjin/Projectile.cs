/*
 * Moves a projectile fired by a fighter through the fight, adding the fire event's gravity to its
 * vertical speed each tick, bouncing it off the ground and killing it once it leaves a 2000-unit
 * square. The constructor turns the event's local position and speed into world space through the
 * fighter's transforms. Reflect hands the projectile to the opponent, and FinalizeAll tells
 * subscribers it is gone.
 */
using System;

namespace Pellabex.Quaneno.Enjin {
	public class Projectile: Impact {
		public delegate void DestroyedEventHandler();
		public event DestroyedEventHandler OnDestroyed;
		
		protected Point3D lastPosition;
		protected Point3D position;
		public Point3D speed;
		public MoveEventFire fireEvent;
		int reflectionCount = 0;
		public float angle;
		public Fight fight;
		
		public VirtualProjectile virtualProjectile;

		public Projectile(Fight fight, Fighter fighter, MoveEventFire ev, Tactic tactic, bool special): base(fighter, ev, tactic, special) {
			this.fight = fight;
			fireEvent = ev;
			position = fighter.TransformPoint(new Point3D(ev.position.x, ev.position.y, 0f));
			angle = fighter.Angle;
			lastPosition = position;
			speed = fighter.OrientatePoint(new Point3D(ev.speed));
			virtualProjectile = new VirtualProjectile(this);
		}

		public string FireEventReflectSound {
			get {
				if (fireEvent != null) {
					// Falls back to the default sound when the event leaves its reflect sound
					// empty.
					return fireEvent.reflectSoundEvent != string.Empty? fireEvent.reflectSoundEvent : "SFX_Default_Reflect";
				}
				return "SFX_Default_Reflect";
			}
		}

		public override Cylinder GetVolume() {
			return new Cylinder(position, this.radius, this.height);
		}
		
		public Point3D Position {
			get {
				return position;
			}
		}

		public bool Vertical {
			get {
				return Math.Abs(speed.y) > Math.Abs(speed.x);
			}
		}

		public override void Update() {
			base.Update();

			lastPosition = position;
			
			speed.y += fireEvent.gravity;
			
			// Speed is in hundredths per tick: a speed.x of 300 moves 3 units.
			position = position + speed / 100;
			if(position.y < height / 2) {
				position.y = height / 2;
				// A bounce keeps a fifth of the vertical speed, flipped, and 40% of horizontal:
				// speed.y -50 becomes 10, speed.x 200 becomes 80.
				speed.y = -(speed.y * 20 / 100);
				speed.x = speed.x * 40 / 100;
				speed.z = speed.z * 40 / 100;
			}

			if(position.x < -1000 || position.x > 1000 || position.z < -1000 || position.z > 1000) {
				life = 0;
			}
		}

		public void ResetSpeed() {
			speed.x = 0;
			speed.y = 0;
		}

		public void FinalizeAll() {
			if(OnDestroyed != null) {
				OnDestroyed();
			}
		}
		
		public bool CanReflect() {
			if(this is Pulse) {
				return false;
			}
			return true;
		}

		public virtual void Reflect(Point3D point) {
			position.x = point.x;
			position.z = point.z;
			speed.x = -(speed.x);
			speed.y = -(speed.y);
			speed.z = -(speed.z);
			// The owner switches first, so the multiplier below is the new owner's.
			fighter = fighter.Opponent;
			reflectionCount++;
			damageMultiplier = damageMultiplier * fighter.ReflectMultiplier;
		}

		public bool ApproachingPosition(float pos, int distance) {
			// Motion along z alone counts as stationary here.
			if(speed.x == 0 && speed.y == 0) {
				return false;
			}
			
			// Within range, it counts as approaching when moving horizontally toward pos or
			// falling.
			if(Math.Abs(position.x - pos) < distance) {
				if(speed.x < 0 && position.x > pos) {
					return true;
				}
				if(speed.x > 0 && position.x < pos) {
					return true;
				}
				if(speed.y < 0) {
					return true;
				}
			}
			
			return false;
		}
		
		public bool IsFalling() {
			return speed.y < 0;
		}
		
		public bool IsPredictive() {
			if(fight == null) {
				return false;
			}
			return fight.IsInPredictiveMode;
		}
	}
}
