using UnityEngine;

namespace Pellabex.Quaneno
{
    /// <summary>
    ///     Base Class for all different capsules display states
    /// </summary>
    public class CapsuleStateBase : MonoBehaviour
    {
        protected CapsuleData capsuleData;

        /// <summary>
        ///     Activate this state and assign capsuleData information
        /// </summary>
        public virtual void Activate(CapsuleData capsuleData)
        {
            // Stored before activation so anything Unity runs on enable already sees the new data.
            this.capsuleData = capsuleData;
            gameObject.SetActive(true);
        }

        /// <summary>
        /// Leaves capsuleData in place.
        /// </summary>
        public void Hide()
        {
            gameObject.SetActive(false);
        }
    }
}
