/*
 * Switches an equipment attachment point between its authored pose and a mirrored pose for the
 * other side of a character. The pose from Awake is cached, and a flag makes repeated Mirror or
 * Unmirror calls do nothing. Mirroring applies only when allowMirroring is set.
 */
using UnityEngine;

namespace Pellabex.Quaneno
{
    [ExecuteInEditMode]
    public class EquipmentLocator : MonoBehaviour
    {
        [SerializeField]
        private bool allowMirroring;

        private Quaternion baseRotation;
        private Vector3 baseScale;

        private bool flipped;
        private Quaternion flippedRotation;
        private Vector3 flippedScale;

        private void Awake()
        {
            baseRotation = transform.localRotation;
            baseScale = transform.localScale;

            // Cache flipped values
            Quaternion rot = baseRotation;
            rot.x *= -1f;
            rot.y *= -1f;

            flippedRotation = rot;
            // The mirrored scale is fixed rather than derived from the authored scale, so an
            // authored scale of (2,2,2) becomes (1,1,-1) when mirrored.
            flippedScale = new Vector3(1f, 1f, -1f);
        }

        public void Mirror()
        {
            if (flipped)
            {
                return;
            }

            flipped = true;

            transform.localRotation = flippedRotation;
            transform.localScale = flippedScale;
        }

        public void Unmirror()
        {
            if (!flipped)
            {
                return;
            }

            flipped = false;

            transform.localRotation = baseRotation;
            transform.localScale = baseScale;
        }

        private void OnDrawGizmos()
        {
            Gizmos.color = Color.magenta;
            Gizmos.DrawWireSphere(transform.position, 0.03f);
        }

        public void UpdateTransform(bool mirror)
        {
            // With mirroring disabled, the transform keeps whatever pose it already has.
            if (allowMirroring == false)
            {
                return;
            }

            // The flag is acted on as written: true mirrors and false restores the authored pose.
            if (mirror)
            {
                Mirror();
            }
            else
            {
                Unmirror();
            }
        }
    }
}
