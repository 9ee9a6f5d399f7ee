/*
 * Each frame, even in the editor, copies a transform's local scale x, y and z into every listed
 * camera's near clip, far clip and field of view.
 */
using UnityEngine;

[ExecuteInEditMode]
public class MayaCameraDataApplier : MonoBehaviour
{
	public Camera[] cameras;

	public Transform cameraInfo;

	private void Update()
	{
		foreach (Camera cam in cameras)
		{
			cam.nearClipPlane = cameraInfo.localScale.x;
			cam.farClipPlane = cameraInfo.localScale.y;
			// Field of view never drops below one degree, even if z is zero or negative.
			cam.fieldOfView = Mathf.Max(1f, cameraInfo.localScale.z);
		}
	}
}
