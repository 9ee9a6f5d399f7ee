/*
 * Scene-level clock that raises OnOneSecondTick about once per real second and pauses or resumes
 * game time through Time.timeScale; the last instance to wake becomes the static Instance.
 */
using UnityEngine;

namespace Pellabex.Quaneno
{
    public class TimeManager : MonoBehaviour
    {
        public static TimeManager Instance;

        public delegate void OneSecondTickEventHandler();

        public event OneSecondTickEventHandler OnOneSecondTick;

        private float lastOneSecondTickTime;

        private void Awake()
        {
            Instance = this;
            lastOneSecondTickTime = Time.unscaledTime;
        }

        private void Update()
        {
            // Unscaled time keeps ticks running while paused. The mark resets to the current time,
            // so ticks are at least one second apart.
            if (Time.unscaledTime - lastOneSecondTickTime >= 1)
            {
                lastOneSecondTickTime = Time.unscaledTime;

                if (OnOneSecondTick != null)
                {
                    OnOneSecondTick();
                }
            }
        }

        private static float currentTimeScale = 1;

        public static void PauseTime()
        {
            Time.timeScale = 0;
        }

        /// <summary>
        /// currentTimeScale is 1 and nothing in this class changes it, so resuming sets the scale
        /// to 1.
        /// </summary>
        public static void ResumeTime()
        {
            Time.timeScale = currentTimeScale;
        }
    }
}
