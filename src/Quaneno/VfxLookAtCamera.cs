/*
 * Turns the object each frame, in edit mode too, so it shares the camera's forward and up axes. It
 * uses the assigned camera, or else the main camera.
 */
using UnityEngine;

namespace Pellabex.Quaneno
{
    [ExecuteInEditMode]
    public class VfxLookAtCamera : MonoBehaviour
    {
        [SerializeField] private Camera targetCamera;

        private void Update()
        {
            var cam = targetCamera != null ? targetCamera : Camera.main;
            if (cam == null) return;

            transform.LookAt(transform.position + (cam.transform.rotation * Vector3.forward), cam.transform.rotation * Vector3.up);
        }
    }
}
