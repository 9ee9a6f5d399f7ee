// Part of the UnityEngine stand-in: which fields the engine serializes (public or [SerializeField], not [NonSerialized]; every stored field of a stand-in type).
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	internal static class SerialFields
	{
		static readonly Dictionary<Type, FieldInfo[]> cache = new Dictionary<Type, FieldInfo[]>();
		internal static readonly Assembly StubAssembly = typeof(Object).Assembly;

		internal static FieldInfo[] Fields(Type type)
		{
			if (cache.TryGetValue(type, out var fields)) return fields;
			var list = new List<FieldInfo>();
			for (var t = type; t != null && t != typeof(object) && t != typeof(Object); t = t.BaseType)
			{
				foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					if (IsSerialized(f)) list.Add(f);
			}
			fields = list.ToArray();
			cache[type] = fields;
			return fields;
		}

		internal static bool IsStub(FieldInfo f) => f.DeclaringType.Assembly == StubAssembly;

		static bool IsSerialized(FieldInfo f)
		{
			if (f.IsStatic || (f.Attributes & FieldAttributes.NotSerialized) != 0 || typeof(Delegate).IsAssignableFrom(f.FieldType)) return false;
			if (IsStub(f)) return true;
			if (f.IsInitOnly) return false;
			return f.IsPublic || f.IsDefined(typeof(SerializeField), true);
		}

		internal static bool IsSerializableClass(Type t)
			=> t.IsClass && !typeof(Object).IsAssignableFrom(t) && t != typeof(string) && (t.Attributes & TypeAttributes.Serializable) != 0 && !t.IsArray
				&& !typeof(Delegate).IsAssignableFrom(t) && !(t.IsGenericType && t.Namespace == "System.Collections.Generic");

		internal static object New(Type t)
		{
			try
			{
				return Activator.CreateInstance(t, true);
			}
			catch (Exception)
			{
				return System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(t);
			}
		}
	}
}
