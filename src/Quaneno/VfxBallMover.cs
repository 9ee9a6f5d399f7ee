/*
 * Loops a motion on a target transform. It starts at startPosition with no rotation, moves and
 * spins at constant velocities in local space, and snaps back to the start once more than lifetime
 * seconds have passed. With reverse set, the start position and both velocities are negated, so
 * the loop runs mirrored through the origin.
 */
using UnityEngine;

namespace Pellabex.Quaneno
{
    public class VfxBallMover : MonoBehaviour
    {
        [SerializeField] private Transform targetTransform;
        [SerializeField] private Vector3 startPosition;
        [SerializeField] private float lifetime;
        [SerializeField] private Vector3 velocity;
        [SerializeField] private Vector3 angularVelocity;
        [SerializeField] private bool reverse;
        private float duration;

        private void Start()
        {
            duration = 0;
            if (reverse)
            {
                targetTransform.rotation = Quaternion.identity;
                targetTransform.position = -startPosition;
            }
            else
            {
                targetTransform.rotation = Quaternion.identity;
                targetTransform.position = startPosition;
            }
        }

        private void Update()
        {
            if (reverse)
            {
                targetTransform.Translate(-velocity * Time.deltaTime);
                targetTransform.Rotate(-angularVelocity * Time.deltaTime);
                // Duration is tested before it grows, so the reset comes on the frame after
                // duration passes lifetime. For example, with lifetime 1 and 0.3 s frames, the
                // reset happens on the fifth frame, when duration is 1.2, after that frame's move.
                if (duration > lifetime)
                {
                    targetTransform.rotation = Quaternion.identity;
                    targetTransform.position = -startPosition;
                    duration = 0;
                }
            }
            else
            {
                targetTransform.Translate(velocity * Time.deltaTime);
                targetTransform.Rotate(angularVelocity * Time.deltaTime);
                if (duration > lifetime)
                {
                    targetTransform.rotation = Quaternion.identity;
                    targetTransform.position = startPosition;
                    duration = 0;
                }
            }

            duration += Time.deltaTime;
        }
    }
}
