// Replacement for MiniJSON's Json: parses and writes through Newtonsoft.Json, giving MiniJSON's shapes
// (Dictionary<string,object>, List<object>, long, double, string, bool, null; null for text that doesn't parse).
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace MiniJSON
{
	public static class Json
	{
		public static object Deserialize(string json)
		{
			if (json == null) return null;
			try
			{
				using (var reader = new JsonTextReader(new StringReader(json)) { DateParseHandling = DateParseHandling.None, FloatParseHandling = FloatParseHandling.Double })
				{
					var token = JToken.ReadFrom(reader);
					return reader.Read() ? null : Plain(token);
				}
			}
			catch (JsonException)
			{
				return null;
			}
		}

		static object Plain(JToken token)
		{
			switch (token)
			{
				case JObject o: return o.Properties().ToDictionary(p => p.Name, p => Plain(p.Value));
				case JArray a: return a.Select(Plain).ToList();
				case JValue v:
					switch (v.Value)
					{
						case long _: case double _: case string _: case bool _: case null: return v.Value;
						case System.Numerics.BigInteger b: return (double)b;
						default: return Convert.ToString(v.Value, System.Globalization.CultureInfo.InvariantCulture);
					}
				default: return null;
			}
		}

		public static string Serialize(object obj)
		{
			return Token(obj).ToString(Formatting.None);
		}

		// Maps and lists as JSON objects and arrays, numbers and bools as they are, anything else as its text.
		static JToken Token(object value)
		{
			switch (value)
			{
				case null: return JValue.CreateNull();
				case string s: return new JValue(s);
				case bool b: return new JValue(b);
				case char c: return new JValue(c.ToString());
				case IDictionary d:
					var o = new JObject();
					foreach (DictionaryEntry e in d) o[e.Key.ToString()] = Token(e.Value);
					return o;
				case IList l: return new JArray(l.Cast<object>().Select(Token));
				case float f: return new JValue((double)f);
				case double _: case decimal _: case int _: case uint _: case long _: case ulong _: case short _: case ushort _: case byte _: case sbyte _:
					return new JValue(value);
				default: return new JValue(value.ToString());
			}
		}
	}
}
