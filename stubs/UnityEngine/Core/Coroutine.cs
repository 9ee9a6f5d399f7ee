// Stand-in for UnityEngine's Coroutine (an IEnumerator stack stepped by the player loop).
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public sealed partial class Coroutine : YieldInstruction
	{
		internal MonoBehaviour owner;
		internal IEnumerator root;
		internal string methodName;
		internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
		internal bool done;
		object waitingOn;
		float resumeAt;
		int yieldFrame;
		bool yieldedAtEnd;

		internal Coroutine() { }

		internal void Stop()
		{
			done = true;
			stack.Clear();
		}

		internal bool Ready(bool endOfFrame)
		{
			if (owner.destroyed) { Stop(); return false; }
			if (waitingOn is WaitForEndOfFrame) return endOfFrame && (Time.frameCount > yieldFrame || !yieldedAtEnd);
			if (endOfFrame || Time.frameCount <= yieldFrame) return false;
			switch (waitingOn)
			{
				case WaitForSeconds _: return Time.time >= resumeAt;
				case CustomYieldInstruction c: return !c.keepWaiting;
				case Coroutine c: return c.done;
				case AsyncOperation a: return a.isDone;
				default: return true;
			}
		}

		internal void Step()
		{
			while (!done)
			{
				var top = stack.Peek();
				bool more;
				try
				{
					more = top.MoveNext();
				}
				catch (Exception e)
				{
					Debug.LogException(e);
					Stop();
					return;
				}
				if (done) return;
				if (!more)
				{
					stack.Pop();
					if (stack.Count == 0) { done = true; return; }
					continue;
				}
				var cur = top.Current;
				if (cur is IEnumerator nested && !(cur is CustomYieldInstruction))
				{
					stack.Push(nested);
					continue;
				}
				waitingOn = cur;
				yieldFrame = Time.frameCount;
				yieldedAtEnd = Engine.inEndOfFrame;
				if (cur is WaitForSeconds w) resumeAt = Time.time + w.seconds;
				return;
			}
		}
	}

	public partial class YieldInstruction { }

	public sealed partial class WaitForSeconds : YieldInstruction
	{
		internal float seconds;
		public WaitForSeconds(float seconds) { this.seconds = seconds; }
	}

	public sealed partial class WaitForEndOfFrame : YieldInstruction { }

	public abstract partial class CustomYieldInstruction : IEnumerator
	{
		public abstract bool keepWaiting { get; }
		public object Current => null;
		public bool MoveNext() => keepWaiting;
		public virtual void Reset() { }
	}

	public partial class WaitForSecondsRealtime : CustomYieldInstruction
	{
		float until = -1f;
		public float waitTime { get; set; }
		public WaitForSecondsRealtime(float time) { waitTime = time; }
		public override bool keepWaiting
		{
			get
			{
				if (until < 0f) until = Time.realtimeSinceStartup + waitTime;
				if (Time.realtimeSinceStartup < until) return true;
				until = -1f;
				return false;
			}
		}
	}

	public sealed partial class WaitUntil : CustomYieldInstruction
	{
		readonly Func<bool> predicate;
		public WaitUntil(Func<bool> predicate) { this.predicate = predicate; }
		public override bool keepWaiting => !predicate();
	}

	public sealed partial class WaitWhile : CustomYieldInstruction
	{
		readonly Func<bool> predicate;
		public WaitWhile(Func<bool> predicate) { this.predicate = predicate; }
		public override bool keepWaiting => predicate();
	}

	public partial class AsyncOperation : YieldInstruction
	{
		bool m_IsDone;
		Action<AsyncOperation> m_Completed;

		public bool isDone => m_IsDone;
		public float progress { get; internal set; }
		public int priority { get; set; }
		/// <summary>
		/// Only stored in this stub, and Complete ignores it; Unity holds a scene load at 0.9
		/// progress until it is true.
		/// </summary>
		public bool allowSceneActivation { get; set; } = true;

		public event Action<AsyncOperation> completed
		{
			add { if (m_IsDone) value(this); else m_Completed += value; }
			remove { m_Completed -= value; }
		}

		internal void Complete()
		{
			if (m_IsDone) return;
			progress = 1f;
			m_IsDone = true;
			m_Completed?.Invoke(this);
		}
	}
}
