using UnityEngine;
using UnityEngine.UI;

namespace Pellabex.Quaneno
{
    /// <summary>
    /// Base state for each section of the Trianing Centre scene
    /// </summary>
    public class TrainingBaseState : MonoBehaviour
    {
        protected CapsuleData capsuleData;

        public TrainingBaseState()
        {

        }

        /// <summary>
        /// Show the related UI for this state depending on section of menu clicked
        /// </summary>
        /// <param name="capsuleData">Incoming capsule data</param>
        public virtual void Activate(CapsuleData capsuleData)
        {
            // Stored before activation so OnEnable handlers on this object already see the new
            // data.
            this.capsuleData = capsuleData;
            gameObject.SetActive(true);
        }

        /// <summary>
        /// Hide State when navigating away
        /// </summary>
        public void Hide()
        {
            // Keeps the last capsule data; the next Activate replaces it.
            gameObject.SetActive(false);
        }
    }
}
