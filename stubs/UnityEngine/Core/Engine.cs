// Part of the UnityEngine stand-in: the player loop (live objects, lifecycle messages, coroutines, Invoke, deferred Destroy).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	internal static class Engine
	{
		internal static readonly List<GameObject> gameObjects = new List<GameObject>();
		internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
		internal static readonly List<ScriptableObject> scriptableObjects = new List<ScriptableObject>();
		internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
		internal static readonly List<InvokeEntry> invokes = new List<InvokeEntry>();
		static readonly List<(Object obj, float time)> destroyQueue = new List<(Object, float)>();
		internal static bool inEndOfFrame;
		static float fixedAccumulator;
		static readonly List<Action> later = new List<Action>();

		// Runs the action at the start of the next frame (web answers arrive a frame after the request).
		internal static void Later(Action action) => later.Add(action);

		internal sealed class InvokeEntry
		{
			public MonoBehaviour target;
			public string method;
			public float time;
			public float repeat;
		}

		internal static void Attach(GameObject go, Component c)
		{
			c.m_GameObject = go;
			go.components.Add(c);
			if (go.isAsset || !(c is MonoBehaviour mb)) return;
			behaviours.Add(mb);
			if (go.activeCached) Wake(mb);
		}

		static void Wake(MonoBehaviour mb)
		{
			if (!mb.awoken)
			{
				mb.awoken = true;
				Messages.Send(mb, "Awake", null);
			}
			if (mb.enabled && !mb.enabledState && !mb.destroyed && mb.gameObject.activeCached)
			{
				mb.enabledState = true;
				Messages.Send(mb, "OnEnable", null);
			}
		}

		static void Sleep(MonoBehaviour mb)
		{
			if (!mb.enabledState) return;
			mb.enabledState = false;
			Messages.Send(mb, "OnDisable", null);
		}

		// Brings the subtree's cached activeInHierarchy up to date, sending Awake/OnEnable/OnDisable as it changes.
		internal static void Refresh(GameObject go)
		{
			if (go.isAsset || go.destroyed) return;
			bool now = go.activeInHierarchy;
			if (now != go.activeCached)
			{
				go.activeCached = now;
				foreach (var c in go.components.ToArray())
				{
					if (!(c is MonoBehaviour mb) || mb.destroyed) continue;
					if (now) Wake(mb);
					else
					{
						Sleep(mb);
						StopCoroutines(mb, r => true);
					}
				}
			}
			foreach (var child in go.transform.m_Children.ToArray())
				Refresh(child.gameObject);
		}

		internal static void EnabledChanged(MonoBehaviour mb)
		{
			if (mb.gameObject == null || !mb.gameObject.activeCached || !mb.awoken) return;
			if (mb.enabled) Wake(mb);
			else Sleep(mb);
		}

		internal static void QueueDestroy(Object obj, float delay)
		{
			destroyQueue.Add((obj, Time.time + delay));
		}

		internal static void DestroyNow(Object obj)
		{
			if (obj.destroyed) return;
			switch (obj)
			{
				case GameObject go:
					var all = go.GetComponentsInChildren<Component>(true);
					foreach (var c in all) if (c is MonoBehaviour mb && !mb.destroyed) { Sleep(mb); StopCoroutines(mb, r => true); }
					foreach (var c in all) if (c is MonoBehaviour mb && mb.awoken && !mb.destroyed) Messages.Send(mb, "OnDestroy", null);
					go.transform.m_Parent?.m_Children.Remove(go.transform);
					MarkDestroyed(go);
					break;
				case Transform _:
					Debug.LogError("Can't destroy Transform component.");
					break;
				case Component comp:
					if (comp is MonoBehaviour m)
					{
						Sleep(m);
						StopCoroutines(m, r => true);
						if (m.awoken) Messages.Send(m, "OnDestroy", null);
					}
					comp.destroyed = true;
					comp.gameObject?.components.Remove(comp);
					break;
				case ScriptableObject so:
					Messages.Send(so, "OnDisable", null);
					Messages.Send(so, "OnDestroy", null);
					so.destroyed = true;
					scriptableObjects.Remove(so);
					break;
				default:
					obj.destroyed = true;
					break;
			}
		}

		static void MarkDestroyed(GameObject go)
		{
			foreach (var child in go.transform.m_Children.ToArray()) MarkDestroyed(child.gameObject);
			foreach (var c in go.components) c.destroyed = true;
			go.destroyed = true;
			go.activeCached = false;
			gameObjects.Remove(go);
		}

		internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine, string methodName)
		{
			if (routine == null) return null;
			if (!owner.gameObject.activeInHierarchy)
			{
				Debug.LogError($"Coroutine couldn't be started because the the game object '{owner.name}' is inactive!");
				return null;
			}
			var c = new Coroutine { owner = owner, root = routine, methodName = methodName };
			c.stack.Push(routine);
			coroutines.Add(c);
			c.Step();
			return c;
		}

		internal static void StopCoroutines(MonoBehaviour owner, Func<Coroutine, bool> match)
		{
			foreach (var c in coroutines.ToArray())
				if (c.owner == (object)owner && !c.done && match(c)) c.Stop();
		}

		internal static void AddInvoke(MonoBehaviour target, string method, float time, float repeat)
		{
			invokes.Add(new InvokeEntry { target = target, method = method, time = Time.time + time, repeat = repeat });
		}

		// One frame of the player loop.
		internal static void Frame()
		{
			Time.Advance();
			FlushDestroyed(false);
			var due = later.ToArray();
			later.Clear();
			foreach (var a in due)
			{
				try { a(); }
				catch (Exception e) { Debug.LogException(e); }
			}

			fixedAccumulator += Time.deltaTime;
			while (fixedAccumulator >= Time.fixedDeltaTime && Time.fixedDeltaTime > 0f)
			{
				fixedAccumulator -= Time.fixedDeltaTime;
				ForEachRunning("FixedUpdate");
			}

			// Start comes after the fixed steps here, so a new behaviour gets no FixedUpdate in
			// its first frame; Unity calls Start before that frame's FixedUpdate.
			StartPending();
			ForEachRunning("Update");
			// As Unity's delayed Start after the Update pass: a component enabled during Update starts in the same frame.
			StartPending();
			RunInvokes();
			foreach (var c in coroutines.ToArray())
				if (!c.done && c.Ready(false)) c.Step();
			ForEachRunning("LateUpdate");
			// OnGUI is sent once a frame here; Unity sends it once per GUI event, at least for
			// Layout and Repaint.
			ForEachRunning("OnGUI");

			inEndOfFrame = true;
			foreach (var c in coroutines.ToArray())
				if (!c.done && c.Ready(true)) c.Step();
			inEndOfFrame = false;
			coroutines.RemoveAll(c => c.done);
			FlushDestroyed(true);
			behaviours.RemoveAll(b => b.destroyed);
			Input.EndFrame();
		}

		static void StartPending()
		{
			foreach (var mb in behaviours.ToArray())
			{
				if (mb.destroyed || !mb.enabledState || mb.started) continue;
				mb.started = true;
				Messages.Send(mb, "Start", null);
			}
		}

		static void ForEachRunning(string message)
		{
			foreach (var mb in behaviours.ToArray())
				if (!mb.destroyed && mb.enabledState && mb.started) Messages.Send(mb, message, null);
		}

		static void RunInvokes()
		{
			foreach (var inv in invokes.ToArray())
			{
				if (inv.time > Time.time || !invokes.Contains(inv)) continue;
				if (inv.target.destroyed) { invokes.Remove(inv); continue; }
				if (inv.repeat > 0f) inv.time += inv.repeat;
				else invokes.Remove(inv);
				Messages.Call(inv.target, inv.method, Array.Empty<object>());
			}
		}

		static void FlushDestroyed(bool all)
		{
			while (true)
			{
				var due = destroyQueue.Where(d => all ? d.time <= Time.time + 1e-6f : d.time < Time.time).ToList();
				if (due.Count == 0) return;
				foreach (var d in due) destroyQueue.Remove(d);
				foreach (var d in due) DestroyNow(d.obj);
			}
		}

		// Destroys every live object and forgets all loop state (for tests).
		internal static void Reset()
		{
			foreach (var go in gameObjects.ToArray())
				if (!go.destroyed && go.transform.m_Parent == null) DestroyNow(go);
			gameObjects.Clear();
			behaviours.Clear();
			scriptableObjects.Clear();
			coroutines.Clear();
			invokes.Clear();
			destroyQueue.Clear();
			later.Clear();
			fixedAccumulator = 0f;
		}
	}
}
