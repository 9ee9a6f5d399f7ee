using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json.Linq;
using Pellabex.Assets;
using Pellabex.Quaneno.Net;
using UnityEngine;

namespace Pellabex.Quaneno
{
    /// <summary>
    /// Holds the static model: every SM* row by type and id. The model is downloaded from
    /// static_base_uri + static_model_path (a format string given the version) as a JSON object of
    /// type name (e.g. "SMTactic") to a list of rows. A row names the SM class's protected fields;
    /// a field typed SMxxx or SMxxx[] holds ids, resolved to the rows of that type once every row
    /// exists.
    /// </summary>
    public static class StaticModelManager
    {
        public delegate void StaticModelEventHandler();

        public static event StaticModelEventHandler OnInit;
        public static event StaticModelEventHandler OnError;
        public static event StaticModelEventHandler OnRefresh;
        public static event StaticModelEventHandler OnRefreshError;

        private const BindingFlags FIELD_FLAGS = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

        /// <summary>
        /// SM type to its Dictionary&lt;string, T&gt;. The dictionaries are kept across a refresh
        /// (cleared and filled again), so instances bound elsewhere see the new rows.
        /// </summary>
        private static readonly Dictionary<Type, IDictionary> models = new Dictionary<Type, IDictionary>();

        private static int pendingVersion;

        public static int Version { get; private set; }

        public static void Init(int version)
        {
            Load(version, false);
        }

        public static void Refresh(int version)
        {
            Load(version, true);
        }

        private static void Load(int version, bool refresh)
        {
            pendingVersion = version;
            string staticBaseUri = ConfigManager.GetConfig<string>("static_base_uri");
            string staticModelPath = ConfigManager.GetConfig<string>("static_model_path");
            string url = string.Format(staticBaseUri + staticModelPath, version);

            AssetDownloader assetDownloader = new AssetDownloader("static_model", url, AssetDownloaderMode.LoadOnly, AssetManager.DownloadRetries);
            assetDownloader.OnComplete += refresh ? (AssetDownloader.OnCompleteEventHandler)RefreshDownloaderOnComplete : InitDownloaderOnComplete;
            assetDownloader.Download();
        }

        private static void InitDownloaderOnComplete(AssetDownloader source, bool failed)
        {
            source.OnComplete -= InitDownloaderOnComplete;
            if (!failed && Process(source.Data as string))
            {
                OnInit?.Invoke();
            }
            else
            {
                OnError?.Invoke();
            }
        }

        private static void RefreshDownloaderOnComplete(AssetDownloader source, bool failed)
        {
            source.OnComplete -= RefreshDownloaderOnComplete;
            if (!failed && Process(source.Data as string))
            {
                OnRefresh?.Invoke();
            }
            else
            {
                OnRefreshError?.Invoke();
            }
        }

        private static bool Process(string data)
        {
            try
            {
                Populate(JObject.Parse(data));
            }
            catch (Exception e)
            {
                Debug.LogError("Static model could not be read: " + e.Message);
                return false;
            }
            Version = pendingVersion;
            return true;
        }

        /// <summary>
        /// Creates every row first and fills the fields after, so references to rows of any type
        /// (also later rows of the same type) resolve.
        /// </summary>
        private static void Populate(JObject data)
        {
            foreach (IDictionary model in models.Values)
            {
                model.Clear();
            }

            var rows = new List<KeyValuePair<object, JObject>>();
            foreach (JProperty typeRows in data.Properties())
            {
                Type type = GetModelType(typeRows.Name);
                if (type == null)
                {
                    Debug.LogWarning("Static model type not found: " + typeRows.Name);
                    continue;
                }
                foreach (JObject row in typeRows.Value.Children<JObject>())
                {
                    object instance = Activator.CreateInstance(type);
                    string id = (string)row["id"];
                    type.GetField("id", FIELD_FLAGS).SetValue(instance, id);
                    GetModel(type).Add(id, instance);
                    rows.Add(new KeyValuePair<object, JObject>(instance, row));
                }
            }

            foreach (KeyValuePair<object, JObject> row in rows)
            {
                foreach (JProperty property in row.Value.Properties())
                {
                    SetField(row.Key, property.Name, property.Value);
                }
            }
        }

        private static Type GetModelType(string typeName)
        {
            Type type = Type.GetType(typeName) ?? Type.GetType(typeof(StaticModelManager).Namespace + "." + typeName);
            return type != null && typeof(IStaticModel).IsAssignableFrom(type) ? type : null;
        }

        /// <summary>
        /// The Dictionary&lt;string, T&gt; of a type, made empty on first use.
        /// </summary>
        private static IDictionary GetModel(Type type)
        {
            if (!models.TryGetValue(type, out IDictionary model))
            {
                model = (IDictionary)Activator.CreateInstance(typeof(Dictionary<,>).MakeGenericType(typeof(string), type));
                models.Add(type, model);
            }
            return model;
        }

        private static void SetField(object instance, string fieldName, JToken value)
        {
            FieldInfo field = instance.GetType().GetField(fieldName, FIELD_FLAGS);
            if (field == null)
            {
                Debug.LogWarning("Static model field not found: " + instance.GetType().Name + "." + fieldName);
                return;
            }
            field.SetValue(instance, ToFieldValue(field.FieldType, value));
        }

        private static object ToFieldValue(Type fieldType, JToken value)
        {
            if (value == null || value.Type == JTokenType.Null)
            {
                return null;
            }
            if (typeof(IStaticModel).IsAssignableFrom(fieldType))
            {
                return GetModel(fieldType)[(string)value];
            }
            if (fieldType.IsArray && typeof(IStaticModel).IsAssignableFrom(fieldType.GetElementType()))
            {
                Type elementType = fieldType.GetElementType();
                JToken[] ids = value.Children().ToArray();
                Array array = Array.CreateInstance(elementType, ids.Length);
                for (int i = 0; i < ids.Length; i++)
                {
                    array.SetValue(ToFieldValue(elementType, ids[i]), i);
                }
                return array;
            }
            return value.ToObject(fieldType);
        }

        /// <summary>
        /// Patches one field of one row. typeName is the SM class name (with or without
        /// namespace), propertyName the property or its field, propertyValue JSON (ids for
        /// references) or a plain string.
        /// </summary>
        public static void ProcessOverrides(OverrideData[] overrides)
        {
            foreach (OverrideData data in overrides)
            {
                Type type = GetModelType(data.typeName);
                object instance = type != null ? GetModel(type)[data.id] : null;
                if (instance == null)
                {
                    Debug.LogWarning("Static model override target not found: " + data.typeName + " " + data.id);
                    continue;
                }
                string fieldName = data.propertyName;
                if (type.GetField(fieldName, FIELD_FLAGS) == null)
                {
                    fieldName = char.ToLowerInvariant(fieldName[0]) + fieldName.Substring(1);
                }
                JToken value;
                try
                {
                    value = JToken.Parse(data.propertyValue);
                }
                catch (Newtonsoft.Json.JsonException)
                {
                    value = new JValue(data.propertyValue);
                }
                SetField(instance, fieldName, value);
            }
        }

        public static Dictionary<string, T> GetStaticModel<T>()
        {
            return (Dictionary<string, T>)GetModel(typeof(T));
        }

        /// <summary>
        /// Null (default) when there is no row with this id.
        /// </summary>
        public static T GetStaticModelObject<T>(string id) where T : IStaticModel
        {
            T result;
            GetStaticModel<T>().TryGetValue(id, out result);
            return result;
        }

        /// <summary>
        /// The first row of the type whose property equals value, or null.
        /// </summary>
        public static object GetStaticModelObjectByProperty(string typeFullName, string propertyName, object value)
        {
            return FindByProperty(typeFullName, propertyName, value).FirstOrDefault();
        }

        public static T GetStaticModelObjectByProperty<T>(string propertyName, object value)
        {
            return (T)GetStaticModelObjectByProperty(typeof(T).FullName, propertyName, value);
        }

        public static T[] GetStaticModelObjectsByProperty<T>(string typeFullName, string propertyName, object value)
        {
            return FindByProperty(typeFullName, propertyName, value).Cast<T>().ToArray();
        }

        private static IEnumerable<object> FindByProperty(string typeFullName, string propertyName, object value)
        {
            Type type = GetModelType(typeFullName);
            PropertyInfo property = type.GetProperty(propertyName);
            return GetModel(type).Values.Cast<object>().Where(row => Equals(property.GetValue(row), value));
        }
    }
}
