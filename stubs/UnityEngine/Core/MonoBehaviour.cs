// Stand-in for UnityEngine's MonoBehaviour (messages by name through the player loop, coroutines, Invoke).
using System;
using System.Collections;

namespace UnityEngine
{
	public partial class MonoBehaviour : Behaviour
	{
		[NonSerialized] internal bool awoken;
		[NonSerialized] internal bool started;
		[NonSerialized] internal bool enabledState;

		public bool useGUILayout { get; set; } = true;

		public static void print(object message) => Debug.Log(message);

		public Coroutine StartCoroutine(IEnumerator routine) => Engine.StartCoroutine(this, routine, null);
		public Coroutine StartCoroutine(string methodName) => StartCoroutine(methodName, null);
		public Coroutine StartCoroutine(string methodName, object value)
		{
			var r = Messages.Call(this, methodName, value == null ? Array.Empty<object>() : new[] { value });
			return r is IEnumerator e ? Engine.StartCoroutine(this, e, methodName) : null;
		}
		[Obsolete] public Coroutine StartCoroutine_Auto(IEnumerator routine) => StartCoroutine(routine);

		public void StopCoroutine(IEnumerator routine) => Engine.StopCoroutines(this, c => c.root == routine);
		public void StopCoroutine(Coroutine routine) => Engine.StopCoroutines(this, c => c == routine);
		public void StopCoroutine(string methodName) => Engine.StopCoroutines(this, c => c.methodName == methodName);
		public void StopAllCoroutines() => Engine.StopCoroutines(this, c => true);

		public void Invoke(string methodName, float time) => Engine.AddInvoke(this, methodName, time, -1f);
		/// <summary>
		/// A repeatRate of zero or less makes a single call here, since the player loop repeats an
		/// entry only when its rate is above zero; Unity throws for such a rate.
		/// </summary>
		public void InvokeRepeating(string methodName, float time, float repeatRate) => Engine.AddInvoke(this, methodName, time, repeatRate);
		public void CancelInvoke() => Engine.invokes.RemoveAll(i => i.target == this);
		public void CancelInvoke(string methodName) => Engine.invokes.RemoveAll(i => i.target == this && i.method == methodName);
		public bool IsInvoking() => Engine.invokes.Exists(i => i.target == this);
		public bool IsInvoking(string methodName) => Engine.invokes.Exists(i => i.target == this && i.method == methodName);
	}
}
