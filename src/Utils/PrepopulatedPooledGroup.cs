using System;
using System.Collections.Generic;

namespace Pellabex.Utils
{
    /// <summary>
    /// Collection of particle system assets to prepopulate into the particle pooling system.
    /// </summary>
    public abstract class PrepopulatedPooledGroup
    {
        /// <summary>
        /// Path to the prefab in Unity Essentials.
        /// </summary>
        public readonly List<string> systemPrefabPaths;

        /// <summary>
        /// The pooled system type to be prepopulated.
        /// </summary>
        public readonly PooledSystemType pooledSystemType;

        /// <summary>
        /// Subclasses fill systemPrefabPaths. Only the list reference is readonly; its contents can
        /// still change until AddPrepopulatedParticles reads them.
        /// </summary>
        protected PrepopulatedPooledGroup(PooledSystemType pooledSystemType)
        {
            this.pooledSystemType = pooledSystemType;
            systemPrefabPaths = new List<String>();
        }
    }

}
