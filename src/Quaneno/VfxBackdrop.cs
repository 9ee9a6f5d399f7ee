/*
 * Keeps an object filling the camera's view at a chosen depth, in edit mode as well as in play.
 * Each LateUpdate it scales the object to the frustum's width and height at that depth, turns it
 * to the camera's axes, and places it on the center view ray.
 */
using UnityEngine;

namespace Pellabex.Quaneno
{
    [ExecuteInEditMode]
    public class VfxBackdrop : MonoBehaviour
    {
        [SerializeField] private Camera targetCamera;
        [SerializeField] private float distance;
        [SerializeField] private bool setToMaxDistance;
        [SerializeField] private bool scaleToAspect;

        private void LateUpdate()
        {
            var cam = targetCamera != null ? targetCamera : Camera.main;
            if (cam == null) return;

            // With setToMaxDistance, the depth sits just inside the far plane. For example, a far
            // plane of 1500 gives 1500 - 10 = 1490.
            var dist = setToMaxDistance ? cam.farClipPlane - cam.farClipPlane / 150f : distance;
            var h = 2.0F * dist * Mathf.Tan(cam.fieldOfView * 0.5f * Mathf.Deg2Rad);
            var w = h * cam.aspect;

            // Without scaleToAspect, the height equals the width, so the square covers the whole
            // view.
            transform.localScale = new Vector3(w, scaleToAspect ? h : w, 1f);
            transform.LookAt(
                transform.position + (cam.transform.rotation * Vector3.forward),
                cam.transform.rotation * Vector3.up);

            // The ray starts on the near plane, so subtracting nearClipPlane puts the object at
            // dist from the camera along the view center.
            var targetDist = dist - cam.nearClipPlane;
            var ray = cam.ViewportPointToRay(new Vector3(0.5f, 0.5f, 1));
            var dir = ray.direction;
            dir.Scale(new Vector3(targetDist, targetDist, targetDist));
            var pos = ray.origin + dir;
            transform.position = pos;
        }
    }
}
