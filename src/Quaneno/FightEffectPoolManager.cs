#define USE_EFFECT_POOL

using System.Collections.Generic;
using Pellabex.Utils;
using UnityEngine;

namespace Pellabex.Quaneno
{
    public class FightEffectPoolManager
    {
        public const string FIGHTER_DAMAGE_ID = "fighterdamage";
        public const string MORTAR_BOT_ID = "mortar_bot";
        public const string HEAL_BOT_ID = "heal_bot";
        public const string COMBAT_BLOCK_ID = "combatblock";
        public const string COMBAT_HIT_ID = "combathit";
        public const string SCARECROW_HIT_ID = "scarecrowhit";
        public const string EXPLOSION_ID = "explosion";
        public const string FIREBALL_ID = "fireball";
        public const string MOVING_FIREBALL_ID = "moving_fireball";
        public const string GRENADE_ID = "grenade";
        public const string MOVING_GRENADE_ID = "moving_grenade";
        public const string FIREBALL_SPECIAL_ID = "fireballspecial";
        public const string MOVING_FIREBALL_SPECIAL_ID = "moving_fireballspecial";
        public const string LASER_ID = "laser";
        public const string MOVING_LASER_ID = "moving_laser";
        public const string MORTAR_TARGET_ID = "mortartarget";
        public const string PROJECTILE_HIT_ID = "projectilehit";
        public const string STUN_STARS_ID = "stunstars";
        public const string DUST_VFX = "dust_vfx";
        public const string DUST_CIRCLE_VFX = "dust_circle_vfx";
        public const string DOUBLE_PRAXIS_VFX = "double_praxis_vfx";
        public const string SLIDE_SPARK_VFX = "slide_spark_vfx";
        public const string SWIRLY_SWISH_VFX = "swirly_swish_vfx";
        public const string DOUBLE_PRAXIS_EXPLOSION_VFX = "double_praxis_explosion_vfx";
        public const string SINGLE_PRAXIS_EXPLOSION_VFX = "single_praxis_explosion_vfx";
        public const string TELEPORT_BUILD_UP_VFX = "teleport_build_up_vfx";
    				public const string HIT_SWOOSH_VFX = "swoosh";
                    public const string HIT_SWOOSH_2_VFX = "swoosh_2";
        public const string REFLECT_SHIELD_VFX = "reflect_shield_vfx";
        public const string PULSE = "pulse";
        public const string ELECTRIFY_VFX = "electrify_vfx";
        public const string HEAL_BEAM_VFX = "heal_beam_vfx";
        public const string RESULT_VFX = "result_vfx";
        public const string PUNCH_TRAIL_VFX = "punch_trail_vfx";
        public const string DEATH_EXPLOSION_VFX = "death_explosion_vfx";
        
        private static Dictionary<string, GameObject> gameObjectMap = new Dictionary<string, GameObject>();
        private static Dictionary<string, Queue<GameObject>> instances = new Dictionary<string, Queue<GameObject>>();
        private static List<GameObject> leasedObjects = new List<GameObject>();
        private static GameObject effectPool;

        public static void Init()
        {
#if (USE_EFFECT_POOL)
            effectPool = new GameObject("EffectPool");

            Add(FIGHTER_DAMAGE_ID, "Prefabs/Fight/FighterDamage", 5);
            Add(MORTAR_BOT_ID, "Prefabs/Fight/MortarBot", 2);
            Add(HEAL_BOT_ID, "Prefabs/Fight/HealBot", 2);
            Add(COMBAT_BLOCK_ID, "Prefabs/Fight/BlockEffect", 5);
            Add(COMBAT_HIT_ID, "Prefabs/Fight/CombatHit", 5);
            Add(EXPLOSION_ID, "Prefabs/Fight/Explosion", 2);
            Add(FIREBALL_ID, "Prefabs/Fight/FireballVfx", 2);
            Add(MOVING_FIREBALL_ID, "Prefabs/Fight/FireballVfx", 2);
            Add(GRENADE_ID, "Prefabs/Fight/Grenade", 4);
            Add(MOVING_GRENADE_ID, "Prefabs/Fight/Grenade", 4);
            Add(FIREBALL_SPECIAL_ID, "Prefabs/Fight/StaticFireball", 1);
            Add(MOVING_FIREBALL_SPECIAL_ID, "Prefabs/Fight/MovingFireball", 1);
            Add(LASER_ID, "Prefabs/Fight/Laser", 2);
            Add(MOVING_LASER_ID, "Prefabs/Fight/Laser", 2);
            Add(MORTAR_TARGET_ID, "Prefabs/Fight/MortarTarget", 2);
            Add(PROJECTILE_HIT_ID, "Prefabs/Fight/ProjectileHitFastDissipate", 2);
            Add(STUN_STARS_ID, "Prefabs/Fight/StunStars", 2); 
            Add(DUST_VFX, "Prefabs/Fight/DustVfx", 2); 
            Add(DUST_CIRCLE_VFX, "Prefabs/Fight/DustCircleVfx", 2); 
            Add(DOUBLE_PRAXIS_VFX, "Prefabs/Fight/DoubleGroundPraxisVfx", 1); 
            Add(SLIDE_SPARK_VFX, "Prefabs/Fight/SlideSparkVfx", 1); 
            Add(SWIRLY_SWISH_VFX, "Prefabs/Fight/SwirlySwishVfx", 1); 
            Add(DOUBLE_PRAXIS_EXPLOSION_VFX, "Prefabs/Fight/DoublePraxisExplosionVfx", 1); 
            Add(SINGLE_PRAXIS_EXPLOSION_VFX, "Prefabs/Fight/SinglePraxisExplosionVfx", 1); 
            Add(TELEPORT_BUILD_UP_VFX, "Prefabs/Fight/VfxSmokeBomb", 1); 
						   Add(HIT_SWOOSH_VFX, "Prefabs/Fight/SwooshVfx", 2); 
                           Add(HIT_SWOOSH_2_VFX, "Prefabs/Fight/Swoosh2Vfx", 2); 
            Add(REFLECT_SHIELD_VFX, "Prefabs/Fight/ReflectShieldVfx", 1); 
            Add(PULSE, "Prefabs/Fight/PulseVfx", 1); 
            Add(ELECTRIFY_VFX, "Prefabs/Fight/ElectrifyVfx", 2); 
            Add(HEAL_BEAM_VFX, "Prefabs/Fight/VfxHealBeam", 2); 
            Add(RESULT_VFX, "Prefabs/Fight/ResultIconVfx", 3); 
            Add(PUNCH_TRAIL_VFX, "Prefabs/Fight/PunchTrailVfx", 2); 
            Add(DEATH_EXPLOSION_VFX, "Prefabs/Fight/DeathExplosionVfx", 1); 
            
            // scarecrow is a gameobject that sits in the villagerbar from level 1-4. Destroy and release what isn't used to avoid pool issues cross tutorial and normal play
            if(!Global.TutorialComplete)
                Add(SCARECROW_HIT_ID, "Prefabs/Fight/ScarecrowHitFX", 2);
            
            // Prewarm so that particles are ready to go the first time they are needed. Otherwise you get a jittery effect the first time on the Sharp/Scruffy
            List<GameObject> prewarmObjects = new List<GameObject>();
            foreach (string key in instances.Keys)
            {
                prewarmObjects.Add(FightEffectPoolManager.Get(key));
            }
            
            PersistentSingleton<CoroutineManager>.Instance.DelayCall(
                () =>
                {
                    foreach (GameObject aObject in prewarmObjects)
                    {
                        FightEffectPoolManager.Release(aObject);
                    } 
                }, .1f);
#endif
        }

        public static void Add(string id, string path, int initialInstanceCount)
        {
            id = id.ToLower();
            GameObject aEffect = Resources.Load(path) as GameObject;
            IVfxPooledObject aVfxPooledObject = aEffect.GetComponent<IVfxPooledObject>();
            if (aVfxPooledObject == null)
            {
                Debug.LogError("GameObject: " + id + " does not implement IVfxPooledObject");
            }

            gameObjectMap.Add(id, aEffect);
            if (!instances.ContainsKey(id))
            {
                instances.Add(id, new Queue<GameObject>());
            }

            for (int i = 0; i < initialInstanceCount; i++ )
            {
                GameObject aGameObject = GameObject.Instantiate(aEffect) as GameObject;
                aGameObject.name = id;
                aGameObject.transform.SetParent(effectPool.transform);
                aGameObject.SetActive(false);

                instances[id].Enqueue(aGameObject);
            }
        }

        public static GameObject Get(string id)
        {
            id = id.ToLower();
            if (gameObjectMap.ContainsKey(id) && instances.ContainsKey(id))
            {
                if (instances[id].Count == 0)
                {
                    GameObject aGameObject = GameObject.Instantiate(gameObjectMap[id]) as GameObject;
                    aGameObject.name = id;
                    aGameObject.SetActive(true);
                    leasedObjects.Add(aGameObject);

                    return aGameObject;
                }

                GameObject aLeasedGameObject = instances[id].Dequeue();

                ParticleSystem aParticleSystem = aLeasedGameObject.GetComponent<ParticleSystem>();
                if (aParticleSystem != null)
                {
                    aParticleSystem.Play();
                }

                ParticleSystem[] arrayOfParticleSystems = aLeasedGameObject.GetComponentsInChildren<ParticleSystem>();

                if (arrayOfParticleSystems.Length > 0)
                {
                    foreach (var tempParticleSystem in arrayOfParticleSystems)
                    {
                        tempParticleSystem.Play(true);
                    }
                    
                }
                aLeasedGameObject.SetActive(true);
                leasedObjects.Add(aLeasedGameObject);

                return aLeasedGameObject;
            }

			return null;
        }

        public static bool Release(GameObject gameObject)
        {
            string key = gameObject.name;

            if (!gameObjectMap.ContainsKey(key))
            {
                return false;
            }
            
            GameObject aCleanObject = gameObjectMap[key];
            gameObject.transform.SetParent(effectPool.transform);
            gameObject.transform.position = aCleanObject.transform.position;
            gameObject.transform.rotation = aCleanObject.transform.rotation;
            gameObject.transform.localScale = aCleanObject.transform.localScale;

            ParticleSystem aParticleSystem = gameObject.GetComponent<ParticleSystem>();
            if (aParticleSystem != null)
            {
                aParticleSystem.Stop();
                aParticleSystem.Clear();
            }

            ParticleSystem[] arrayOfParticleSystems = gameObject.GetComponentsInChildren<ParticleSystem>();

            if (arrayOfParticleSystems.Length > 0)
            {
                foreach (var tempParticleSystem in arrayOfParticleSystems)
                {
                    tempParticleSystem.Stop();
                    tempParticleSystem.Clear();
                }
            }


IVfxPooledObject aVfxPooledObject = gameObject.GetComponent<IVfxPooledObject>();
if (aVfxPooledObject == null)
{
    Debug.LogError("GameObject: " + key + " does not implement IVfxPooledObject");
}
else
{
    aVfxPooledObject.ResetForFightEffectPool();
}

            gameObject.SetActive(false);

            if (instances.ContainsKey(key))
            {
                instances[key].Enqueue(gameObject);
            }

            if (leasedObjects.Contains(gameObject))
            {
                leasedObjects.Remove(gameObject);
            }

            return true;
        }

        public static void ReleaseAll()
        {
            //loop through backwards so that we never go out of bounds when removing from the list
            //and we make sure to process all objects
            for (int i = leasedObjects.Count - 1; i >= 0; i--)
            {
                if (leasedObjects[i] != null)
                {
                    Release(leasedObjects[i]);
                }
            }

            leasedObjects.Clear();
        }
    }
}
