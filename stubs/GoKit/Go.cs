// Stand-in for GoKit's Go (the tween manager): keeps the running tweens and steps them from a hidden
// MonoBehaviour's Update/LateUpdate/FixedUpdate in the engine's player loop.
using System.Collections.Generic;
using UnityEngine;

public enum GoUpdateType
{
	Update,
	LateUpdate,
	FixedUpdate,
	TimeScaleIndependentUpdate
}

public enum GoLoopType
{
	RestartFromBeginning,
	PingPong
}

public enum GoTweenState
{
	Running,
	Paused,
	Complete,
	Destroyed
}

/// <summary>
/// Only Position here, while GoKit's GoShakeType also has Scale and Eulers flags.
/// </summary>
public enum GoShakeType
{
	Position
}

public static class Go
{
	static readonly List<AbstractGoTween> tweens = new List<AbstractGoTween>();
	static GoKitDriver driver;

	public static GoTween to(object target, float duration, GoTweenConfig config)
	{
		config.isFrom = false;
		var tween = new GoTween(target, duration, config);
		addTween(tween);
		return tween;
	}

	public static GoTween from(object target, float duration, GoTweenConfig config)
	{
		config.isFrom = true;
		var tween = new GoTween(target, duration, config);
		addTween(tween);
		return tween;
	}

	public static void addTween(AbstractGoTween tween)
	{
		if (driver == null)
		{
			// A fresh player loop (or the first tween): forget tweens of the old one.
			tweens.Clear();
			var go = new GameObject("GoKit");
			go.hideFlags = HideFlags.HideAndDontSave;
			Object.DontDestroyOnLoad(go);
			driver = go.AddComponent<GoKitDriver>();
		}
		if (!tweens.Contains(tween))
		{
			tweens.Add(tween);
		}
		if (tween.state == GoTweenState.Paused && tween.isPlayable)
		{
			tween.play();
		}
	}

	public static bool removeTween(AbstractGoTween tween)
	{
		return tweens.Remove(tween);
	}

	public static void killAllTweensWithTarget(object target)
	{
		foreach (var tween in tweens.ToArray())
		{
			if (tween.containsTarget(target))
			{
				tween.destroy();
			}
		}
	}

	internal static void Step(GoUpdateType updateType, float deltaTime)
	{
		foreach (var tween in tweens.ToArray())
		{
			if (tween.updateType == updateType && tween.state == GoTweenState.Running)
			{
				tween.step(deltaTime);
			}
			if (tween.state == GoTweenState.Destroyed || (tween.state == GoTweenState.Complete && tween.autoRemoveOnComplete))
			{
				// A completed tween is dropped with its state left Complete, whereas GoKit's Go
				// also calls destroy on it, which turns the state to Destroyed.
				tweens.Remove(tween);
			}
		}
	}
}

internal class GoKitDriver : MonoBehaviour
{
	void Update()
	{
		Go.Step(GoUpdateType.Update, Time.deltaTime);
		Go.Step(GoUpdateType.TimeScaleIndependentUpdate, Time.unscaledDeltaTime);
	}

	void LateUpdate()
	{
		Go.Step(GoUpdateType.LateUpdate, Time.deltaTime);
	}

	void FixedUpdate()
	{
		Go.Step(GoUpdateType.FixedUpdate, Time.fixedDeltaTime);
	}
}
