// Stand-in for Unity's UnityEngine.PlayerPrefs: kept in memory and saved to a JSON file under Application.persistentDataPath.
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
    public static class PlayerPrefs
    {
        static Dictionary<string, JsonElement> _values;

        static string FilePath { get { return Path.Combine(Application.persistentDataPath, "PlayerPrefs.json"); } }

        static Dictionary<string, JsonElement> Values
        {
            get
            {
                if (_values == null)
                    _values = File.Exists(FilePath)
                        ? JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(File.ReadAllText(FilePath))
                        : new Dictionary<string, JsonElement>();
                return _values;
            }
        }

        public static void SetInt(string key, int value) { Values[key] = JsonSerializer.SerializeToElement(value); }

        public static int GetInt(string key, int defaultValue = 0)
        {
            JsonElement e;
            return Values.TryGetValue(key, out e) && e.ValueKind == JsonValueKind.Number ? e.GetInt32() : defaultValue;
        }

        public static void SetString(string key, string value) { Values[key] = JsonSerializer.SerializeToElement(value ?? string.Empty); }

        public static string GetString(string key, string defaultValue = "")
        {
            JsonElement e;
            return Values.TryGetValue(key, out e) && e.ValueKind == JsonValueKind.String ? e.GetString() : defaultValue;
        }

        public static void DeleteKey(string key) { Values.Remove(key); }

        public static void Save()
        {
            if (_values == null)
                return;
            Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
            // The preferences are saved as one JSON file, where Unity uses the registry on Windows
            // and a plist file on macOS.
            File.WriteAllText(FilePath, JsonSerializer.Serialize(_values));
        }

        internal static void Unload() { _values = null; }
    }
}
