/*
 * Runs repeating timers as Go tweens on this component, with no tweened properties added to the
 * config, calling a callback at each iteration end. Each tween started is kept in a list so
 * ClearTimerTweens, also run by OnDestroy, can destroy them together.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class GumTimer : MonoBehaviour {

	private List<GoTween> timerTweenList = new List<GoTween>();

	public GoTween StartTimerTween(float duration, int loops, System.Action<AbstractGoTween> onComplete = null, bool callImmediately = true)
	{
		GoTweenConfig config = new GoTweenConfig();
		config.loopType = GoLoopType.RestartFromBeginning;
		config.setIterations(loops);

		if(onComplete != null)
		{
			config.onIterationEnd(onComplete);
		}

		GoTween timerTween = Go.to(this, duration, config);

		// With callImmediately, onComplete also fires once right now, before the first duration
		// has elapsed, in addition to each iteration end.
		if(callImmediately && onComplete != null)
		{
			onComplete.Invoke(timerTween);
		}

		timerTweenList.Add(timerTween);

		return timerTweenList[timerTweenList.Count - 1];
	}

	public void ClearTimerTweens()
	{
		if(timerTweenList.Count > 0)
		{
			for(int i = 0; i < timerTweenList.Count; i ++)
			{
				if(timerTweenList[i] != null)
				{
					timerTweenList[i].destroy();
					timerTweenList[i] = null;
				}
			}

			timerTweenList.Clear();
		}
	}

	void OnDestroy()
	{
		ClearTimerTweens();
	}
}
