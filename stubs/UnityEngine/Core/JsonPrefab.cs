// Part of the UnityEngine stand-in: what the project's prefabs and scene authored that a job needs, in its plainest
// working form. Scenes and prefabs aren't written, so a placeholder that gets component T takes T's authored fields and
// children from Resources/Blank/<T's full name>.json:
//   {"fields": {serialized fields}, "children": {"name": {"components": {"Full.Type.Name": {fields}},
//     "events": {"Full.Type.Name.eventMember": "T's method" or ["T's method", "authored argument"]}
//     (for a method taking an engine object, the argument is the path of an object of the prefab, "" the authored object)
//     (an EventTrigger's member is the trigger type: "UnityEngine.EventSystems.EventTrigger.PointerDown"), "active": false (authored inactive), "tag": "MainCamera",
//     "children": {...}}}}
// and a prefab that only its path names (no one asks for its component) is Resources/<path>.json: {"components": ...,
// "events": ..., "children": ...} (its events call a method of its first component). A child that a component's
// reference already placed is taken by its name; children come in the file's order; what the file doesn't name stays blank.
// "references": {"field": "childName" or ["childName", ...]} (beside "fields") sets an object reference (or an array of
// them) to the named children or their components (for fields a placeholder can't fill: abstract types, arrays, lists);
// inside a child's component spec it names children of the authored object. In a component spec, "enabled": false leaves
// a behaviour disabled and "materials": ["shader name"] gives a renderer its materials. "rect": {"size": [w, h],
// "position": [x, y]} (beside "children") gives an object's RectTransform its size and anchored position.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json.Linq;
using UnityEngine.Events;

namespace UnityEngine
{
	internal static class JsonPrefab
	{
		static readonly Dictionary<(string, Type), JObject> specs = new Dictionary<(string, Type), JObject>();

		// T's authored file, read once (null where it has none).
		static JObject Spec(Type type)
		{
			var key = (Resources.Root, type);
			if (!specs.TryGetValue(key, out var spec))
			{
				var file = Resources.FindFile("Blank/" + type.FullName);
				specs[key] = spec = file == null ? null : JObject.Parse(File.ReadAllText(file));
			}
			return spec;
		}

		internal static void Authored(Component component, GameObject go)
		{
			var spec = Spec(component.GetType());
			if (spec == null) return;
			if (spec["fields"] != null) JsonUtility.FromJsonOverwrite(spec["fields"].ToString(), component);
			Build(go, spec, component);
			References(component, spec["references"], go);
		}

		static void References(Component component, JToken references, GameObject root)
		{
			if (references is JObject)
				foreach (var entry in ((JObject)references).Properties())
				{
					var field = SerialFields.Fields(component.GetType()).First(f => f.Name == entry.Name);
					bool list = field.FieldType.IsGenericType && field.FieldType.GetGenericTypeDefinition() == typeof(List<>);
					var type = field.FieldType.IsArray ? field.FieldType.GetElementType() : list ? field.FieldType.GetGenericArguments()[0] : field.FieldType;
					var items = (entry.Value is JArray a ? a : new JArray(entry.Value)).Select(n => Reference(root.transform.Find((string)n).gameObject, type)).ToArray();
					var array = Array.CreateInstance(type, items.Length);
					Array.Copy(items, array, items.Length);
					field.SetValue(component, field.FieldType.IsArray ? array : list ? Activator.CreateInstance(field.FieldType, array) : items[0]);
				}
		}

		// The children of T's placeholder that the prefab authored inactive ("active": false).
		internal static HashSet<string> Inactive(Type type)
		{
			var spec = Spec(type)?["children"] as JObject;
			return new HashSet<string>(spec == null ? new string[0] : spec.Properties().Where(p => (bool?)p.Value["active"] == false).Select(p => p.Name));
		}

		internal static GameObject Prefab(string name, string json)
		{
			var prefab = Blank.Prefab(name);
			Build(prefab, JObject.Parse(json), null);
			return prefab;
		}

		static void Build(GameObject go, JObject spec, Component owner, GameObject root = null)
		{
			root = root ?? go;
			if (spec["tag"] != null) go.tag = (string)spec["tag"];
			if (spec["rect"] is JObject rect)
			{
				var rt = (RectTransform)go.transform;
				if (rect["size"] is JArray size) rt.sizeDelta = new Vector2((float)size[0], (float)size[1]);
				if (rect["position"] is JArray position) rt.anchoredPosition = new Vector2((float)position[0], (float)position[1]);
			}
			if (spec["components"] is JObject components)
				foreach (var component in components.Properties())
				{
					var added = go.GetComponent(FindType(component.Name));
					JsonUtility.FromJsonOverwrite(component.Value.ToString(), added);
					References(added, component.Value["references"], root);
					if (added is Behaviour b && component.Value["enabled"] != null) b.enabled = (bool)component.Value["enabled"];
					if (added is Renderer r && component.Value["materials"] is JArray shaders)
						r.sharedMaterials = shaders.Select(name => new Material(Shader.Find((string)name))).ToArray();
					owner = owner ?? added;
				}
			if (spec["events"] is JObject events)
				foreach (var call in events.Properties())
				{
					int dot = call.Name.LastIndexOf('.');
					var component = go.GetComponent(FindType(call.Name.Substring(0, dot)));
					string name = call.Name.Substring(dot + 1);
					UnityEventBase unityEvent;
					if (component is EventSystems.EventTrigger trigger)
					{
						var entry = new EventSystems.EventTrigger.Entry { eventID = (EventSystems.EventTriggerType)Enum.Parse(typeof(EventSystems.EventTriggerType), name) };
						trigger.triggers.Add(entry);
						unityEvent = entry.callback;
					}
					else
					{
						var member = component.GetType().GetProperty(name, BindingFlags.Instance | BindingFlags.Public);
						unityEvent = (UnityEventBase)(member != null ? member.GetValue(component) : component.GetType().GetField(name).GetValue(component));
					}
					var authored = call.Value as JArray;
					string method = (string)(authored?[0] ?? call.Value), argument = (string)authored?[1];
					// A method taking an engine object: its argument names an object of the prefab by path ("" the authored object).
					var parameter = argument == null ? null : owner.GetType().GetMethod(method)?.GetParameters().FirstOrDefault()?.ParameterType;
					var objectArgument = typeof(Object).IsAssignableFrom(parameter) ? (Object)Reference(argument == "" ? root : root.transform.Find(argument).gameObject, parameter) : null;
					unityEvent.m_PersistentCalls.Add(new PersistentCall { target = owner, method = method, argument = objectArgument == null ? argument : null, objectArgument = objectArgument });
				}
			if (spec["children"] is JObject children)
				foreach (var entry in children.Properties())
				{
					var child = (go.transform.Find(entry.Name) ?? Blank.Child(go, entry.Name).transform).gameObject;
					child.transform.SetAsLastSibling();
					if ((bool?)entry.Value["active"] == false) child.SetActive(false);
					Build(child, (JObject)entry.Value, owner, root);
				}
		}

		static object Reference(GameObject child, Type type) => type == typeof(GameObject) ? child : (object)child.GetComponent(type);

		static Type FindType(string name)
			=> AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(name)).FirstOrDefault(t => t != null)
				?? throw new ArgumentException("No type " + name + " in an authored prefab");
	}
}
