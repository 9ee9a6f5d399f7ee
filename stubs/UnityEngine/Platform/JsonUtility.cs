// Stand-in for UnityEngine's JsonUtility: Newtonsoft with Unity's rules (public and [SerializeField] fields only; a nested serializable object is never null).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace UnityEngine
{
	public static partial class JsonUtility
	{
		static readonly JsonSerializerSettings settings = new JsonSerializerSettings
		{
			ContractResolver = new UnityFieldResolver(),
			ObjectCreationHandling = ObjectCreationHandling.Replace,
			MissingMemberHandling = MissingMemberHandling.Ignore,
			NullValueHandling = NullValueHandling.Include,
		};

		public static string ToJson(object obj) => ToJson(obj, false);
		/// <summary>
		/// Unlike Unity, ToJson does not fill nulls first, so a null string, array or nested object
		/// is written as null where Unity writes an empty value.
		/// </summary>
		public static string ToJson(object obj, bool prettyPrint)
		{
			if (obj == null) return "";
			return JsonConvert.SerializeObject(obj, prettyPrint ? Formatting.Indented : Formatting.None, settings);
		}

		public static T FromJson<T>(string json) => (T)FromJson(json, typeof(T));
		public static object FromJson(string json, Type type)
		{
			if (string.IsNullOrEmpty(json)) return null;
			if (typeof(Object).IsAssignableFrom(type)) throw new ArgumentException("Cannot deserialize JSON to new instances of type '" + type.Name + ".'");
			var obj = JsonConvert.DeserializeObject(json, type, settings);
			FillNulls(obj, 0);
			return obj;
		}

		public static void FromJsonOverwrite(string json, object objectToOverwrite)
		{
			if (string.IsNullOrEmpty(json) || objectToOverwrite == null) return;
			JsonConvert.PopulateObject(json, objectToOverwrite, settings);
			FillNulls(objectToOverwrite, 0);
		}

		internal static void FillNulls(object obj, int depth)
		{
			if (obj == null || depth > 7 || obj.GetType().IsPrimitive || obj is string) return;
			foreach (var f in UnityFieldResolver.Fields(obj.GetType()))
			{
				var v = f.GetValue(obj);
				var t = f.FieldType;
				if (v == null)
				{
					if (t.IsArray) v = Array.CreateInstance(t.GetElementType(), 0);
					else if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) v = Activator.CreateInstance(t);
					else if (t == typeof(string)) v = "";
					else if (SerialFields.IsSerializableClass(t)) v = SerialFields.New(t);
					else continue;
					f.SetValue(obj, v);
				}
				if (SerialFields.IsSerializableClass(t)) FillNulls(v, depth + 1);
				else if (v is IList list && !(v is Array a && a.GetType().GetElementType().IsPrimitive))
					foreach (var e in list) if (e != null && SerialFields.IsSerializableClass(e.GetType())) FillNulls(e, depth + 1);
			}
		}
	}

	internal sealed class UnityFieldResolver : DefaultContractResolver
	{
		static readonly Dictionary<Type, FieldInfo[]> cache = new Dictionary<Type, FieldInfo[]>();

		internal static FieldInfo[] Fields(Type type)
		{
			lock (cache)
			{
				if (cache.TryGetValue(type, out var f)) return f;
				var list = new List<FieldInfo>();
				for (var t = type; t != null && t != typeof(object) && t != typeof(Object) && t != typeof(ScriptableObject) && t != typeof(MonoBehaviour); t = t.BaseType)
					foreach (var fi in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
						if ((fi.Attributes & FieldAttributes.NotSerialized) == 0 && !fi.IsInitOnly && (fi.IsPublic || fi.IsDefined(typeof(SerializeField), true)) && Serializable(fi.FieldType))
							list.Add(fi);
				f = list.ToArray();
				cache[type] = f;
				return f;
			}
		}

		static bool Serializable(Type t)
		{
			if (t.IsArray) return t.GetArrayRank() == 1 && Element(t.GetElementType());
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return Element(t.GetGenericArguments()[0]);
			return Element(t);
		}

		static bool Element(Type t)
			=> t.IsPrimitive || t.IsEnum || t == typeof(string) || t == typeof(decimal)
				|| (t.IsValueType && ((t.Attributes & TypeAttributes.Serializable) != 0 || t.Namespace == "UnityEngine"))
				|| SerialFields.IsSerializableClass(t);

		protected override List<MemberInfo> GetSerializableMembers(Type objectType)
		{
			if (objectType.IsPrimitive || objectType == typeof(string) || typeof(IEnumerable).IsAssignableFrom(objectType)) return base.GetSerializableMembers(objectType);
			return Fields(objectType).Cast<MemberInfo>().ToList();
		}

		protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
		{
			var p = base.CreateProperty(member, memberSerialization);
			p.Readable = true;
			p.Writable = true;
			return p;
		}

		protected override JsonObjectContract CreateObjectContract(Type objectType)
		{
			var c = base.CreateObjectContract(objectType);
			if (!objectType.IsAbstract && !objectType.IsInterface) c.DefaultCreator = () => SerialFields.New(objectType);
			return c;
		}
	}
}
