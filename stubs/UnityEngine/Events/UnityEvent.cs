// Stand-in for UnityEngine.Events (UnityAction, UnityEvent with runtime listeners).
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
	public delegate void UnityAction();
	public delegate void UnityAction<T0>(T0 arg0);
	public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);
	public delegate void UnityAction<T0, T1, T2>(T0 arg0, T1 arg1, T2 arg2);
	public delegate void UnityAction<T0, T1, T2, T3>(T0 arg0, T1 arg1, T2 arg2, T3 arg3);

	// A call the prefab authored: a method of an object, by name (copied with the prefab, its target into the copy).
	[Serializable]
	internal class PersistentCall
	{
		public Object target;
		public string method;
		public string argument; // the authored argument (Unity's string/int/float/bool argument), for a method the event passes none
		public Object objectArgument; // an authored object argument (an object of the prefab)
	}

	[Serializable]
	public abstract class UnityEventBase
	{
		[NonSerialized] internal List<Delegate> listeners = new List<Delegate>();
		[SerializeField] internal List<PersistentCall> m_PersistentCalls = new List<PersistentCall>();

		protected void Add(Delegate d) { listeners.Add(d); }
		protected void Remove(Delegate d) { listeners.Remove(d); }
		public void RemoveAllListeners() => listeners.Clear();
		public int GetPersistentEventCount() => m_PersistentCalls.Count;

		// Runs the authored calls, then hands over the runtime listeners to run.
		protected Delegate[] Snapshot(params object[] args)
		{
			foreach (var call in m_PersistentCalls.ToArray())
			{
				var method = call.target.GetType().GetMethod(call.method, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic);
				// A parameter the event doesn't pass takes the call's authored argument (unset: null).
				var parameters = method.GetParameters();
				method.Invoke(call.target, parameters.Length == args.Length ? args : call.objectArgument != null ? new object[] { call.objectArgument }
					: parameters.Length == 1 && call.argument != null ? new[] { Convert.ChangeType(call.argument, parameters[0].ParameterType, System.Globalization.CultureInfo.InvariantCulture) }
					: new object[parameters.Length]);
			}
			return listeners.ToArray();
		}
	}

	[Serializable]
	public class UnityEvent : UnityEventBase
	{
		public void AddListener(UnityAction call) => Add(call);
		public void RemoveListener(UnityAction call) => Remove(call);
		public void Invoke() { foreach (UnityAction d in Snapshot()) d(); }
	}

	[Serializable]
	public class UnityEvent<T0> : UnityEventBase
	{
		public void AddListener(UnityAction<T0> call) => Add(call);
		public void RemoveListener(UnityAction<T0> call) => Remove(call);
		public void Invoke(T0 a0) { foreach (UnityAction<T0> d in Snapshot(a0)) d(a0); }
	}

	[Serializable]
	public class UnityEvent<T0, T1> : UnityEventBase
	{
		public void AddListener(UnityAction<T0, T1> call) => Add(call);
		public void RemoveListener(UnityAction<T0, T1> call) => Remove(call);
		public void Invoke(T0 a0, T1 a1) { foreach (UnityAction<T0, T1> d in Snapshot(a0, a1)) d(a0, a1); }
	}

	[Serializable]
	public class UnityEvent<T0, T1, T2> : UnityEventBase
	{
		public void AddListener(UnityAction<T0, T1, T2> call) => Add(call);
		public void RemoveListener(UnityAction<T0, T1, T2> call) => Remove(call);
		public void Invoke(T0 a0, T1 a1, T2 a2) { foreach (UnityAction<T0, T1, T2> d in Snapshot(a0, a1, a2)) d(a0, a1, a2); }
	}

	[Serializable]
	public class UnityEvent<T0, T1, T2, T3> : UnityEventBase
	{
		public void AddListener(UnityAction<T0, T1, T2, T3> call) => Add(call);
		public void RemoveListener(UnityAction<T0, T1, T2, T3> call) => Remove(call);
		public void Invoke(T0 a0, T1 a1, T2 a2, T3 a3) { foreach (UnityAction<T0, T1, T2, T3> d in Snapshot(a0, a1, a2, a3)) d(a0, a1, a2, a3); }
	}
}
