// Part of the UnityEngine stand-in: what the project's prefabs and scene authored for a component that a job needs, in its
// plainest working form. Scenes and prefabs aren't written, so a placeholder that gets component T takes T's authored
// fields and children from Resources/Blank/<T's full name>.json:
//   {"fields": {serialized fields}, "children": {"name": {"components": {"Full.Type.Name": {fields}}, "children": {...}}}}
// A child that a component's reference already placed is taken by its name; children come in the file's order; what the
// file doesn't name stays blank. An array of references is authored as the names of children of the component's object.
using System;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace UnityEngine
{
	internal static class JsonPrefab
	{
		internal static void Authored(Component component, GameObject go)
		{
			var file = Resources.FindFile("Blank/" + component.GetType().FullName);
			if (file == null) return;
			var spec = JObject.Parse(File.ReadAllText(file));
			if (spec["fields"] != null) JsonUtility.FromJsonOverwrite(spec["fields"].ToString(), component);
			Children(go, spec);
			foreach (var f in SerialFields.Fields(component.GetType()))
				if (f.FieldType.IsArray && typeof(Object).IsAssignableFrom(f.FieldType.GetElementType()) && spec["fields"]?[f.Name] is JArray names)
				{
					var type = f.FieldType.GetElementType();
					var refs = Array.CreateInstance(type, names.Count);
					for (int i = 0; i < names.Count; i++)
					{
						var child = (go.transform.Find((string)names[i]) ?? Blank.Child(go, (string)names[i]).transform).gameObject;
						refs.SetValue(type == typeof(GameObject) ? child : (object)child.GetComponent(type), i);
					}
					f.SetValue(component, refs);
				}
		}

		static void Children(GameObject go, JObject spec)
		{
			if (!(spec["children"] is JObject children)) return;
			foreach (var entry in children.Properties())
			{
				var child = (go.transform.Find(entry.Name) ?? Blank.Child(go, entry.Name).transform).gameObject;
				child.transform.SetAsLastSibling();
				if (entry.Value["components"] is JObject components)
					foreach (var component in components.Properties())
						JsonUtility.FromJsonOverwrite(component.Value.ToString(), child.GetComponent(FindType(component.Name)));
				Children(child, (JObject)entry.Value);
			}
		}

		static Type FindType(string name)
			=> AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(name)).FirstOrDefault(t => t != null)
				?? throw new ArgumentException("No type " + name + " in an authored prefab");
	}
}
