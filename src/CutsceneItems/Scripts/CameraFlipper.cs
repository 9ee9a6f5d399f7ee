/*
 * Each frame, after other updates and also in edit mode, mirrors the object's rotation across the
 * X axis while flip is set.
 */
using UnityEngine;

namespace CutsceneItems.Scripts
{
[ExecuteInEditMode]
public class CameraFlipper : MonoBehaviour {

	public bool flip;
	void LateUpdate () {
		if (!flip)
			return;

		transform.localRotation = transform.rotation;
		transform.localRotation = new Quaternion(transform.localRotation.x * -1f, transform.localRotation.y, transform.localRotation.z, transform.localRotation.w * -1f);
    }
}
}
