/*
 * Wobbles the camera field of view for a fixed time and then reports itself finished. It uses
 * override settings when supplied and the serialized ones otherwise; Deactivate clears the
 * override and the timer.
 */
namespace Pellabex.Quaneno
{
	using UnityEngine;

	public class ShakeModifier : CameraModifier
	{
		[System.Serializable]
		public class ShakeSettings
		{
			[System.NonSerialized]
			public float inputValue;
			public float duration = 0.3f;
			public Vector2 amplitudeLimits = new Vector2(0.0f, 4.0f);
			public float inputMultiplier = 50.0f;

			public float Amplitude
			{
				get
				{
					// Example: input 100 with multiplier 50 gives 2; input 300 gives 6, clamped to
					// the default upper limit 4.
					return Mathf.Clamp(inputValue / inputMultiplier, amplitudeLimits.x, amplitudeLimits.y);
				}
			}
		}

		public ShakeSettings settings;
		private ShakeSettings overrideSettings;

		private float shakeTimer;

		public override void UpdateAll()
		{
			var ss = overrideSettings != null ? overrideSettings : settings;

			// Timer
			shakeTimer += Time.unscaledDeltaTime;

			// Scale mult
			float scaleMult = Mathf.Cos((float)(shakeTimer / ss.duration * System.Math.PI * 2.0)) * -0.5f + 0.5f;

			// Shake
			float s = Mathf.Sin(shakeTimer * 75.0f);
			// scaleMult is a raised cosine that is 0 at the start, 1 at half the duration and 0 at
			// the end. For example, timer 0.15 of 0.3 gives 1.
			float shakeAmount = s * scaleMult * ss.Amplitude;
			cameraData.fieldOfView += shakeAmount;

			// Clear
			if (shakeTimer > ss.duration)
			{
				NotifiyModifierFinished();
			}
		}

		public override void Deactivate()
		{
			base.Deactivate();
			overrideSettings = null;
			shakeTimer = 0f;
		}

		protected override void ApplyOverrideSettings(object overrideSettings)
		{
			// Any object that is not ShakeSettings becomes null here, so the serialized settings
			// apply.
			this.overrideSettings = overrideSettings as ShakeModifier.ShakeSettings;
		}
	}
}
