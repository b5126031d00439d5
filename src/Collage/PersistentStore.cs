using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Collage
{
    /// <summary>
    /// Preferences kept between runs, as one JSON object in the user's local application data.
    /// Every change is written to the file at once.
    /// </summary>
    public static class PersistentStore
    {
        public static string FilePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "ZalvoLio", "preferences.json");

        private static JObject Load()
        {
            try
            {
                if (File.Exists(FilePath))
                {
                    return JObject.Parse(File.ReadAllText(FilePath));
                }
            }
            catch (Exception ex)
            {
                GeometryHelper.Log("Couldn't read the preferences: " + ex.Message);
            }
            return new JObject();
        }

        private static void Set(string key, JToken value)
        {
            JObject values = Load();
            if (value == null)
            {
                values.Remove(key);
            }
            else
            {
                values[key] = value;
            }
            Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
            File.WriteAllText(FilePath, values.ToString(Formatting.Indented));
        }

        public static bool ContainsKey(string key)
        {
            return Load()[key] != null;
        }

        public static void RemoveKey(string key)
        {
            Set(key, null);
        }

        public static bool GetBool(string key)
        {
            JToken value = Load()[key];
            return value != null && value.Value<bool>();
        }

        public static void SetBool(string key, bool value)
        {
            Set(key, value);
        }

        /// <summary>
        /// A date never set reads as DateTime.MinValue.
        /// </summary>
        public static DateTime GetDate(string key)
        {
            JToken value = Load()[key];
            return value == null ? DateTime.MinValue : value.Value<DateTime>();
        }

        public static void SetDate(string key, DateTime value)
        {
            Set(key, value);
        }

        /// <summary>
        /// A map never set reads as null.
        /// </summary>
        public static Dictionary<string, string> GetStringMap(string key)
        {
            JToken value = Load()[key];
            return value == null ? null : value.ToObject<Dictionary<string, string>>();
        }

        public static void SetStringMap(string key, Dictionary<string, string> map)
        {
            Set(key, JObject.FromObject(map));
        }
    }

    /// <summary>
    /// When the program last looked for an update.
    /// </summary>
    public static class FirstRunMarker
    {
        private const string LastUpdateCheckKey = "lastUpdateCheck";

        public static TimeSpan GetAge()
        {
            return DateTime.Now - PersistentStore.GetDate(LastUpdateCheckKey);
        }

        public static void Touch()
        {
            PersistentStore.SetDate(LastUpdateCheckKey, DateTime.Now);
        }
    }
}
