/*
 * Shakes the camera by offsetting the final position with Perlin noise whose speed follows how far
 * the camera target moved this frame, and reports itself finished once its duration has passed.
 */
using UnityEngine;

namespace Pellabex.Quaneno {
	public class RumbleModifier : CameraModifier {
		[System.Serializable]
		public class RumbleSettings {
			public float duration = 0.5f;
			public Vector2 movementAmount = new Vector2(1f,1f);
			public float shakeClamp = 1f;
			public float frequencyModifier = 50f;
	    }

	    public RumbleSettings settings;

	    /// <summary>
	    /// Set through ApplyOverrideSettings; null falls back to settings, and Deactivate clears
	    /// it.
	    /// </summary>
	    private RumbleSettings overrideSettings;
		private float position = 0;
		private float shakeTimer = 0;
		
		public override void UpdateAll() {
			var nSettings = overrideSettings ?? settings;
			// Movement above 1 unit is clamped, so the noise advances at most frequencyModifier
			// (50 by default) units per second.
			var frequency = Mathf.Clamp01((cameraData.targetCameraPosition - cameraData.previousCameraPosition).magnitude) * nSettings.frequencyModifier;
			position += frequency * Time.unscaledDeltaTime;
			var repeatSample = Mathf.Repeat(position, 100);
			var shake = new Vector3(
				0.5f - Mathf.PerlinNoise(repeatSample, 1f),
				0.5f - Mathf.PerlinNoise(1f, repeatSample)
				);
		    shake.Scale(nSettings.movementAmount);
		    // Example: noise 0.1 and 0.9 gives (0.4, -0.4); scaled by (1, 1) its length is about
		    // 0.57, under the clamp of 1.
		    shake = Vector3.ClampMagnitude(shake, nSettings.shakeClamp);
			
		    cameraData.finalCameraPosition = cameraData.targetCameraPosition + shake;
		    shakeTimer += Time.unscaledDeltaTime;

		    // Time is unscaled, so the shake lasts its full duration even while game time is
		    // paused or slowed.
		    if (shakeTimer > nSettings.duration) {
		        NotifiyModifierFinished();
		    }
		}

		public override void Deactivate() {
			base.Deactivate();
			overrideSettings = null;
			shakeTimer = 0f;
		}

		protected override void ApplyOverrideSettings(object overrideSettings) {
			this.overrideSettings = overrideSettings as RumbleSettings;
		}
	}
}
