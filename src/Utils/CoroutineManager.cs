using System;
using System.Collections;
using UnityEngine;

namespace Pellabex.Utils
{
	/// <summary>
	/// Runs coroutines for code that is not a MonoBehaviour, and delayed calls.
	/// </summary>
	public class CoroutineManager : PersistentSingleton<CoroutineManager>
	{
		public Coroutine ExternalStartCoroutine(IEnumerator routine)
		{
			return StartCoroutine(routine);
		}

		public void ExternalStopCoroutine(Coroutine routine)
		{
			if (routine != null)
			{
				StopCoroutine(routine);
			}
		}

		/// <summary>
		/// Calls the action after the given scaled seconds.
		/// </summary>
		public Coroutine DelayCall(Action action, float delay)
		{
			return StartCoroutine(InternalDelayCall(action, delay));
		}

		/// <summary>
		/// Calls the action on the next frame.
		/// </summary>
		public Coroutine DelayFrame(Action action)
		{
			return StartCoroutine(InternalDelayFrame(action));
		}

		private IEnumerator InternalDelayCall(Action action, float delay)
		{
			yield return new WaitForSeconds(delay);
			action();
		}

		private IEnumerator InternalDelayFrame(Action action)
		{
			yield return null;
			action();
		}
	}
}
