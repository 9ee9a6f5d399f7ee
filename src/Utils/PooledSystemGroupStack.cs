using System.Collections.Generic;

namespace Pellabex.Utils
{
    /// <summary>
    /// A stack of pooled system objects.
    /// </summary>
    public class PooledSystemGroupStack : Stack<PooledSystem>
    {
        /// <summary>
        /// The type of pooled systems instanced by this stack
        /// </summary>
        public PooledSystemType PooledSystemType { get; private set; }

        /// <summary>
        /// Every system in one stack shares this type and one prefab path. The manager files stacks
        /// by path under their type.
        /// </summary>
        public PooledSystemGroupStack(PooledSystemType pooledSystemType)
        {
            PooledSystemType = pooledSystemType;
        }
    }
}
