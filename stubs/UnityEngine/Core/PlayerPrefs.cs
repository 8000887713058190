// Stand-in for the engine's settings store (UnityEngine.PlayerPrefs): a JSON file under persistentDataPath.
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
    public static class PlayerPrefs
    {
        private const string FileName = "PlayerPrefs.json";

        /// <summary>Values as stored: "i:" + int or "s:" + string; null until first use.</summary>
        private static Dictionary<string, string> s_values;

        private static Dictionary<string, string> Values
        {
            get
            {
                if (s_values is null)
                {
                    string path = Path.Combine(Application.persistentDataPath, FileName);
                    s_values = File.Exists(path)
                        ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(path))
                        : new Dictionary<string, string>();
                }
                return s_values;
            }
        }

        public static int GetInt(string key, int defaultValue) =>
            Values.TryGetValue(key, out string v) && v.StartsWith("i:") ? int.Parse(v.Substring(2)) : defaultValue;

        public static string GetString(string key, string defaultValue) =>
            Values.TryGetValue(key, out string v) && v.StartsWith("s:") ? v.Substring(2) : defaultValue;

        public static void SetInt(string key, int value) => Values[key] = "i:" + value.ToString(System.Globalization.CultureInfo.InvariantCulture);

        public static void SetString(string key, string value) => Values[key] = "s:" + value;

        /// <summary>Writes the values to the file.</summary>
        public static void Save() =>
            File.WriteAllText(Path.Combine(Application.persistentDataPath, FileName), JsonSerializer.Serialize(Values));

        /// <summary>Forgets unsaved values; the file is read again on next use.</summary>
        internal static void Unload() => s_values = null;
    }
}
