/*
 * Mirrors a simulation projectile onto a pooled game object. Initialize stores the projectile,
 * subscribes to its destruction so the object goes back to FightEffectPoolManager, and places it
 * at once. After that, Update copies position and heading every frame until
 * ResetForFightEffectPool clears the state, and Update returns early until the object is
 * initialised again.
 */
using Pellabex.Quaneno.Enjin;
using UnityEngine;

namespace Pellabex.Quaneno
{
    public class ProjectileView : MonoBehaviour, IVfxPooledObject
    {
        protected Projectile projectile;
        protected Vector3 targetPosition;
        protected bool initialised;

        public virtual void Initialize(Projectile projectile)
        {
            this.projectile = projectile;
            this.projectile.OnDestroyed += Projectile_OnDestroyed;

            initialised = true;

            UpdateGameObject();
            // Calling Update here positions the object before its first frame instead of leaving
            // it at its pooled position.
            Update();
        }

        protected virtual void Projectile_OnDestroyed()
        {
            FightEffectPoolManager.Release(gameObject);
        }

        protected virtual void UpdateGameObject()
        {
            if (!initialised)
            {
                return;
            }

            // Predictive projectiles are drawn at their virtual projectile's position rather than
            // their own.
            if (projectile.IsPredictive())
            {
                Point3D predictedPosition = projectile.virtualProjectile.position;
                // Engine coordinates are divided by 100 for Unity units, so (250, 0, -100) becomes
                // (2.5, 0, -1).
                targetPosition = new Vector3(predictedPosition.x / 100.0f, predictedPosition.y / 100.0f, predictedPosition.z / 100.0f);
            }
            else
            {
                targetPosition = new Vector3(projectile.Position.x / 100.0f, projectile.Position.y / 100.0f, projectile.Position.z / 100.0f);
            }
        }

        protected virtual void Update()
        {
            if (!initialised)
            {
                return;
            }

            UpdateGameObject();

            // The rotation is cleared first, then set from the angle in radians converted to
            // degrees plus 180 about Y, so an angle of 0 gives a 180 degree turn.
            gameObject.transform.localRotation = new Quaternion();
            gameObject.transform.Rotate(0, projectile.angle * 180.0f / Mathf.PI + 180, 0);

            gameObject.transform.localPosition = targetPosition;
        }

        public virtual void ResetForFightEffectPool()
        {
            projectile = null;
            targetPosition = Vector3.zero;
            initialised = false;
        }
    }
}
