// Part of the UnityEngine stand-in: blank placeholders for art and prefabs the project doesn't hold.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	internal static class Blank
	{
		const int MaxDepth = 5;

		internal static GameObject Prefab(string name)
		{
			return new GameObject(name, true) { isBlank = true };
		}

		// A blank object asked for a component it lacks gets it, its serialized object references filled by placeholders.
		internal static Component AddMissing(GameObject go, Type type)
		{
			if (type.IsAbstract || type.IsInterface || !typeof(Component).IsAssignableFrom(type) || type.ContainsGenericParameters) return null;
			var c = (Component)SerialFields.New(type);
			Fill(c, go, Depth(go));
			// A renderer's material is a serialized reference too.
			if (c is Renderer r) r.sharedMaterial = new Material(Shader.Find("Standard"));
			JsonPrefab.Authored(c, go);
			Engine.Attach(go, c);
			return c;
		}

		// Placeholder levels above this object within one prefab (an instantiated copy starts again at 0).
		static int Depth(GameObject go)
		{
			int d = 0;
			for (var g = go; g.isFilled && g.transform.m_Parent != null; g = g.transform.m_Parent.gameObject) d++;
			return d;
		}

		// An instantiated copy of a blank gets the placeholders its levels below the prefab's depth lacked.
		internal static void Refill(GameObject go)
		{
			foreach (var c in go.components.ToArray())
				if (!(c is Transform)) Fill(c, go, Depth(go));
			foreach (var child in go.transform.m_Children.ToArray())
				if (child.gameObject.isBlank) Refill(child.gameObject);
		}

		internal static void Fill(object target, GameObject owner, int depth)
		{
			var inactive = JsonPrefab.Inactive(target.GetType());
			foreach (var f in SerialFields.Fields(target.GetType()))
			{
				if (SerialFields.IsStub(f) || f.GetValue(target) != null) continue;
				var v = Make(f.FieldType, f.Name, owner, depth, !inactive.Contains(f.Name));
				if (v != null) f.SetValue(target, v);
			}
		}

		internal static GameObject Child(GameObject owner, string name)
		{
			var child = new GameObject(name, owner.isAsset) { isBlank = true, isFilled = true };
			child.transform.m_Parent = owner.transform;
			owner.transform.m_Children.Add(child.transform);
			if (!child.isAsset) child.activeCached = child.activeInHierarchy;
			return child;
		}

		internal static object Make(Type type, string name, GameObject owner, int depth, bool active = true)
		{
			if (type == typeof(string)) return "";
			if (type.IsArray) return Array.CreateInstance(type.GetElementType(), 0);
			if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>)) return Activator.CreateInstance(type);
			if (type.IsAbstract || type.IsInterface) return null;
			if (typeof(Object).IsAssignableFrom(type))
			{
				if (typeof(GameObject) == type || typeof(Component).IsAssignableFrom(type))
				{
					if (owner == null || depth >= MaxDepth) return null;
					var child = Child(owner, name);
					// A child the prefab authored inactive wakes when it is first shown.
					if (!active) child.SetActive(false);
					if (type == typeof(GameObject)) return child;
					if (typeof(Transform).IsAssignableFrom(type)) return child.transform;
					return AddMissing(child, type);
				}
				if (typeof(ScriptableObject).IsAssignableFrom(type)) return ScriptableObject.CreateInstance(type);
				var o = (Object)SerialFields.New(type);
				o.name = name;
				return o;
			}
			if (SerialFields.IsSerializableClass(type) && depth < MaxDepth)
			{
				var v = SerialFields.New(type);
				Fill(v, owner, depth + 1);
				return v;
			}
			return null;
		}
	}
}
