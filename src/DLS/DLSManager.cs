using System;
using System.Collections.Generic;
using MiniJSON;
using UnityEngine;

namespace Pellabex.DLS
{
	/// <summary>
	/// The DLS scripting engine. Game code registers named actions (delegates); DLS data (JSON,
	/// from the server or a TextAsset) adds scripted rules, each waiting for an event:
	/// <code>
	/// {"actions": [{
	///   "event": "ON_MAIN_MENU_ENTER",
	///   "conditions": [{"type": "flag", "var": "Victories", "op": "lt", "value": 1},
	///                  {"or": [{"type": "model", "var": "Fighter.Level", "op": "gte", "value": 2},
	///                          {"type": "event", "var": "id", "op": "eq", "value": "intro"}]}],
	///   "set": [{"flag": "menu_seen", "value": 1, "persistent": true}],
	///   "clear": ["other_flag"],
	///   "calls": [{"action": "MainMenu.EnableFightButtonPulse", "args": [], "eventArg": "id"}],
	///   "random": 1, "times": 1, "delay": 0 }]}
	/// </code>
	/// op is one of eq, ne, lt, gt, lte, gte, null, nnull; random (default 1) is the chance to
	/// run, times (default -1: always) how often, delay the real seconds before the calls.
	/// DispatchEvent runs the rules of the event, then sets and clears the flags of those that
	/// ran. Flags are plain values; persistent ones are kept in PlayerPrefs.
	/// </summary>
	public static class DLSManager
	{
		private const string PERSISTENT_FLAGS_KEY = "dls:flags";

		private static Dictionary<string, Delegate> registeredActions = new Dictionary<string, Delegate>();
		private static Dictionary<string, List<DLSAction>> eventActions = new Dictionary<string, List<DLSAction>>();
		private static Dictionary<string, object> flags = new Dictionary<string, object>();
		private static Dictionary<string, object> persistentFlags;

		public static bool LogEnabled { get; set; }

		/// <summary>
		/// The object "model" conditions read their paths from (the user).
		/// </summary>
		public static object Model { get; private set; }

		public static void Init(object model)
		{
			Model = model;
			LoadPersistentFlags();
			foreach (KeyValuePair<string, object> flag in persistentFlags)
			{
				flags[flag.Key] = flag.Value;
			}
		}

		/// <summary>
		/// Drops the scripted rules and the flags that are not persistent.
		/// </summary>
		public static void Reset()
		{
			ResetDLSActions();
			LoadPersistentFlags();
			flags = new Dictionary<string, object>(persistentFlags);
		}

		/// <summary>
		/// Drops the scripted rules; flags stay.
		/// </summary>
		public static void ResetDLSActions()
		{
			eventActions.Clear();
		}

		#region Registered actions

		public static void RegisterAction(string name, Action action) { Register(name, action); }
		public static void RegisterAction<T1>(string name, Action<T1> action) { Register(name, action); }
		public static void RegisterAction<T1, T2>(string name, Action<T1, T2> action) { Register(name, action); }
		public static void RegisterAction<T1, T2, T3>(string name, Action<T1, T2, T3> action) { Register(name, action); }
		public static void RegisterAction<T1, T2, T3, T4>(string name, Action<T1, T2, T3, T4> action) { Register(name, action); }
		public static void RegisterAction<T1, T2, T3, T4, T5>(string name, Action<T1, T2, T3, T4, T5> action) { Register(name, action); }
		public static void RegisterAction<T1, T2, T3, T4, T5, T6>(string name, Action<T1, T2, T3, T4, T5, T6> action) { Register(name, action); }
		public static void RegisterAction<T1, T2, T3, T4, T5, T6, T7>(string name, Action<T1, T2, T3, T4, T5, T6, T7> action) { Register(name, action); }
		public static void RegisterAction<T1, T2, T3, T4, T5, T6, T7, T8>(string name, Action<T1, T2, T3, T4, T5, T6, T7, T8> action) { Register(name, action); }
		public static void RegisterAction<T1, T2, T3, T4, T5, T6, T7, T8, T9>(string name, Action<T1, T2, T3, T4, T5, T6, T7, T8, T9> action) { Register(name, action); }

		/// <summary>
		/// A later registration under the same name replaces the earlier one.
		/// </summary>
		private static void Register(string name, Delegate action)
		{
			registeredActions[name] = action;
		}

		public static void Unregister(string name)
		{
			registeredActions.Remove(name);
		}

		/// <summary>
		/// Calls the action registered under the name. Arguments are converted to its parameter
		/// types; missing ones take the method's defaults. With eventArg set, that event
		/// parameter's value is passed as one more argument.
		/// </summary>
		public static void CallAction(string name, object[] args, string eventArg, Dictionary<string, object> eventData = null)
		{
			Delegate action;
			if (!registeredActions.TryGetValue(name, out action))
			{
				Debug.LogWarning(string.Format("DLSManager.CallAction action {0} is not registered", name));
				return;
			}

			List<object> given = new List<object>(args ?? new object[0]);
			if (!string.IsNullOrEmpty(eventArg) && eventData != null && eventData.ContainsKey(eventArg))
			{
				given.Add(eventData[eventArg]);
			}

			System.Reflection.ParameterInfo[] parameters = action.Method.GetParameters();
			object[] values = new object[parameters.Length];
			for (int i = 0; i < parameters.Length; i++)
			{
				Type type = parameters[i].ParameterType;
				if (i < given.Count && given[i] != null)
				{
					values[i] = Reflection.Reflection.ConvertValue(given[i], type);
				}
				else if (i >= given.Count && parameters[i].HasDefaultValue)
				{
					values[i] = parameters[i].DefaultValue;
				}
				else
				{
					values[i] = type.IsValueType ? Activator.CreateInstance(type) : null;
				}
			}

			if (LogEnabled)
			{
				Debug.Log(string.Format("DLSManager.CallAction {0} ({1})", name, string.Join(", ", values)));
			}
			action.DynamicInvoke(values);
		}

		#endregion

		#region Events

		public static void DispatchEvent(string eventName, Dictionary<string, object> eventData = null)
		{
			if (LogEnabled)
			{
				Debug.Log("DLSManager.DispatchEvent " + eventName);
			}

			List<DLSAction> actions;
			if (string.IsNullOrEmpty(eventName) || !eventActions.TryGetValue(eventName, out actions))
			{
				return;
			}

			// Rules added or removed by the calls take effect from the next dispatch.
			List<DLSAction> processed = new List<DLSAction>(actions);
			foreach (DLSAction action in processed)
			{
				if (action.Process(eventData))
				{
					actions.Remove(action);
				}
			}
			foreach (DLSAction action in processed)
			{
				if (action.ExecutedOnLastProcess)
				{
					action.ProcessFlags();
				}
			}
		}

		#endregion

		#region Flags

		public static object GetFlag(string flag)
		{
			object value;
			return flags.TryGetValue(flag, out value) ? value : null;
		}

		public static void SetFlag(string flag, object value, bool persistent = false)
		{
			flags[flag] = value;
			if (persistent)
			{
				LoadPersistentFlags();
				persistentFlags[flag] = value;
				SavePersistentFlags();
			}
		}

		public static void ClearFlag(string flag)
		{
			flags.Remove(flag);
			LoadPersistentFlags();
			if (persistentFlags.Remove(flag))
			{
				SavePersistentFlags();
			}
		}

		private static void LoadPersistentFlags()
		{
			if (persistentFlags == null)
			{
				persistentFlags = Json.Deserialize(PlayerPrefs.GetString(PERSISTENT_FLAGS_KEY, "{}")) as Dictionary<string, object>
					?? new Dictionary<string, object>();
			}
		}

		private static void SavePersistentFlags()
		{
			PlayerPrefs.SetString(PERSISTENT_FLAGS_KEY, Json.Serialize(persistentFlags));
			PlayerPrefs.Save();
		}

		#endregion

		#region Data

		/// <summary>
		/// Adds the rules of the DLS data to the ones held.
		/// </summary>
		public static void ProcessDLSData(string data)
		{
			Dictionary<string, object> root = Json.Deserialize(data) as Dictionary<string, object>;
			if (root == null || !(root.ContainsKey("actions")))
			{
				Debug.LogError("DLSManager.ProcessDLSData wrong DLS data format");
				return;
			}

			foreach (object item in (List<object>)root["actions"])
			{
				Dictionary<string, object> rule = (Dictionary<string, object>)item;
				string eventName = (string)rule["event"];
				if (!eventActions.ContainsKey(eventName))
				{
					eventActions[eventName] = new List<DLSAction>();
				}
				eventActions[eventName].Add(ParseAction(rule));
			}
		}

		/// <summary>
		/// Runs one call given as DLS data, e.g. {"action": "NewsFeed.Close", "args": []}.
		/// </summary>
		public static void ProcessDLSCall(string call)
		{
			Dictionary<string, object> data = Json.Deserialize(call) as Dictionary<string, object>;
			if (data == null)
			{
				Debug.LogError("DLSManager.ProcessDLSCall wrong DLS call format: " + call);
				return;
			}
			ParseCall(data).Call(null);
		}

		private static DLSAction ParseAction(Dictionary<string, object> rule)
		{
			List<IDLSCondition> conditions = new List<IDLSCondition>();
			foreach (object condition in List(rule, "conditions"))
			{
				Dictionary<string, object> conditionData = (Dictionary<string, object>)condition;
				if (conditionData.ContainsKey("or"))
				{
					List<DLSCondition> any = new List<DLSCondition>();
					foreach (object inner in (List<object>)conditionData["or"])
					{
						any.Add(ParseCondition((Dictionary<string, object>)inner));
					}
					conditions.Add(new DLSMultipleOrCondition(any.ToArray()));
				}
				else
				{
					conditions.Add(ParseCondition(conditionData));
				}
			}

			List<DLSFlagSet> flagSets = new List<DLSFlagSet>();
			foreach (object set in List(rule, "set"))
			{
				Dictionary<string, object> setData = (Dictionary<string, object>)set;
				flagSets.Add(new DLSFlagSet((string)setData["flag"], Value(setData, "value", null), Convert.ToBoolean(Value(setData, "persistent", false))));
			}

			List<string> flagClears = new List<string>();
			foreach (object clear in List(rule, "clear"))
			{
				flagClears.Add((string)clear);
			}

			List<DLSCall> calls = new List<DLSCall>();
			foreach (object call in List(rule, "calls"))
			{
				calls.Add(ParseCall((Dictionary<string, object>)call));
			}

			return new DLSAction(conditions.ToArray(), flagSets.ToArray(), flagClears.ToArray(), calls,
				Convert.ToSingle(Value(rule, "random", 1f)), Convert.ToInt32(Value(rule, "times", -1)), Convert.ToSingle(Value(rule, "delay", 0f)));
		}

		private static DLSCondition ParseCondition(Dictionary<string, object> data)
		{
			DLSCondition.VarType varType = (DLSCondition.VarType)Enum.Parse(typeof(DLSCondition.VarType), (string)data["type"], true);
			DLSCondition.Operator op = (DLSCondition.Operator)Enum.Parse(typeof(DLSCondition.Operator), (string)data["op"], true);
			return new DLSCondition((string)data["var"], varType, op, Value(data, "value", null));
		}

		private static DLSCall ParseCall(Dictionary<string, object> data)
		{
			return new DLSCall((string)data["action"], List(data, "args").ToArray(), Value(data, "eventArg", null) as string);
		}

		private static List<object> List(Dictionary<string, object> data, string key)
		{
			return data.ContainsKey(key) && data[key] is List<object> ? (List<object>)data[key] : new List<object>();
		}

		private static object Value(Dictionary<string, object> data, string key, object defaultValue)
		{
			return data.ContainsKey(key) ? data[key] : defaultValue;
		}

		#endregion
	}
}
