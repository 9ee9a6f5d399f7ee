/*
 * Downloads a versioned JSON config by trying a list of mirror URLs in order until one succeeds,
 * copies its typed values into a shared static dictionary, and then raises OnInit or OnError. Init
 * must run first, because it loads the admin model whose bucket and version fill the URL
 * templates. LoadMinVersion is a separate fetch that reads only the "min_client_version" item and
 * reports it through OnMinVersionLoaded without changing the stored config. The getters and
 * SetConfig all work on that same dictionary.
 */
using UnityEngine;
using MiniJSON;
using System.Collections.Generic;
using Pellabex.Assets;
using Pellabex.Quaneno.Admin;
using Pellabex.Utils;

namespace Pellabex.Quaneno
{
    public class ConfigManager
    {
        public delegate void OnInitEventHandler();
        public static event OnInitEventHandler OnInit;

        public delegate void OnErrorEventHandler();
        public static event OnErrorEventHandler OnError;

        public delegate void OnMinVersionLoadedEventHandler(string rawVersion);
        public static event OnMinVersionLoadedEventHandler OnMinVersionLoaded;

        /// <summary>
        /// In each template, {0} takes the admin model's bucket and {1} the client version, so
        /// version 7 gives a file named config7.dat. The array order is the fallback order.
        /// </summary>
        private static readonly string[] CONFIG_URLS = new string[]
        {
            "https://s3.amazonaws.com/{0}/config/config{1}.dat",
            "https://www.configmirror.example/{0}/config/config{1}.dat",
        };

        /// <summary>
        /// URLs not yet tried in the current load. LoadRemoteConfig takes them from the front.
        /// </summary>
        private static List<string> pendingConfigUrls;
        public static int ClientVersion { get; private set; }

        /// <summary>
        /// ProcessConfigData only adds or overwrites keys here. A later load therefore keeps any
        /// key that the new data lacks.
        /// </summary>
        private static Dictionary<string, object> config = new Dictionary<string, object>();

        public static QuanenoAdminModel adminModel { get; private set; }

		public static void Init()
        {
            // LoadConfig reads adminModel.version straight away, and LoadMinVersion does nothing
            // while adminModel is null, so both depend on this load.
            adminModel = Resources.Load<QuanenoAdminModel>("Data/Admin/QuanenoAdminModel");

            LoadConfig();
        }

        private static void LoadConfig()
        {
            ClientVersion = adminModel.version;

            // Populate the list of pending URLs that we will work our way through until one of them
            // retrieves a successful response.
            pendingConfigUrls = new List<string>();
            foreach (var path in CONFIG_URLS)
            {
                pendingConfigUrls.Add(string.Format(path, adminModel.S3Bucket, ClientVersion));
            }

            LoadRemoteConfig();
        }

        private static void LoadRemoteConfig()
        {
            // Taking and removing the head means each failure moves on to the next mirror. The
            // list is non-empty here because LoadConfig fills it and the failure handler checks
            // Count before calling back in.
            string aPath = pendingConfigUrls[0];
            pendingConfigUrls.RemoveAt(0);

            AssetDownloader assetDownloader = new AssetDownloader("config", aPath, AssetDownloaderMode.LoadOnly, AssetManager.DownloadRetries);
            assetDownloader.OnComplete += AssetDownloaderOnComplete;
            assetDownloader.Download();
        }

        private static void AssetDownloaderOnComplete(AssetDownloader source, bool failed)
        {
            // The handler unsubscribes itself, so the static class keeps no reference to a
            // finished downloader.
            source.OnComplete -= AssetDownloaderOnComplete;

            if (failed)
            {
                // OnError is raised only after every URL has failed.
                if (pendingConfigUrls.Count > 0)
                {
                    LoadRemoteConfig();
                }
                else if (OnError != null)
                {
                    OnError();
                }
            }
            else
            {
                // If the download result is not a string, it becomes null here, and parsing then
                // reports a wrong format.
                string configData = source.Data as string;
                ProcessConfig(configData);
            }
        }

        private static void ProcessConfig(string configData)
        {
            // A parse failure raises OnError directly; the remaining mirrors are not tried.
            if (ProcessConfigData(configData))
            {
                if (OnInit != null)
                {
                    OnInit();
                }
            }
            else
            {
                if (OnError != null)
                {
                    OnError();
                }
            }
        }

        private static bool ProcessConfigData(string configData)
        {
            Dictionary<string, object> configDictionary = Json.Deserialize(configData) as Dictionary<string, object>;
            // Both keys are required: "structure" maps each variable name to its type name and
            // "items" holds the values. Data that is not JSON (cut short) deserializes to null.
            if (configDictionary == null || !configDictionary.ContainsKey("structure") || !configDictionary.ContainsKey("items"))
            {
                Debug.LogError("ConfigManager.LoadConfig wrong config data format");
                return false;
            }

            Dictionary<string, object> structureDictionary = configDictionary["structure"] as Dictionary<string, object>;
            Dictionary<string, object> itemsDictionary = configDictionary["items"] as Dictionary<string, object>;

            // A key that is only in "structure" is ignored. An item with no type entry is skipped
            // with a warning.
            foreach (string varName in itemsDictionary.Keys)
            {
                if (!structureDictionary.ContainsKey(varName))
                {
                    Debug.LogWarning(string.Format("ConfigManager.GetConfig config var {0} type data is missing", varName));
                    continue;
                }

                // A type name that matches none of the cases drops the value silently.
                switch (structureDictionary[varName] as string)
                {
                case "bool":
                    // This unboxing cast requires a JSON true or false; any other value throws.
                    config[varName] = (bool)itemsDictionary[varName];
                    break;
                case "int":
                        // MiniJSON yields a long for whole numbers and a double for decimals.
                        // Convert.ToInt32 rounds a double half to even, so 2.5 gives 2 and 3.5
                        // gives 4.
                        config[varName] = System.Convert.ToInt32(itemsDictionary[varName]);
                    break;
                case "float":
                        config[varName] = System.Convert.ToSingle(itemsDictionary[varName]);
                    break;
                case "string":
                    config[varName] = itemsDictionary[varName] as string;
                    break;
                }
            }

            return true;
        }

        /// <summary>
        /// Use this to test for a key without the error log that GetConfig writes.
        /// </summary>
        public static bool HasConfig(string varName)
        {
            return config.ContainsKey(varName);
        }

        public static object GetConfig(string varName)
        {
            if (config.ContainsKey(varName))
            {
                return config[varName];   
            }

            // A missing key logs an error and returns null; it does not throw.
            Debug.LogError(string.Format("ConfigManager.GetConfig config var {0} is missing", varName));
            return null;
        }

        public static T GetConfig<T>(string varName)
        {
            // For a missing key, the null converts to null for reference types but throws for
            // value types such as int. A stored int 5 read as float gives 5f.
            return (T)System.Convert.ChangeType(GetConfig(varName), typeof(T));
        }

        public static void SetConfig(string varName, object varValue)
        {
            // No type check is made here; the value replaces the downloaded one until a later load
            // writes the same key.
            config[varName] = varValue;
            Debug.LogWarning(string.Format("ConfigManager.SetConfig config var {0} is {1}", varName, varValue));
        }

        private static void LogConfig()
        {
            Debug.LogWarning("Config");
            foreach (string aKey in config.Keys)
            {
                Debug.LogWarning(string.Format("{0}: {1}", aKey, config[aKey]));
            }
        }

        public static void LoadMinVersion()
        {
            if (adminModel == null)
            {
                return;
            }

            // Only the first template is used, with no fallback to the mirror.
            string aPath = CONFIG_URLS[0];

            AssetDownloader assetDownloader = new AssetDownloader("config",
                string.Format(aPath, adminModel.S3Bucket, ClientVersion),
                AssetDownloaderMode.LoadOnly, AssetManager.DownloadRetries);
            assetDownloader.OnComplete += LoadMinVersionOnComplete;
            assetDownloader.Download();
        }

        private static void LoadMinVersionOnComplete(AssetDownloader source, bool failed)
        {
           source.OnComplete -= LoadMinVersionOnComplete;

            // A failed download is ignored and no event fires.
            if (failed)
            {
                return;
            } 

            string configData = source.Data as string;
            Dictionary<string, object> configDictionary = Json.Deserialize(configData) as Dictionary<string, object>;
            if (!configDictionary.ContainsKey("structure") || !configDictionary.ContainsKey("items"))
            {
                Debug.LogError("ConfigManager.LoadConfig wrong config data format");
                return;
            }

            Dictionary<string, object> itemsDictionary = configDictionary["items"] as Dictionary<string, object>;
            // The event fires only when the key exists and someone has subscribed. The "as string"
            // means a non-string JSON value arrives as null.
            if (itemsDictionary.ContainsKey("min_client_version") && OnMinVersionLoaded != null)
            {
                OnMinVersionLoaded(itemsDictionary["min_client_version"] as string);
            }
        }
    }
}
