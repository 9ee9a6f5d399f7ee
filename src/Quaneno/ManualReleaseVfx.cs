/*
 * Marks an effect as poolable when it needs no state reset on reuse.
 */
using UnityEngine;

namespace Pellabex.Quaneno
{
    public class ManualReleaseVfx : MonoBehaviour, IVfxPooledObject
    {
        public void ResetForFightEffectPool()
        {
        }
    }
}
