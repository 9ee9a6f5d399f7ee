// Stand-in for UnityEngine's Object (identity, "fake null", Instantiate, Destroy, Find).
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public partial class Object
	{
		static int nextId;
		[NonSerialized] internal int instanceId = ++nextId;
		[NonSerialized] internal bool destroyed;
		[NonSerialized] string m_Name = "";

		public string name
		{
			get => GetName();
			set => SetName(value);
		}

		internal virtual string GetName() => m_Name;
		internal virtual void SetName(string value) { m_Name = value ?? ""; }

		public HideFlags hideFlags { get; set; }

		public int GetInstanceID() => instanceId;

		public override string ToString() => $"{name} ({GetType().FullName})";
		public override bool Equals(object other) => other is Object o ? this == o : (other == null && destroyed);
		public override int GetHashCode() => instanceId;

		internal static bool IsNull(Object o) => ReferenceEquals(o, null) || o.destroyed;

		public static bool operator ==(Object a, Object b)
		{
			bool an = IsNull(a), bn = IsNull(b);
			if (an || bn) return an && bn;
			return ReferenceEquals(a, b);
		}
		public static bool operator !=(Object a, Object b) => !(a == b);
		public static implicit operator bool(Object o) => !IsNull(o);

		public static Object Instantiate(Object original) => Cloner.Instantiate(original, null, false, null, null);
		public static Object Instantiate(Object original, Transform parent) => Cloner.Instantiate(original, parent, false, null, null);
		public static Object Instantiate(Object original, Transform parent, bool instantiateInWorldSpace) => Cloner.Instantiate(original, parent, instantiateInWorldSpace, null, null);
		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) => Cloner.Instantiate(original, null, false, position, rotation);
		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation, Transform parent) => Cloner.Instantiate(original, parent, false, position, rotation);
		public static T Instantiate<T>(T original) where T : Object => (T)Cloner.Instantiate(original, null, false, null, null);
		public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)Cloner.Instantiate(original, parent, false, null, null);
		public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object => (T)Cloner.Instantiate(original, parent, worldPositionStays, null, null);
		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object => (T)Cloner.Instantiate(original, null, false, position, rotation);
		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object => (T)Cloner.Instantiate(original, parent, false, position, rotation);

		public static void Destroy(Object obj) => Destroy(obj, 0f);
		public static void Destroy(Object obj, float t)
		{
			if (IsNull(obj)) return;
			Engine.QueueDestroy(obj, t);
		}
		public static void DestroyImmediate(Object obj) => DestroyImmediate(obj, false);
		/// <summary>
		/// allowDestroyingAssets is ignored: an asset is destroyed here, where Unity refuses with
		/// an error unless it is true.
		/// </summary>
		public static void DestroyImmediate(Object obj, bool allowDestroyingAssets)
		{
			if (IsNull(obj)) return;
			Engine.DestroyNow(obj);
		}
		public static void DestroyObject(Object obj) => Destroy(obj);
		public static void DestroyObject(Object obj, float t) => Destroy(obj, t);

		public static void DontDestroyOnLoad(Object target)
		{
			var go = target as GameObject ?? (target as Component)?.gameObject;
			// Only a flag on the root is set in this stub; Unity also moves the root into its
			// DontDestroyOnLoad scene.
			if (go != null) go.transform.root.gameObject.dontDestroyOnLoad = true;
		}

		public static T FindObjectOfType<T>() where T : Object => (T)FindObjectOfType(typeof(T));
		public static Object FindObjectOfType(Type type) => FindObjectsOfType(type).FirstOrDefault();
		public static T[] FindObjectsOfType<T>() where T : Object => FindObjectsOfType(typeof(T)).Cast<T>().ToArray();
		public static Object[] FindObjectsOfType(Type type)
		{
			var found = new List<Object>();
			foreach (var go in Engine.gameObjects.ToArray())
			{
				if (go.destroyed || !go.activeInHierarchy) continue;
				if (type.IsInstanceOfType(go)) found.Add(go);
				foreach (var c in go.components)
					if (!c.destroyed && type.IsInstanceOfType(c)) found.Add(c);
			}
			foreach (var so in Engine.scriptableObjects)
				if (!so.destroyed && type.IsInstanceOfType(so)) found.Add(so);
			return found.ToArray();
		}
	}
}
