// Stand-in for Unity 4's runtime services: Time (a simulated clock), Random, Debug, PlayerPrefs (kept in a
// file), Application, Resources (what the host registered), Input and Screen (fed by the host).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;

namespace UnityEngine
{
    public static class Time
    {
        public static float time { get; private set; }
        public static float deltaTime { get; private set; }
        /// <summary>
        /// Returns the simulated clock here, so it stops between advances like game time; in Unity
        /// it is wall-clock time since startup.
        /// </summary>
        public static float realtimeSinceStartup { get { return time; } }
        public static float timeSinceLevelLoad { get { return time - levelLoadTime; } }
        internal static float levelLoadTime;

        internal static void Advance(float step) { deltaTime = step; time += step; }
        internal static void Reset() { time = deltaTime = levelLoadTime = 0; }
    }

    public static class Random
    {
        static System.Random generator = new System.Random();
        static int seedValue;

        public static int seed
        {
            get { return seedValue; }
            set { seedValue = value; generator = new System.Random(value); }
        }
        public static int Range(int min, int max) { return max <= min ? min : generator.Next(min, max); }
        public static float Range(float min, float max) { return min + (float)generator.NextDouble() * (max - min); }
    }

    public static class Debug
    {
        /// <summary>
        /// Does nothing here, unlike Unity, which writes the message to the console and log.
        /// </summary>
        public static void Log(object message) { }
        public static void LogError(object message) { Console.Error.WriteLine(message); }
        public static void LogException(Exception e)
        {
            string[] frames = (e.StackTrace ?? "").Split('\n');
            LogError(e.GetType().Name + ": " + e.Message + (frames.Length > 0 ? "\n" + frames[0] : ""));
        }
    }

    /// <summary>Kept in a JSON file: KNIGHTSPP_PREFS, or playerprefs.json beside the program.</summary>
    public static class PlayerPrefs
    {
        static Dictionary<string, string> values;
        static bool dirty;

        static string FilePath
        {
            get { return Environment.GetEnvironmentVariable("KNIGHTSPP_PREFS") ?? Path.Combine(AppContext.BaseDirectory, "playerprefs.json"); }
        }

        static Dictionary<string, string> Values
        {
            get
            {
                if (values == null)
                    values = File.Exists(FilePath) ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(FilePath)) : new Dictionary<string, string>();
                return values;
            }
        }

        /// <summary>Reads the file again (a restarted player).</summary>
        public static void Reload() { values = null; dirty = false; }

        static void Set(string key, string value) { Values[key] = value; dirty = true; }
        public static void SetString(string key, string value) { Set(key, value); }
        public static void SetFloat(string key, float value) { Set(key, value.ToString("R", System.Globalization.CultureInfo.InvariantCulture)); }
        public static string GetString(string key, string defaultValue = "") { return Values.TryGetValue(key, out string v) ? v : defaultValue; }
        public static float GetFloat(string key, float defaultValue = 0)
        {
            return float.TryParse(GetString(key, null), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out float v) ? v : defaultValue;
        }
        public static bool HasKey(string key) { return Values.ContainsKey(key); }
        public static void DeleteKey(string key) { dirty |= Values.Remove(key); }
        public static void Save()
        {
            if (!dirty) return;
            dirty = false;
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(FilePath)));
            File.WriteAllText(FilePath, JsonSerializer.Serialize(values));
        }
    }

    public enum RuntimePlatform { LinuxPlayer, IPhonePlayer, Android }
    public enum SystemLanguage { English }

    public static class Application
    {
        /// <summary>
        /// Always LinuxPlayer here, and systemLanguage is always English; Unity reports the actual
        /// device and its language.
        /// </summary>
        public static RuntimePlatform platform { get { return RuntimePlatform.LinuxPlayer; } }
        public static SystemLanguage systemLanguage { get { return SystemLanguage.English; } }
        public static void LoadLevel(string name) { Engine.RequestLevel(name); }
        public static void LoadLevel(int index) { Engine.RequestLevel(index); }
    }

    public static class Resources
    {
        internal static readonly Dictionary<string, Object> registry = new Dictionary<string, Object>();

        public static void Register(string path, Object asset) { registry[path] = asset; }
        public static Object Load(string path, Type type)
        {
            if (registry.TryGetValue(path, out Object asset) && type.IsInstanceOfType(asset)) return asset;
            // A path under Audio/ that was never registered gets a new, empty clip named after the
            // path, which is then kept; Unity returns null for an asset it cannot find.
            if (path.StartsWith("Audio/") && type.IsAssignableFrom(typeof(AudioClip)))
                return registry[path] = new AudioClip { name = Path.GetFileName(path) };
            return null;
        }
        public static Object[] LoadAll(string path) { return LoadAll(path, typeof(Object)); }
        public static Object[] LoadAll(string path, Type type)
        {
            return registry.Where(p => p.Key.StartsWith(path.TrimEnd('/') + "/") && type.IsInstanceOfType(p.Value)).Select(p => p.Value).ToArray();
        }
        /// <summary>
        /// Does nothing here, unlike Unity, which frees assets that nothing references any more.
        /// </summary>
        public static void UnloadUnusedAssets() { }
    }

    public enum KeyCode { Escape, Menu, M }
    public enum TouchPhase { Began, Moved, Ended }
    public enum SendMessageOptions { RequireReceiver, DontRequireReceiver }
    public enum FilterMode { Point }

    public struct Touch
    {
        public Vector2 position, deltaPosition;
        public TouchPhase phase;
    }

    /// <summary>Fed by the host: the keys pressed for the next frame. No mouse buttons or touches come.</summary>
    public static class Input
    {
        static readonly HashSet<KeyCode> keysDown = new HashSet<KeyCode>();
        public static Vector3 mousePosition;

        public static void PressKey(KeyCode key) { keysDown.Add(key); }
        public static bool GetKeyDown(KeyCode key) { return keysDown.Contains(key); }
        public static bool GetMouseButtonDown(int button) { return false; }
        public static bool GetMouseButtonUp(int button) { return false; }
        public static int touchCount { get { return 0; } }
        public static Touch GetTouch(int index) { throw new ArgumentOutOfRangeException("index"); }

        internal static void EndFrame() { keysDown.Clear(); }
    }

    public static class Screen
    {
        public static int width = 960;
        public static int height = 640;
    }
}
