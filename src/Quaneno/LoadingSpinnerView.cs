/*
 * Spins the attached UI element around its z axis by rotSpeed degrees each frame.
 */
using UnityEngine;

namespace Pellabex.Quaneno
{
    public class LoadingSpinnerView : MonoBehaviour
    {
        [SerializeField] private float rotSpeed = 6;
        private RectTransform spinnerTransform;

        private void Start()
        {
            // Update uses this cached transform, which is set on the first frame.
            spinnerTransform = gameObject.GetComponent<RectTransform>();
        }
        private void Update()
        {
            var rotationTemporary = spinnerTransform.localRotation.eulerAngles;
            // With no frame-time scaling, the default of 6 at 60 frames per second turns 360
            // degrees per second.
            spinnerTransform.localRotation = Quaternion.Euler(rotationTemporary.x, rotationTemporary.y, rotationTemporary.z + rotSpeed);
        }
    }
}
