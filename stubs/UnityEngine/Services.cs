// Engine stand-in for Unity's services: Time, Debug, PlayerPrefs, Application, Resources, Screen, Input, RectTransformUtility.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    /// <summary>Advanced by EngineLoop.Step: one frame is EngineLoop.frameTime seconds of unscaled time, times timeScale for scaled time.</summary>
    public static class Time
    {
        public static float time, deltaTime, unscaledTime, unscaledDeltaTime;
        public static float fixedDeltaTime = 0.02f, timeScale = 1f;
        public static int frameCount;
        internal static void Clear()
        {
            time = deltaTime = unscaledTime = unscaledDeltaTime = 0;
            fixedDeltaTime = 0.02f; timeScale = 1f; frameCount = 0;
        }
    }

    /// <summary>Writes to the console and to Debug.logged (the messages, for tests).</summary>
    public static class Debug
    {
        public static readonly List<string> logged = new List<string>();
        static void Write(string level, object message)
        {
            var s = message?.ToString() ?? "Null";
            lock (logged) logged.Add(s);
            Console.WriteLine(level + s);
        }
        public static void Log(object message) => Write("", message);
        /// <summary>
        /// The context argument is ignored in this stub; Unity uses it to link the console message
        /// to that object in the editor.
        /// </summary>
        public static void Log(object message, Object context) => Write("", message);
        public static void LogWarning(object message) => Write("Warning: ", message);
        public static void LogWarning(object message, Object context) => Write("Warning: ", message);
        public static void LogError(object message) => Write("Error: ", message);
        public static void LogError(object message, Object context) => Write("Error: ", message);
        public static void LogException(Exception e) => Write("Exception: ", e);
        /// <summary>Scene-view gizmo lines: nothing is drawn without an editor; recorded as a count.</summary>
        public static void DrawLine(Vector3 start, Vector3 end, Color color = default, float duration = 0f) => linesDrawn++;
        public static int linesDrawn;
    }

    /// <summary>In memory (cleared by EngineLoop.Reset); Save writes them to persistentDataPath/PlayerPrefs.txt.</summary>
    public static class PlayerPrefs
    {
        static readonly Dictionary<string, object> prefs = new Dictionary<string, object>();
        static T Get<T>(string key, T def) { lock (prefs) return prefs.TryGetValue(key, out var v) && v is T t ? t : def; }
        static void Set(string key, object v) { lock (prefs) prefs[key] = v; }
        public static int GetInt(string key, int defaultValue = 0) => Get(key, defaultValue);
        public static float GetFloat(string key, float defaultValue = 0f) => Get(key, defaultValue);
        public static string GetString(string key, string defaultValue = "") => Get(key, defaultValue);
        public static void SetInt(string key, int value) => Set(key, value);
        public static void SetFloat(string key, float value) => Set(key, value);
        public static void SetString(string key, string value) => Set(key, value);
        public static bool HasKey(string key) { lock (prefs) return prefs.ContainsKey(key); }
        public static void DeleteKey(string key) { lock (prefs) prefs.Remove(key); }
        public static void DeleteAll() { lock (prefs) prefs.Clear(); }
        public static void Save()
        {
            lock (prefs) File.WriteAllLines(Path.Combine(Application.persistentDataPath, "PlayerPrefs.txt"), prefs.Select(p => p.Key + "=" + p.Value));
        }
    }

    public static class Application
    {
        static string dataPath;
        /// <summary>A fresh temporary folder per process.</summary>
        public static string persistentDataPath
        {
            get
            {
                if (dataPath == null) { dataPath = Path.Combine(Path.GetTempPath(), "cardbattle-" + Environment.ProcessId); Directory.CreateDirectory(dataPath); }
                return dataPath;
            }
        }
        public static string identifier = "com.example.cardbattle";
        public static string productName = "CardBattle";
        /// <summary>Set by Quit (the host decides whether to stop); OnApplicationQuit is sent to the behaviours.</summary>
        public static bool quitRequested;
        public static void Quit()
        {
            Debug.Log("Application.Quit");
            quitRequested = true;
            EngineLoop.Broadcast("OnApplicationQuit");
        }
        /// <summary>
        /// Only logs the URL in this stub, whereas Unity opens it with the system's default
        /// handler.
        /// </summary>
        public static void OpenURL(string url) => Debug.Log("Application.OpenURL: " + url);
    }

    public class TextAsset : Object
    {
        readonly byte[] data;
        public TextAsset() : this("") { }
        public TextAsset(string text) { data = System.Text.Encoding.UTF8.GetBytes(text); }
        internal TextAsset(byte[] bytes) { data = bytes; }
        public string text => System.Text.Encoding.UTF8.GetString(data).TrimStart('\uFEFF');
        public byte[] bytes => data;
        public override string ToString() => text;
    }

    /// <summary>
    /// Text assets are read from AppContext.BaseDirectory/Resources/&lt;path&gt;.json|.txt|.bytes; any other asset type is a blank
    /// placeholder named after the path, the same object on each load (a GameObject or component comes as a prefab asset, never active).
    /// </summary>
    public static class Resources
    {
        public static T Load<T>(string path) where T : Object => (T)Load(path, typeof(T));
        public static Object Load(string path) => Load(path, typeof(Object));
        public static Object Load(string path, Type type)
        {
            if (path == null) return null;
            if (type == typeof(TextAsset) || type == typeof(Object))
            {
                foreach (var ext in new[] { ".json", ".txt", ".bytes", "" })
                {
                    var file = Path.Combine(AppContext.BaseDirectory, "Resources", path + ext);
                    if (File.Exists(file)) return new TextAsset(File.ReadAllBytes(file)) { name = Path.GetFileName(path) };
                }
                if (type == typeof(TextAsset)) return null;
                type = typeof(GameObject);
            }
            if (cache.TryGetValue((path, type), out var cached) && cached != null) return cached;
            return cache[(path, type)] = Placeholder(Path.GetFileName(path), type);
        }
        static readonly Dictionary<(string, Type), Object> cache = new Dictionary<(string, Type), Object>();
        static Object Placeholder(string name, Type type)
        {
            if (type == typeof(GameObject) || typeof(Component).IsAssignableFrom(type))
            {
                var go = new GameObject(name) { isAsset = true };
                return type == typeof(GameObject) ? go : (Object)EngineLoop.AddWired(go, type);
            }
            var o = (Object)Activator.CreateInstance(type, true);
            o.name = name;
            return o;
        }
    }

    public static class Screen
    {
        /// <summary>
        /// Fixed values that tests may overwrite, whereas Unity reports the actual size of the game
        /// window or display.
        /// </summary>
        public static int width = 1920, height = 1080;
    }

    public struct Touch
    {
        public Vector2 position;
    }

    public enum KeyCode { None = 0, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32 }

    /// <summary>No touches or keys unless a test sets them: touches and mousePosition stay, keysDown lasts one Step.</summary>
    public static class Input
    {
        public static Touch[] touches = new Touch[0];
        public static Vector3 mousePosition;
        public static readonly HashSet<KeyCode> keysDown = new HashSet<KeyCode>();
        public static int touchCount => touches.Length;
        public static bool GetKeyDown(KeyCode key) => keysDown.Contains(key);
        /// <summary>
        /// True only while keysDown holds a key from the current Step, whereas Unity's anyKey is
        /// also true while a key or mouse button is held down.
        /// </summary>
        public static bool anyKey => keysDown.Count > 0;
        internal static void Clear() { touches = new Touch[0]; mousePosition = Vector3.zero; keysDown.Clear(); }
    }

    public static class RectTransformUtility
    {
        /// <summary>Screen-space overlay UI: the rect's world corners are screen pixels.</summary>
        public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint) => RectangleContainsScreenPoint(rect, screenPoint, null);
        public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint, Camera cam)
        {
            if (rect == null) return false;
            var local = ScreenPointToLocal(rect, screenPoint, cam);
            return rect.rect.Contains(local);
        }
        static Vector2 ScreenPointToLocal(RectTransform rect, Vector2 screenPoint, Camera cam)
        {
            Vector3 world = cam != null ? cam.ScreenToWorldPoint(new Vector3(screenPoint.x, screenPoint.y, 0)) : (Vector3)screenPoint;
            return rect.InverseTransformPoint(world);
        }
        public static Vector2 WorldToScreenPoint(Camera cam, Vector3 worldPoint) => cam != null ? (Vector2)cam.WorldToScreenPoint(worldPoint) : (Vector2)worldPoint;
    }
}
