// Part of the UnityEngine stand-in: what the project's prefabs and scene authored for a component that a job needs, in its
// plainest working form. Scenes and prefabs aren't written, so a placeholder that gets component T takes T's authored
// fields and children from Resources/Blank/<T's full name>.json:
//   {"fields": {serialized fields}, "children": {"name": {"components": {"Full.Type.Name": {fields}}, "children": {...}}}}
// "references": {"field": "childName" or ["childName", ...]} sets an object reference (or an array of them) to the named
// children or their components (for fields a placeholder can't fill: abstract types, arrays).
// A child that a component's reference already placed is taken by its name; children come in the file's order; what the
// file doesn't name stays blank.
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
			if (spec["references"] is JObject references)
				foreach (var entry in references.Properties())
				{
					var field = SerialFields.Fields(component.GetType()).First(f => f.Name == entry.Name);
					var type = field.FieldType.IsArray ? field.FieldType.GetElementType() : field.FieldType;
					var items = (entry.Value is JArray a ? a : new JArray(entry.Value)).Select(n => Reference(go.transform.Find((string)n).gameObject, type)).ToArray();
					var array = Array.CreateInstance(type, items.Length);
					Array.Copy(items, array, items.Length);
					field.SetValue(component, field.FieldType.IsArray ? array : items[0]);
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

		static object Reference(GameObject child, Type type) => type == typeof(GameObject) ? child : (object)child.GetComponent(type);

		static Type FindType(string name)
			=> AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(name)).FirstOrDefault(t => t != null)
				?? throw new ArgumentException("No type " + name + " in an authored prefab");
	}
}
