/*
 * Simulates a copy of a projectile's flight for prediction. It starts from the projectile's
 * position, volume and speed, and each Update moves it unless the fight reports a virtual
 * collision. Reset syncs it again from the real projectile.
 */
namespace Pellabex.Quaneno.Enjin
{
	public class VirtualProjectile
	{
		public Point3D lastPosition;
		public Point3D position;
		public Point3D speed;
		public float gravity;
		private Projectile projectile;
		private Cylinder volume;

		private float growSpeed;

		public VirtualProjectile(Projectile projectile)
		{
			this.projectile = projectile;
			gravity =  projectile.fireEvent == null ? 0 : projectile.fireEvent.gravity;
			volume = projectile.GetVolume();
			growSpeed = projectile.fireEvent != null ? projectile.fireEvent.growSpeed : 0;

			Reset();
		}

		public Cylinder GetVolume()
		{
			return volume;
		}

		public void Reset()
		{
			lastPosition = new Point3D(projectile.Position.x, projectile.Position.y, projectile.Position.z);
			position = lastPosition;
			volume = projectile.GetVolume();
			speed = projectile.speed;
		}

		public void Update()
		{
			if (projectile.fight != null && !projectile.fight.VirtualProjectileColliding(projectile))
			{
				lastPosition = position;
				
				speed.y += gravity;
				// Gravity changes the vertical speed before the move, and position and volume
				// advance by a hundredth of the speed per update.
				position += speed / 100;
				volume.origin += speed / 100;
				
				// On hitting the ground the volume is kept resting on it and bounces: a speed.y of
				// -50 becomes 10, and a speed.x of 100 becomes 40.
				if (volume.origin.y < volume.height / 2f)
				{
					volume.origin.y = volume.height / 2f;
					position.y = volume.origin.y;
					speed.y = -(speed.y * 20) / 100;
					speed.x = (speed.x * 40) / 100;
					speed.z = (speed.z * 40) / 100;
				}
				
				// A growing projectile widens and lengthens its volume by growSpeed on every
				// update.
				if (growSpeed != 0)
				{
					volume.height += growSpeed;
					volume.radius += growSpeed;
				}
			}
		}
	}
}
