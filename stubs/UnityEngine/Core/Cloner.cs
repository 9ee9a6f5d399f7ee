// Part of the UnityEngine stand-in: Instantiate (clones a hierarchy; references inside it point into the clone).
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	internal static class Cloner
	{
		static readonly object Skip = new object();

		internal static Object Instantiate(Object original, Transform parent, bool worldStays, Vector3? pos, Quaternion? rot)
		{
			if (Object.IsNull(original)) throw new ArgumentException("The Object you want to instantiate is null.");
			var srcGo = original as GameObject ?? (original as Component)?.gameObject;
			if (srcGo == null)
			{
				var copy = (Object)SerialFields.New(original.GetType());
				CopyFields(original, copy, new Dictionary<Object, Object>(), 0);
				copy.name = original.name + "(Clone)";
				if (copy is ScriptableObject so) Engine.scriptableObjects.Add(so);
				return copy;
			}

			var map = new Dictionary<Object, Object>();
			var root = CloneTree(srcGo, map);
			root.name = srcGo.name + "(Clone)";
			root.isFilled = false;
			foreach (var pair in new List<KeyValuePair<Object, Object>>(map))
				if (pair.Key is Component) CopyFields(pair.Key, pair.Value, map, 0);

			if (root.isBlank) Blank.Refill(root);
			var t = root.transform;
			if (parent != null)
			{
				t.m_Parent = parent;
				parent.m_Children.Add(t);
				if (worldStays && !pos.HasValue)
				{
					t.position = srcGo.transform.position;
					t.rotation = srcGo.transform.rotation;
				}
			}
			if (pos.HasValue)
			{
				t.position = pos.Value;
				t.rotation = rot.Value;
			}
			Engine.Refresh(root);
			return original is GameObject ? root : map[original];
		}

		static GameObject CloneTree(GameObject src, Dictionary<Object, Object> map)
		{
			var dst = new GameObject(src.name, false);
			dst.activeCached = false;
			dst.m_ActiveSelf = src.m_ActiveSelf;
			dst.tag = src.tag;
			dst.layer = src.layer;
			dst.isBlank = src.isBlank;
			dst.isFilled = src.isFilled;
			map[src] = dst;
			map[src.transform] = dst.transform;
			foreach (var c in src.components)
			{
				if (c is Transform || c.destroyed) continue;
				var copy = (Component)SerialFields.New(c.GetType());
				copy.m_GameObject = dst;
				dst.components.Add(copy);
				if (copy is MonoBehaviour mb) Engine.behaviours.Add(mb);
				map[c] = copy;
			}
			foreach (var child in src.transform.m_Children)
			{
				var cc = CloneTree(child.gameObject, map);
				cc.transform.m_Parent = dst.transform;
				dst.transform.m_Children.Add(cc.transform);
			}
			return dst;
		}

		internal static void CopyFields(object src, object dst, Dictionary<Object, Object> map, int depth)
		{
			foreach (var f in SerialFields.Fields(src.GetType()))
			{
				var v = CloneValue(f.GetValue(src), map, depth);
				if (v != Skip) f.SetValue(dst, v);
			}
		}

		static object CloneValue(object v, Dictionary<Object, Object> map, int depth)
		{
			switch (v)
			{
				case null: return null;
				case Object o: return map.TryGetValue(o, out var m) ? m : o;
				case string _: return v;
				case Delegate _: return Skip;
				case Array a:
				{
					var copy = Array.CreateInstance(a.GetType().GetElementType(), a.Length);
					for (int i = 0; i < a.Length; i++)
					{
						var e = CloneValue(a.GetValue(i), map, depth + 1);
						copy.SetValue(e == Skip ? a.GetValue(i) : e, i);
					}
					return copy;
				}
			}
			var t = v.GetType();
			if (t.IsValueType) return v;
			if (v is IList list && t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
			{
				var copy = (IList)Activator.CreateInstance(t);
				foreach (var e in list)
				{
					var c = CloneValue(e, map, depth + 1);
					copy.Add(c == Skip ? e : c);
				}
				return copy;
			}
			// Nested serializable objects past depth 8 keep the new object's own values here;
			// Unity's serializer stops at a depth of 10.
			if (SerialFields.IsSerializableClass(t) && depth < 8)
			{
				var copy = SerialFields.New(t);
				CopyFields(v, copy, map, depth + 1);
				return copy;
			}
			return Skip;
		}
	}
}
