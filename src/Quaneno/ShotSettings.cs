/*
 * Serializable per-shot tuning: an id and entry conditions, look-at padding, field-of-view bounds,
 * damping factors, initial framing values and offsets, with Range attributes bounding inspector
 * editing.
 */
namespace Pellabex.Quaneno
{
	using UnityEngine;

	/// <summary>
	/// ICameraShot settings.
	/// </summary>
	[System.Serializable]
	public class ShotSettings
	{
		/// <summary>
		/// Matched by string, e.g. SpecialCamera picks the shots with ids "DefaultShot" and
		/// "ZoomShot".
		/// </summary>
		public string id;

		// Entering and exiting.
		public ShotType shotType;
		public float distanceThreshold;
		public string[] moveIds;

		// Modifiers.
		public Modifier modifier;

		// LookAt target.
		public bool adjustLookAt;

		public float paddingWidth;

		public float paddingHeight;

		// Field of view.
		public bool adjustFieldOfView;

		[Range(1, 179)]
		public float minFieldOfView;

		[Range(1, 179)]
		public float maxFieldOfView;

		// Damping.
		[Range(0.00001f, 1.0f)]
		public float positionDamping = 0.5f;

		[Range(0.00001f, 1.0f)]
		public float lookAtDamping = 0.3f;

		[Range(0.00001f, 1.0f)]
		public float fieldOfViewDamping = 0.3f;

		// Initial calculations.
		[Range(0, 179)]
		public float fieldOfView = 25.0f;

		[Range(-20, 20)]
		public float targetToCameraDistance = -4.97f;

		/// <summary>
		/// Radians, as the range runs from 0 to 2π.
		/// </summary>
		[Range(0, 2 * Mathf.PI)]
		public float baseRotationAngle = 0.3f;

		// Offsets
		public Vector3 targetLookAtPositionOffset = new Vector3(0, 1.0f, 0);
		public Vector3 targetCameraPositionOffset = new Vector3(0, 1.65f, 0);
	}
}
