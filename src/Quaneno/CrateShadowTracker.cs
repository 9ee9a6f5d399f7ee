/*
 * Each frame, in the editor as well, places this object under its sibling "multicrate:main 1" at
 * zero height.
 */
using UnityEngine;

namespace Pellabex.Quaneno
{
    [ExecuteInEditMode]
    public class CrateShadowTracker : MonoBehaviour
    {
        void Update()
        {
            Transform parentCrate = transform.parent.Find("multicrate:main 1");

            if(parentCrate != null)
            {
                transform.position = new Vector3(parentCrate.position.x, 0.0f, parentCrate.position.z);
                // Local y ends at zero, overriding the world-space zero above.
                transform.localPosition = new Vector3(transform.localPosition.x, 0.0f, transform.localPosition.z);
            }
        }
    }
}
