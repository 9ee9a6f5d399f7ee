/*
 * Converts objects to and from JSON with Json.NET, writing type names into objects so that
 * Deserialize can rebuild concrete types behind its plain object result. It also builds quoted,
 * escaped JavaScript string literals by hand.
 */
using System.Runtime.Serialization.Formatters;
using System.Text;
using Newtonsoft.Json;

namespace Pellabex.Utils
{
    public class SerializationUtils
	{
		public static string Serialize(object obj, bool indented)
		{
			// Objects carry a "$type" entry with short assembly names, reference loops are dropped
			// on write instead of throwing, and no reference ids are written. Deserialize uses the
			// same settings, so the output round-trips.
			JsonSerializerSettings jsonSerializerSettings = new JsonSerializerSettings
			{
				TypeNameAssemblyFormat = FormatterAssemblyStyle.Simple,
				PreserveReferencesHandling = PreserveReferencesHandling.None,
				ReferenceLoopHandling = ReferenceLoopHandling.Ignore,
				TypeNameHandling = TypeNameHandling.Objects,
			};
			return JsonConvert.SerializeObject(obj,indented ? Formatting.Indented : Formatting.None,jsonSerializerSettings);
		}

		public static object Deserialize(string json)
		{
			JsonSerializerSettings jsonSerializerSettings = new JsonSerializerSettings
			{
				TypeNameAssemblyFormat = FormatterAssemblyStyle.Simple,
				PreserveReferencesHandling = PreserveReferencesHandling.None,
				ReferenceLoopHandling = ReferenceLoopHandling.Ignore,
				TypeNameHandling = TypeNameHandling.Objects,
			};
			return JsonConvert.DeserializeObject(json, jsonSerializerSettings);
		}

        /// <summary>
        /// Wraps the result in double quotes; a null s throws as soon as the loop starts.
        /// </summary>
        public static string EncodeJsString(string s)
        {
            var sb = new StringBuilder();
            sb.Append("\"");
            foreach (char c in s)
            {
                switch (c)
                {
                    case '\"':
                        sb.Append("\\\"");
                        break;
                    case '\\':
                        sb.Append("\\\\");
                        break;
                    case '\b':
                        sb.Append("\\b");
                        break;
                    case '\f':
                        sb.Append("\\f");
                        break;
                    case '\n':
                        sb.Append("\\n");
                        break;
                    case '\r':
                        sb.Append("\\r");
                        break;
                    case '\t':
                        sb.Append("\\t");
                        break;
                    default:
                        int i = c;
                        if (i < 32 || i > 127)
                        {
                            sb.AppendFormat("\\u{0:X04}", i);
                        }
                        else
                        {
                            sb.Append(c);
                        }
                        break;
                }
            }

            sb.Append("\"");
            return sb.ToString();
        }
    }
}
