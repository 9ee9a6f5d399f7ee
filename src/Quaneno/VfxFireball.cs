/*
 * Draws a fireball projectile whose material scrolls with the distance travelled and whose tail
 * points back along its motion. After the base Update, it compares the current position with the
 * last one. It widens the tail's shader factors toward their base values while the projectile
 * moves and narrows them toward -1 while it is still. When Projectile_OnDestroyed is called, it
 * releases the object to the pool in a later Update. Awake and the pool reset both hide the tail,
 * collapse the factors and zero the scroll.
 */
using Pellabex.Utils;
using UnityEngine;

namespace Pellabex.Quaneno
{
    [ExecuteInEditMode]
    public class VfxFireball : ProjectileView
    {
        [Range(0, 1)] [SerializeField] private float tailDamping = 0.1f;
        [SerializeField] private float speed;
        [SerializeField] private Material material;
        [SerializeField] private Transform tail;
        [SerializeField] private Vector4 basev1;
        [SerializeField] private Vector4 basev2;

        private Vector3? lastPosition;
        private float offset;
        private Vector4 v1;
        private Vector4 v2;
        private bool destroyProjectile;

        private void Awake()
        {
            ResetFireball();
        }

        public override void ResetForFightEffectPool()
        {
            base.ResetForFightEffectPool();
            ResetFireball();
        }

        private void ResetFireball()
        {
            lastPosition = null;
            if (tail != null) tail.gameObject.SetActive(false);
            v1 = basev1;
            v2 = basev2;
            // A y value of -1 is the collapsed tail width, and it is lerped back toward basev1.y
            // and basev2.y once the tail shows.
            v1.y = -1;
            v2.y = -1;
            material.SetVector(ShaderPropertyIDs._Factor, v1);
            material.SetVector(ShaderPropertyIDs._Factor2, v2);
            destroyProjectile = false;
            offset = 0;
        }

        protected override void Update()
        {
            base.Update();

            // don't update last position if game is in paused mode
            if (Time.timeScale < 0.001f) return;

            // On the first frame just set the last position and disable the tail;
            if (lastPosition == null)
            {
                lastPosition = transform.position;
                if (tail != null) tail.gameObject.SetActive(false);
                return;
            }

            if (tail != null)
            {
                // animate
                var delta = transform.position - lastPosition.Value;
                var distance = delta.magnitude;
                // The texture offset grows one unit for every 2.75 world units travelled. For
                // example, moving 5.5 units scrolls it by 2.
                offset += distance / 2.75f;
                material.SetTextureOffset(ShaderPropertyNames._MainTex, new Vector2(0, -offset));
                material.SetTextureOffset(ShaderPropertyNames._DistortionMap, new Vector2(-offset, 0));

                // damp tail width
                if (tail.gameObject.activeSelf)
                {
                    if (delta.magnitude > 0)
                    {
                        // start tail
                        v1.y = Mathf.Lerp(v1.y, basev1.y, tailDamping);
                        v2.y = Mathf.Lerp(v2.y, basev2.y, tailDamping);
                    }
                    else
                    {
                        // stop tail
                        v1.y = Mathf.Lerp(v1.y, -1, tailDamping);
                        v2.y = Mathf.Lerp(v2.y, -1, tailDamping);
                    }
                    material.SetVector(ShaderPropertyIDs._Factor, v1);
                    material.SetVector(ShaderPropertyIDs._Factor2, v2);
                }

                // This is checked before the distance test, so a destroyed projectile that has
                // stopped moving is still released.
                if (destroyProjectile) FightEffectPoolManager.Release(gameObject);

                // Below 0.001 units the tail keeps its old rotation and lastPosition is not
                // updated, so slow movement accumulates until it passes the threshold.
                if (distance < 0.001f) return;

                // position tail and look backwards
                tail.gameObject.SetActive(true);
                tail.rotation = Quaternion.LookRotation(-delta);
            }
            else
            {
                // Without a tail, the textures scroll with real time since startup rather than
                // with distance.
                material.SetTextureOffset(ShaderPropertyNames._MainTex, new Vector2(0, -Time.realtimeSinceStartup));
                material.SetTextureOffset(ShaderPropertyNames._DistortionMap, new Vector2(-Time.realtimeSinceStartup, 0));

                if (destroyProjectile) FightEffectPoolManager.Release(gameObject);
            }

            // save last position
            lastPosition = transform.position;
        }

        protected override void Projectile_OnDestroyed()
        {
            destroyProjectile = true;
        }
    }
}
