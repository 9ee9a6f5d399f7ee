/*
 * Keeps pooled prefab instances grouped first by PooledSystemType and then by prefab path, in
 * stacks that hold every instance ever created for that pair, loaned or not. GetSystem reuses a
 * free instance or instantiates and registers a new one. Release reparents an instance under the
 * manager, deactivates it and marks it free, so it stays in its stack for the next request. Loan
 * state is read from each instance's InUse flag, not from stack membership. ClearGroup disposes a
 * whole type and drops its entries.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Pellabex.Utils
{
    /// <summary>
    /// Manages and dispenses out pooled particle effect prefabs. If no pre-existing particle effect spawns are
    /// available it will automatically instance a new one. You will want to call AddPrepopulatedParticles()
    /// before using.
    /// </summary>
    public class PooledSystemManager : PersistentSingleton<PooledSystemManager>
    {
        /// <summary>
        /// The outer key is the system type and the inner key is the prefab path; AddToPool creates
        /// the inner dictionaries and stacks on demand.
        /// </summary>
        private readonly Dictionary<PooledSystemType, Dictionary<string, PooledSystemGroupStack>> pooledSystemGroups =
            new Dictionary<PooledSystemType, Dictionary<string, PooledSystemGroupStack>>();

        public PooledSystem GetSystem(string path, Transform parent, PooledSystemType pooledSystemType)
        {
            PooledSystem pooledSystem;
            if (pooledSystemGroups.ContainsKey(pooledSystemType) &&
                pooledSystemGroups[pooledSystemType].ContainsKey(path))
            {
                PooledSystemGroupStack pooledSystemGroup = pooledSystemGroups[pooledSystemType][path];
                // Stack enumeration starts from the most recently pushed instance, so the newest
                // free instance for this path is the one reused.
                if (pooledSystemGroup.Count(s => !s.InUse) > 0)
                {
                    pooledSystem = pooledSystemGroup.First(s => !s.InUse);
                    pooledSystem.Reset(parent);
                    return pooledSystem;
                }
            }

            // Reached when the type or path has no group yet or every instance in it is loaned;
            // the new instance joins the pool before it is returned.
            pooledSystem = InstantiatePooledSystem(path, pooledSystemType, parent);
            return pooledSystem;
        }

        public void Release(PooledSystem system)
        {
            DeactiveParticleSystem(system);
        }

        public void ClearGroup(PooledSystemType pooledSystemType)
        {
            if (!pooledSystemGroups.ContainsKey(pooledSystemType)) return;
            Dictionary<string, PooledSystemGroupStack> pools = pooledSystemGroups[pooledSystemType];
            foreach (PooledSystemGroupStack particleGroup in pools.Values)
            {
                foreach (PooledSystem pooledSystem in particleGroup)
                {
                    // Entries that are null or already destroyed are skipped rather than disposed.
                    if (pooledSystem == null || pooledSystem.Equals(null) || pooledSystem.IsDestroyed) continue;
                    pooledSystem.Dispose();
                }

                particleGroup.Clear();
            }

            // Once the key is removed, a later request for this type rebuilds its groups, and
            // AddPrepopulatedParticles will run for it again.
            pooledSystemGroups.Remove(pooledSystemType);
        }

        private PooledSystem InstantiatePooledSystem(string path, PooledSystemType pooledSystemType, Transform parent)
        {
            PooledSystem pooledSystem = GameObjectUtils.InstantiatePrefab<PooledSystem>(path, path, parent);
            // Init must come before AddToPool, which reads Path and PooledSystemType from the
            // instance to choose its group.
            pooledSystem.Init(path, pooledSystemType);
            AddToPool(pooledSystem);
            return pooledSystem;
        }

        private void AddToPool(PooledSystem pooledSystem)
        {
            PooledSystemType pooledSystemType = pooledSystem.PooledSystemType;

            if (!pooledSystemGroups.ContainsKey(pooledSystemType))
            {
                AddPoolGroup(pooledSystemType);
            }

            Dictionary<string, PooledSystemGroupStack> poolDict = pooledSystemGroups[pooledSystemType];
            var path = pooledSystem.Path;
            
            if (!poolDict.ContainsKey(path))
            {
                AddStackToPoolGroup(poolDict, path, pooledSystemType);
            }

            PooledSystemGroupStack group = poolDict[path];
            group.Push(pooledSystem);
        }

        private static void AddStackToPoolGroup(Dictionary<string, PooledSystemGroupStack> poolDict, string path,
            PooledSystemType pooledSystemType)
        {
            poolDict.Add(path, new PooledSystemGroupStack(pooledSystemType));
        }

        private void AddPoolGroup(PooledSystemType pooledSystemType)
        {
            pooledSystemGroups.Add(pooledSystemType, new Dictionary<string, PooledSystemGroupStack>());
        }

        private void DeactiveParticleSystem(PooledSystem pooledSystem)
        {
            pooledSystem.SetParentAndResetLocalTransform(transform);
            pooledSystem.Deactivate();
            pooledSystem.Release();
        }

        public void AddPrepopulatedParticles(PrepopulatedPooledGroup group)
        {
            // Does nothing if any group for this type already exists, including one created by an
            // earlier GetSystem. Each listed path, duplicates included, gets one instance that is
            // released at once so it starts out free.
            if (pooledSystemGroups.ContainsKey(group.pooledSystemType)) return;
            foreach (string systemPrefabPath in group.systemPrefabPaths)
            {
                PooledSystem pooledSystem =
                    InstantiatePooledSystem(systemPrefabPath, @group.pooledSystemType, transform);
                Release(pooledSystem);
            }
        }

        public void ReleaseAllLoaned()
        {
            foreach (PooledSystemType type in pooledSystemGroups.Keys)
            {
                Dictionary<string, PooledSystemGroupStack> pools = pooledSystemGroups[type];
                foreach (PooledSystemGroupStack group in pools.Values)
                {
                    // Visits every type and path group and releases each instance whose InUse flag
                    // is set, using the same steps as Release.
                    foreach (PooledSystem pooledSystem in group.Where(pooledSystem => pooledSystem.InUse))
                    {
                        Release(pooledSystem);
                    }
                }
            }
        }
    }
}
