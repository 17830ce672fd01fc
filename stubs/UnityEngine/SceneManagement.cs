// Engine stand-in for Unity's UnityEngine.SceneManagement: the host registers what each scene holds (its root components);
// a load (applied at the start of the next frame) destroys the previous scene's objects, not the DontDestroyOnLoad ones.
using System;
using System.Collections.Generic;

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        internal readonly int handle;
        internal Scene(int handle) { this.handle = handle; }
        public string name => SceneManager.names.TryGetValue(handle, out var n) ? n : "";
        public static bool operator ==(Scene a, Scene b) => a.handle == b.handle;
        public static bool operator !=(Scene a, Scene b) => a.handle != b.handle;
        public override bool Equals(object o) => o is Scene s && s.handle == handle;
        public override int GetHashCode() => handle;
    }

    public static class SceneManager
    {
        internal const int DontDestroyHandle = -1;
        internal static int activeHandle = 1, nextHandle = 2;
        internal static readonly Dictionary<int, string> names = new Dictionary<int, string> { { 1, "" }, { DontDestroyHandle, "DontDestroyOnLoad" } };
        static readonly Dictionary<string, Type[]> scenes = new Dictionary<string, Type[]>();
        static readonly List<(string name, AsyncOperation op)> loads = new List<(string, AsyncOperation)>();

        /// <summary>Host API: loading that scene creates one GameObject per type, with that component added.</summary>
        public static void RegisterScene(string name, params Type[] rootComponents)
        {
            scenes[name] = rootComponents;
        }

        public static Scene GetActiveScene() => new Scene(activeHandle);

        public static void LoadScene(string sceneName) => LoadSceneAsync(sceneName);
        /// <summary>Null (with an error logged) for a scene that was never registered.</summary>
        public static AsyncOperation LoadSceneAsync(string sceneName)
        {
            if (!scenes.ContainsKey(sceneName))
            {
                Debug.LogError("Scene '" + sceneName + "' couldn't be loaded because it has not been added to the build settings");
                return null;
            }
            var op = new AsyncOperation();
            loads.Add((sceneName, op));
            return op;
        }

        internal static void ProcessLoads()
        {
            while (loads.Count > 0)
            {
                var (name, op) = loads[0];
                loads.RemoveAt(0);
                foreach (var go in EngineLoop.objects.ToArray())
                    if (go._transform._parent == null && go.sceneHandle != DontDestroyHandle && !go.isAsset) EngineLoop.DestroyNow(go);
                EngineLoop.pendingDestroy.Clear();
                names.Remove(activeHandle);
                activeHandle = nextHandle++;
                names[activeHandle] = name;
                foreach (var t in scenes[name]) EngineLoop.AddWired(new GameObject(t.Name), t);
                op.Complete();
            }
        }

        /// <summary>Drops the loaded scenes (not the registrations).</summary>
        internal static void Clear()
        {
            loads.Clear();
            names.Clear();
            names[DontDestroyHandle] = "DontDestroyOnLoad";
            activeHandle = 1; nextHandle = 2;
            names[activeHandle] = "";
        }
    }
}
