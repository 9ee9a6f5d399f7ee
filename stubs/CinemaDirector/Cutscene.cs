// Stand-in for Cinema Director's Cutscene: plays its timeline items (the global and actor events among its children)
// as its running time passes their fire times, and reports its first update and its end.
using System;
using UnityEngine;

namespace CinemaDirector
{
	public class CutsceneEventArgs : EventArgs
	{
	}

	public delegate void CutsceneHandler(object sender, CutsceneEventArgs e);

	public class Cutscene : MonoBehaviour
	{
		public event CutsceneHandler CutsceneFirstUpdate;
		public event CutsceneHandler CutsceneFinished;

		// Length in seconds; a scene with no data plays for this long.
		public float Duration = 1f;

		bool playing;
		bool paused;
		bool firstUpdateDone;
		float runningTime;

		public float RunningTime
		{
			get { return runningTime; }
			set { runningTime = Mathf.Clamp(value, 0f, Duration); }
		}

		public void Optimize()
		{
		}

		public void Play()
		{
			if (!playing)
			{
				playing = true;
				firstUpdateDone = false;
			}
			paused = false;
		}

		public void Pause()
		{
			paused = true;
		}

		public void Stop()
		{
			playing = false;
			paused = false;
			runningTime = 0f;
		}

		void Update()
		{
			if (playing && !paused)
			{
				UpdateCutscene(Time.deltaTime);
			}
		}

		// Advances the timeline; this also runs while paused, for callers that drive the scene by hand.
		public void UpdateCutscene(float deltaTime)
		{
			if (!playing) return;
			if (!firstUpdateDone)
			{
				firstUpdateDone = true;
				CutsceneFirstUpdate?.Invoke(this, new CutsceneEventArgs());
				if (paused) return;
			}
			float from = runningTime;
			runningTime = Mathf.Min(runningTime + deltaTime, Duration);
			foreach (var item in GetComponentsInChildren<TimelineItem>())
			{
				if (item.Firetime > from && item.Firetime <= runningTime || from == 0f && item.Firetime == 0f)
				{
					item.Fire();
				}
			}
			if (runningTime >= Duration)
			{
				playing = false;
				CutsceneFinished?.Invoke(this, new CutsceneEventArgs());
			}
		}
	}
}
