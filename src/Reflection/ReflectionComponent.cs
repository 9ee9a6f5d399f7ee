/*
 * On Start, runs each ReflectionAction in list order. An action with a positive delay runs later
 * in a coroutine while the loop goes on, so it can finish after actions listed behind it.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Pellabex.Reflection
{
	[System.Serializable]
	public class ReflectionComponent : MonoBehaviour
	{
		[SerializeField]
		public List<ReflectionAction> actions = new List<ReflectionAction>();

		void Start()
		{
			foreach (ReflectionAction action in actions)
			{
				DoAction(action);
			}
		}

		void DoAction(ReflectionAction action)
		{
			if (action.delay > 0f)
			{
				StartCoroutine(DelayedDoAction(action));
			}
			else
			{
				action.Do();
			}
		}

		IEnumerator DelayedDoAction(ReflectionAction action)
		{
			yield return new WaitForSeconds(action.delay);

			action.Do();
		}
	}
}
