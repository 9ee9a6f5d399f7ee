// Stand-in for UnityEngine's ScriptableObject (data asset; Awake/OnEnable on creation).
using System;

namespace UnityEngine
{
	public partial class ScriptableObject : Object
	{
		public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));
		public static ScriptableObject CreateInstance(string className)
		{
			foreach (var asm in AppDomain.CurrentDomain.GetAssemblies())
				foreach (var t in asm.GetTypes())
					if ((t.Name == className || t.FullName == className) && typeof(ScriptableObject).IsAssignableFrom(t))
						return CreateInstance(t);
			// Unknown names give null without Unity's logged error.
			return null;
		}
		public static ScriptableObject CreateInstance(Type type)
		{
			var so = (ScriptableObject)Activator.CreateInstance(type, true);
			so.name = "";
			Engine.scriptableObjects.Add(so);
			Messages.Send(so, "Awake", null);
			Messages.Send(so, "OnEnable", null);
			return so;
		}

		public void SetDirty() { }
	}
}
