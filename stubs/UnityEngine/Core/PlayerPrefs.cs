// Stand-in for the Unity engine (UnityEngine.PlayerPrefs), kept in memory. When the host names a file
// (EngineHost.UsePrefsFile), the values are read from it and Save writes them all to it; EngineHost.Reset forgets both.
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.Json;

namespace UnityEngine
{
    public static class PlayerPrefs
    {
        static readonly Dictionary<string, object> values = new Dictionary<string, object>();
        static string file;

        public static bool HasKey(string key) => values.ContainsKey(key);

        public static void Save()
        {
            if (file == null) return;
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(file)));
            // key: [kind, value]
            File.WriteAllText(file, JsonSerializer.Serialize(values.ToDictionary(p => p.Key,
                p => new[] { p.Value.GetType().Name, System.Convert.ToString(p.Value, CultureInfo.InvariantCulture) })));
        }

        /// <summary>Forgets the values, then reads them from the given file when it exists (null: memory only).</summary>
        internal static void Use(string path)
        {
            file = path;
            values.Clear();
            if (file == null || !File.Exists(file)) return;
            foreach (var p in JsonSerializer.Deserialize<Dictionary<string, string[]>>(File.ReadAllText(file)))
                values[p.Key] = p.Value[0] switch
                {
                    nameof(System.Int32) => int.Parse(p.Value[1], CultureInfo.InvariantCulture),
                    nameof(System.Single) => float.Parse(p.Value[1], CultureInfo.InvariantCulture),
                    _ => (object)p.Value[1],
                };
        }

        public static void SetInt(string key, int value) => values[key] = value;
        public static void SetFloat(string key, float value) => values[key] = value;
        public static void SetString(string key, string value) => values[key] = value;

        public static int GetInt(string key, int defaultValue = 0) => values.TryGetValue(key, out var v) && v is int i ? i : defaultValue;
        public static float GetFloat(string key, float defaultValue = 0f) => values.TryGetValue(key, out var v) && v is float f ? f : defaultValue;
        public static string GetString(string key, string defaultValue = "") => values.TryGetValue(key, out var v) && v is string s ? s : defaultValue;
    }
}
