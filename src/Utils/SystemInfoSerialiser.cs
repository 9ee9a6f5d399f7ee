/*
 * Snapshots screen and hardware details from Unity's Screen and SystemInfo into a key-value
 * dictionary and renders it either as JSON through MiniJSON or as CSV lines. CreateFile writes the
 * JSON form under persistentDataPath. Every property rebuilds the dictionary when read, so its
 * values reflect the moment of the call.
 */
using System.Collections.Generic;
using System.IO;
using System.Text;
using MiniJSON;
using UnityEngine;

namespace Pellabex.Utils
{
    /// <summary>
    /// Utility class for serialising information from the SystemInfo class for debugging purposes.
    /// </summary>
    public static class SystemInfoSerialiser
    {
        public static readonly string FileName = "system_info.txt";
        /// <summary>
        /// Evaluated once, when the class is first used; the file sits directly under
        /// Application.persistentDataPath.
        /// </summary>
        public static readonly string FilePath = Application.persistentDataPath + "/" + FileName;

        public static string JsonSerialised
        {
            get { return Json.Serialize(Dict); }
        }

        public static Dictionary<string, object> Dict
        {
            get
            {
                // Enum-typed values are stored as strings, while counts, sizes and flags stay
                // numbers and booleans so the JSON keeps their types.
                return new Dictionary<string, object>
                {
                    {"screenSize", Screen.width + "x" + Screen.height},
                    {"deviceModel", SystemInfo.deviceModel},
                    {"operatingSystem", SystemInfo.operatingSystem},
                    {"processorCount", SystemInfo.processorCount},
                    {"processorFrequency", SystemInfo.processorFrequency},
                    {"systemMemorySize", SystemInfo.systemMemorySize},
                    {"graphicsDeviceName", SystemInfo.graphicsDeviceName},
                    {"graphicsDeviceType", SystemInfo.graphicsDeviceType.ToString()},
                    {"graphicsDeviceVersion", SystemInfo.graphicsDeviceVersion},
                    {"graphicsDeviceVendor", SystemInfo.graphicsDeviceVendor},
                    {"graphicsMemorySize", SystemInfo.graphicsMemorySize},
                    {"graphicsShaderLevel", SystemInfo.graphicsShaderLevel},
                    {"graphicsMultiThreaded", SystemInfo.graphicsMultiThreaded},
                    {"maxTextureSize", SystemInfo.maxTextureSize},
                    {"supportedRenderTargetCount", SystemInfo.supportedRenderTargetCount},
                    {"supportsImageEffects", SystemInfo.supportsImageEffects},
                    {"supportsInstancing", SystemInfo.supportsInstancing},
                    {"supportsStencil", SystemInfo.supportsStencil},
                    {"supportsRenderTextures", SystemInfo.supportsRenderTextures},
                    {"copyTextureSupport", SystemInfo.copyTextureSupport.ToString()},
                };
            }
        }

        public static string CsvSerialised
        {
            get
            {
                var builder = new StringBuilder();
                foreach (var pair in Dict)
                {
                    // Writes one "key,value" line per entry with no quoting, e.g.
                    // "screenSize,1920x1080"; booleans print as True or False.
                    builder.Append(pair.Key).Append(',').Append(pair.Value).AppendLine();
                }

                return builder.ToString();
            }
        }

        public static void CreateFile()
        {
            // An existing file is never overwritten, so the first snapshot written on a device is
            // the one that stays.
            if (File.Exists(FilePath)) return;
            var writer = File.CreateText(FilePath);
            writer.Write(JsonSerialised);
            writer.Close();
        }
    }
}
