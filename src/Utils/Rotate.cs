using UnityEngine;

namespace Pellabex.Utils
{
    /// <summary>
    /// Attach to a game object that needs to rotate!
    /// </summary>
    public class Rotate : MonoBehaviour
    {
        public float xSpeed;
        public float ySpeed;
        public float zSpeed;
        
        private void Update()
        {
            // These are degrees per frame, not per second, so the turning speed changes with frame
            // rate.
            transform.Rotate(xSpeed, ySpeed, zSpeed, Space.Self);
        }
    }
}
