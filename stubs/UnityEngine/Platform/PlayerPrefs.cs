// Stand-in for UnityEngine's PlayerPrefs (in memory, saved as JSON to a file under Application.persistentDataPath).
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

namespace UnityEngine
{
	public static partial class PlayerPrefs
	{
		static Dictionary<string, object> values;

		static string FilePath => Path.Combine(Application.persistentDataPath, "playerprefs.json");

		static Dictionary<string, object> Values
		{
			get
			{
				if (values != null) return values;
				values = new Dictionary<string, object>();
				if (File.Exists(FilePath))
				{
					var loaded = JsonConvert.DeserializeObject<Dictionary<string, object>>(File.ReadAllText(FilePath));
					if (loaded != null)
						foreach (var kv in loaded)
							values[kv.Key] = kv.Value is long l ? (object)(int)l : kv.Value is double d ? (object)(float)d : kv.Value;
				}
				return values;
			}
		}

		public static void SetInt(string key, int value) => Values[key] = value;
		public static void SetFloat(string key, float value) => Values[key] = value;
		public static void SetString(string key, string value) => Values[key] = value ?? "";
		public static int GetInt(string key) => GetInt(key, 0);
		public static int GetInt(string key, int defaultValue) => Values.TryGetValue(key, out var v) && v is int i ? i : defaultValue;
		public static float GetFloat(string key) => GetFloat(key, 0f);
		public static float GetFloat(string key, float defaultValue) => Values.TryGetValue(key, out var v) && v is float f ? f : defaultValue;
		public static string GetString(string key) => GetString(key, "");
		public static string GetString(string key, string defaultValue) => Values.TryGetValue(key, out var v) && v is string s ? s : defaultValue;
		public static bool HasKey(string key) => Values.ContainsKey(key);
		public static void DeleteKey(string key) => Values.Remove(key);
		public static void DeleteAll() => Values.Clear();
		/// <summary>
		/// Only Save writes the file; unlike Unity, nothing is saved on quit, so values set without
		/// a Save are lost when the process ends.
		/// </summary>
		public static void Save() => File.WriteAllText(FilePath, JsonConvert.SerializeObject(Values));

		// Forgets the in-memory values so the next read loads the file again (for tests).
		internal static void Reset() => values = null;
	}
}
