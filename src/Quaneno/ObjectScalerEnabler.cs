/*
 * Runs in edit mode as well as play mode. It deactivates all direct children when any axis of the
 * local scale is at or below tolerance, and reactivates them once every axis is above it.
 */
using UnityEngine;

namespace Pellabex.Quaneno
{
    [ExecuteInEditMode]
    public class ObjectScalerEnabler : MonoBehaviour
    {
        [SerializeField]
        private float tolerance = 0.001f;

        private bool enabled = true;

        void Update()
        {
            if (enabled)
            {
                // A negative scale, such as -1 on a mirrored axis, also counts as at or below
                // tolerance.
                if (transform.localScale.x <= tolerance || transform.localScale.y <= tolerance || transform.localScale.z <= tolerance)
                {
                    Disable();
                }
            }
            // This is a separate check rather than an else. A disable made just above still sees
            // the low scale here, so it cannot be undone in the same frame.
            if (!enabled)
            {
                if (transform.localScale.x > tolerance && transform.localScale.y > tolerance && transform.localScale.z > tolerance)
                {
                    Enable();
                }
            }
        }

        private void Enable()
        {
            foreach (Transform child in transform)
            {
                child.gameObject.SetActive(true);
            }
            enabled = true;
        }

        private void Disable()
        {
            foreach (Transform child in transform)
            {
                child.gameObject.SetActive(false);
            }
            enabled = false;
        }
    }
}
