// Stand-in for UnityEngine's Time (advances a fixed step each frame of the stand-in player loop).
namespace UnityEngine
{
	public static partial class Time
	{
		static float step = 1f / 30f;

		public static float time { get; private set; }
		public static float deltaTime { get; private set; }
		public static float unscaledTime { get; private set; }
		public static float unscaledDeltaTime { get; private set; }
		public static float realtimeSinceStartup { get; private set; }
		public static float timeSinceLevelLoad => time;
		public static float fixedTime => time;
		public static float fixedUnscaledTime => unscaledTime;
		public static float fixedDeltaTime { get; set; } = 0.02f;
		public static float smoothDeltaTime => deltaTime;
		public static float maximumDeltaTime { get; set; } = 0.3333333f;
		public static int frameCount { get; private set; }
		public static float timeScale { get; set; } = 1f;
		/// <summary>
		/// Zero or less gives 1/30 s here; in Unity, zero means real frame times.
		/// </summary>
		public static float captureDeltaTime { get => step; set => step = value > 0f ? value : 1f / 30f; }

		internal static void Advance()
		{
			frameCount++;
			unscaledDeltaTime = step;
			deltaTime = step * timeScale;
			time += deltaTime;
			unscaledTime += step;
			// A fixed step, unlike Unity's wall clock.
			realtimeSinceStartup += step;
		}

		internal static void Reset()
		{
			time = deltaTime = unscaledTime = unscaledDeltaTime = realtimeSinceStartup = 0f;
			frameCount = 0;
			timeScale = 1f;
		}
	}
}
