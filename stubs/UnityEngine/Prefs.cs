// Stand-in for the Unity engine: PlayerPrefs (strings kept in a JSON file named by Engine.PrefsPath) and SceneManager.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
    public static class PlayerPrefs
    {
        static Dictionary<string, string> values = new Dictionary<string, string>();
        internal static string path;

        public static void SetString(string key, string value) => values[key] = value ?? "";
        public static string GetString(string key) => values.TryGetValue(key, out var v) ? v : "";
        public static bool HasKey(string key) => values.ContainsKey(key);
        public static void Save()
        {
            // Without a path nothing is written and values last only in memory; Unity's Save
            // writes to its platform store.
            if (path != null) File.WriteAllText(path, JsonSerializer.Serialize(values, new JsonSerializerOptions { WriteIndented = true }));
        }

        internal static void SetPath(string p)
        {
            path = p;
            if (p != null && File.Exists(p))
                values = JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(p)) ?? new Dictionary<string, string>();
        }
        internal static void Reset() { path = null; values = new Dictionary<string, string>(); }
    }
}

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public string name { get; internal set; }
    }

    public static class SceneManager
    {
        public static Scene GetActiveScene() => new Scene { name = Engine.activeScene };
        public static void LoadScene(string sceneName) => Engine.RequestScene(sceneName);
        public static void LoadScene(int sceneBuildIndex) => Engine.RequestScene(sceneBuildIndex);
    }
}
