// Part of the UnityEngine stand-in: a prefab or scene object that a job needs, in its plainest working form, as a JSON file
// under Resources: {"components": {"Full.Type.Name": {serialized fields}}, "children": {"name": {the same}}}. It starts
// blank, so what it doesn't name is a placeholder as in any blank prefab; a child that a component's reference already
// placed is taken by its name. An array of components or objects is named as a list of children's names.
using System;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace UnityEngine
{
	internal static class JsonPrefab
	{
		internal static GameObject Load(string name, string json)
		{
			var prefab = Blank.Prefab(name);
			Build(prefab, JObject.Parse(json));
			return prefab;
		}

		static void Build(GameObject go, JObject spec)
		{
			if (spec["components"] is JObject components)
				foreach (var component in components.Properties())
				{
					var c = go.GetComponent(FindType(component.Name));
					foreach (var f in SerialFields.Fields(c.GetType()))
						if (f.FieldType.IsArray && typeof(Object).IsAssignableFrom(f.FieldType.GetElementType()) && component.Value[f.Name] is JArray names)
						{
							var refs = Array.CreateInstance(f.FieldType.GetElementType(), names.Count);
							for (int i = 0; i < names.Count; i++)
							{
								var child = (go.transform.Find((string)names[i]) ?? Blank.Child(go, (string)names[i]).transform).gameObject;
								refs.SetValue(f.FieldType.GetElementType() == typeof(GameObject) ? child : (object)child.GetComponent(f.FieldType.GetElementType()), i);
							}
							f.SetValue(c, refs);
							((JObject)component.Value).Remove(f.Name);
						}
					JsonUtility.FromJsonOverwrite(component.Value.ToString(), c);
				}
			if (spec["children"] is JObject children)
				foreach (var child in children.Properties())
					Build((go.transform.Find(child.Name) ?? Blank.Child(go, child.Name).transform).gameObject, (JObject)child.Value);
		}

		static Type FindType(string name)
			=> AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(name)).FirstOrDefault(t => t != null)
				?? throw new ArgumentException("No type " + name + " for a JSON prefab");
	}
}
