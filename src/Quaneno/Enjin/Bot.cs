/*
 * A helper unit tied to a fighter. It holds health, a position, an enabled flag and a destroyed
 * event. The base update eases the bot toward the top of the fighter, while subclasses can use
 * UpdatePositionWithGravity instead.
 */
using System;
using Pellabex.Utils;

namespace Pellabex.Quaneno.Enjin
{
	public class Bot
	{
		public delegate void DestroyedEventHandler(Bot bot);

		public event DestroyedEventHandler OnDestroyed;

		public Point3D Position;
		public string Type;
		protected Fighter fighter;
		protected bool enabled;
		private int health;
        protected Point2D speed;
		private float phase;
		private float amplitude;
        private float targetX;
        private float targetZ;

        public int Health
        {
            get { return health; }
        }

		public Bot(Fighter fighter, int health, string type, Point2D speed)
		{
			Type = type;
			this.health = health;
			this.fighter = fighter;
			enabled = true;

            this.speed = speed;

			phase = 0.0f;
			amplitude = 10.0f;
			Cylinder v = fighter.GetVolume();

			// The bot starts at the top of the fighter's cylinder volume: the origin raised by its
			// height.
			Position = v.origin + new Point3D(0.0f, v.height, 0.0f);
		}

        public void SetTargetPosition(float x, float z)
        {
            targetX = x;
            targetZ = z;
        }

		/// <summary>
		/// The enabled flag is not checked here, so subclasses check it before calling this.
		/// </summary>
		public virtual void UpdateAll(Fight fight, bool inactive)
		{
			UpdatePositionTrackFighter();
		}

		/// <summary>
		/// Health is clamped at 0, which Dead treats as dead. This method does not raise
		/// OnDestroyed; only Destroy does.
		/// </summary>
		public void DoDamage(int damage)
		{
			health -= damage;

			//if dead remove from fight
			if (health < 0)
			{
				health = 0;
			}
		}

		public bool Dead
		{
			get { return health <= 0; }
		}

		public void Destroy()
		{
			if (OnDestroyed != null)
			{
				OnDestroyed(this);
			}
		}

		public void Disable()
		{
			enabled = false;
		}

        public void Enable()
        {
            enabled = true;
        }

        /// <summary>
        /// Each call pulls speed.y down by 50 while the bot is airborne and moves x and z a tenth
        /// of the remaining way to the target. Example: target z 200 from 0 gives 20, then 38.
        /// Height falls by speed.y/100 and is clamped at the ground.
        /// </summary>
        protected void UpdatePositionWithGravity()
        {
            // constant gravity while in the air.
            if (this.Position.y > 0.0f)
            {
                this.speed.y += -50.0f;
            }
            
            this.Position.x += (this.targetX - this.Position.x) / 10.0f;
            this.Position.z += (this.targetZ - this.Position.z) / 10.0f;
            
            this.Position.y += this.speed.y / 100.0f;
            
            if (this.Position.y < 0.0f)
            {
                this.speed.y = 0.0f;
                this.Position.y = 0.0f;
            }
        }

		protected void UpdatePositionTrackFighter()
		{
			phase += 0.05f;
			if (phase > 360.0f)
			{
				phase -= 360.0f;
			}

			Cylinder v = fighter.GetVolume();
			Point3D origin = v.origin + new Point3D(0.0f, v.height, 0.0f);
			// Each call moves the bot 5% of the gap toward the top of the fighter. Example: a gap
			// of 100 becomes 95.
			Position = Position + (origin - Position) * 0.05f;
		}

		public Fighter Owner
		{
			get { return fighter; }
		}
	}
}
