// Part of the UnityEngine stand-in: finds and calls message methods by name (private too, most-derived first), as the engine does.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	internal static class Messages
	{
		const BindingFlags Flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
		static readonly Dictionary<(Type, string, int), MethodInfo> cache = new Dictionary<(Type, string, int), MethodInfo>();

		internal static MethodInfo Find(Type type, string name, int argCount)
		{
			var key = (type, name, argCount);
			if (cache.TryGetValue(key, out var m)) return m;
			m = null;
			for (var t = type; t != null && t != typeof(Object) && m == null; t = t.BaseType)
			{
				MethodInfo fallback = null;
				foreach (var mi in t.GetMethods(Flags))
				{
					if (mi.Name != name || mi.IsGenericMethodDefinition) continue;
					int n = mi.GetParameters().Length;
					if (n == argCount) { m = mi; break; }
					if (n == 0 && fallback == null) fallback = mi;
				}
				m = m ?? fallback;
			}
			cache[key] = m;
			return m;
		}

		// Calls the method and returns its result; an exception in it is logged (as the engine does) and yields null.
		internal static object Call(object target, string name, object[] args)
		{
			var m = Find(target.GetType(), name, args.Length);
			if (m == null) return null;
			return Invoke(target, m, m.GetParameters().Length == 0 ? Array.Empty<object>() : args);
		}

		internal static object Invoke(object target, MethodInfo m, object[] args)
		{
			try
			{
				return m.Invoke(target, args);
			}
			catch (TargetInvocationException e)
			{
				Debug.LogException(e.InnerException ?? e);
				return null;
			}
		}

		internal static bool Send(object target, string name, object value)
		{
			var m = Find(target.GetType(), name, value == null ? 0 : 1);
			if (m == null) return false;
			var r = Invoke(target, m, m.GetParameters().Length == 0 ? Array.Empty<object>() : new[] { value });
			if (r is System.Collections.IEnumerator e && target is MonoBehaviour mb) Engine.StartCoroutine(mb, e, name);
			return true;
		}
	}
}
