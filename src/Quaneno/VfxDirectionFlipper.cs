/*
 * Mirrors the target on x when direction is true and restores unit scale otherwise. Any other
 * local scale is overwritten.
 */
using UnityEngine;

namespace Pellabex.Quaneno
{
    public class VfxDirectionFlipper : MonoBehaviour
    {
        [SerializeField] private Transform targetTransform;

        public void Flip(bool direction)
        {
            if (direction)
                targetTransform.localScale = new Vector3(-1, 1, 1);
            else
                targetTransform.localScale = new Vector3(1, 1, 1);
        }
    }
}
