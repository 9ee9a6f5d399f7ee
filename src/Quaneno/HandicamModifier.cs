/*
 * Camera modifier that shakes the view by offsetting the look-at point with Perlin noise on each
 * update, and reports itself finished after a set duration. Settings passed in as an override
 * replace the serialized ones until Deactivate clears them.
 */
using UnityEngine;


namespace Pellabex.Quaneno {

    public class HandicamModifier : CameraModifier {
        [System.Serializable]
        public class HandicamSettings {
            public float duration = 0.5F;
            public Vector2 movementAmount = new Vector2(1, 1);
            public float shakeClamp = 0.1F;
            public float frequencyModifier = 50.0F;
        }

        public HandicamSettings settings;
        private HandicamSettings overrideSettings = null;

        private float position;
        private float timer;


        public override void UpdateAll() {
            var settings = overrideSettings ?? this.settings;

            position += settings.frequencyModifier * Time.unscaledDeltaTime;
            // PerlinNoise gives values near 0 to 1, so each axis lands near -0.5 to 0.5. Example:
            // noise values 0.2 and 0.9 give (0.3, -0.4); with movementAmount (1, 1), the length
            // 0.5 clamps to 0.1, giving (0.06, -0.08).
            var movement = new Vector3(0.5F - Mathf.PerlinNoise(position, 1), 0.5F - Mathf.PerlinNoise(1.0F, position));

            movement.Scale(settings.movementAmount);
            movement = Vector3.ClampMagnitude(movement, settings.shakeClamp);

            // Looks at an offset point without changing currentLookAtPosition, so offsets do not
            // build up across frames.
            cameraData.LookAt(cameraData.currentLookAtPosition + movement);

            timer += Time.unscaledDeltaTime;
            if(timer > settings.duration)
            {
                NotifiyModifierFinished();
            }
        }
        
        public override void Deactivate()
        {
            base.Deactivate();

            timer = 0.0F;
            position = 0.0F;
            overrideSettings = null;
        }

        protected override void ApplyOverrideSettings(object overrideSettings)
        {
            // A value of another type gives null, and UpdateAll then falls back to the serialized
            // settings.
            this.overrideSettings = overrideSettings as HandicamSettings;
        }
    }
}
