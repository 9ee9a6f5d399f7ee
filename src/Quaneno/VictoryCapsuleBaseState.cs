/*
 * Base for capsule state views: Activate stores the user for subclasses and shows the object; Hide
 * deactivates it.
 */
using UnityEngine;

namespace Pellabex.Quaneno
{
    public class VictoryCapsuleBaseState : MonoBehaviour
    {
        protected User user;

        public virtual void Activate(User user)
        {
            this.user = user;
            gameObject.SetActive(true);
        }

        public void Hide()
        {
            gameObject.SetActive(false);
        }
    }
}
