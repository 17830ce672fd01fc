// Engine stand-in for Unity's built-in components and assets: renderers, particles, animator, audio, camera, canvas,
// colliders, and the asset placeholders (Sprite, Texture2D, Material, Font, AudioClip). They record what they are told.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Renderer : Component
    {
        public bool enabled = true;
        public string sortingLayerName = "Default";
        public int sortingOrder;
        public Material material;
    }

    public class SpriteRenderer : Renderer
    {
        public Sprite sprite;
        public Color color = Color.white;
    }

    public class MeshRenderer : Renderer { }

    public class ParticleSystemRenderer : Renderer
    {
        public float lengthScale = 2f;
    }

    /// <summary>Records play state; Play/Stop reach the child systems too (withChildren).</summary>
    public class ParticleSystem : Component
    {
        public struct MainModule
        {
            readonly ParticleSystem ps;
            internal MainModule(ParticleSystem ps) { this.ps = ps; }
            public bool loop { get => ps.loop; set => ps.loop = value; }
            public float startSizeMultiplier { get => ps.startSizeMultiplier; set => ps.startSizeMultiplier = value; }
        }
        internal bool loop = true;
        internal float startSizeMultiplier = 1f;
        public bool isPlaying { get; private set; }
        public int playCount, clearCount;
        public MainModule main => new MainModule(this);

        IEnumerable<ParticleSystem> Systems(bool withChildren) => withChildren ? GetComponentsInChildren<ParticleSystem>(true) : new[] { this };
        public void Play(bool withChildren = true) { foreach (var p in Systems(withChildren)) { p.isPlaying = true; p.playCount++; } }
        public void Stop(bool withChildren = true) { foreach (var p in Systems(withChildren)) p.isPlaying = false; }
        public void Clear(bool withChildren = true) { foreach (var p in Systems(withChildren)) p.clearCount++; }
    }

    public struct AnimatorStateInfo
    {
        internal string name;
        public int shortNameHash, fullPathHash;
        public float normalizedTime, length, speed;
        public bool IsName(string n) => Animator.StringToHash(n) == shortNameHash || n == name;
    }

    /// <summary>
    /// The stand-in controller holds every state. Played states and parameters are recorded; a state change is applied on the next
    /// frame, when the StateMachineBehaviours get OnStateExit for the old state and OnStateEnter for the new one. Every
    /// StateMachineBehaviour class of the game stands attached to every state (they filter by the state's hash themselves).
    /// </summary>
    public class Animator : Behaviour
    {
        static readonly Dictionary<int, string> names = new Dictionary<int, string>();
        static StateMachineBehaviour[] smbs;
        public float speed = 1f;
        public readonly List<string> played = new List<string>();
        public readonly List<string> triggers = new List<string>();
        public readonly Dictionary<string, object> parameters = new Dictionary<string, object>();
        int current, next;
        bool pending;
        float enteredAt;

        public static int StringToHash(string name)
        {
            uint h = 2166136261;
            foreach (char ch in name ?? "") h = (h ^ ch) * 16777619;
            lock (names) names[(int)h] = name;
            return (int)h;
        }
        static string NameOf(int hash) { lock (names) return names.TryGetValue(hash, out var n) ? n : hash.ToString(); }

        public void Play(string stateName, int layer = -1, float normalizedTime = float.NegativeInfinity) => Play(StringToHash(stateName), layer, normalizedTime);
        public void Play(int stateNameHash, int layer = -1, float normalizedTime = float.NegativeInfinity)
        {
            played.Add(NameOf(stateNameHash));
            next = stateNameHash; pending = true;
        }
        public void SetTrigger(string name) { triggers.Add(name); parameters[name] = true; }
        public void SetTrigger(int id) => SetTrigger(NameOf(id));
        public void SetBool(string name, bool value) => parameters[name] = value;
        public void SetBool(int id, bool value) => SetBool(NameOf(id), value);
        public bool GetBool(string name) => parameters.TryGetValue(name, out var v) && v is bool b && b;
        public bool GetBool(int id) => GetBool(NameOf(id));
        public void SetInteger(string name, int value) => parameters[name] = value;
        public void SetInteger(int id, int value) => SetInteger(NameOf(id), value);
        public void SetFloat(string name, float value) => parameters[name] = value;
        public void SetFloat(int id, float value) => SetFloat(NameOf(id), value);
        public float GetFloat(string name) => parameters.TryGetValue(name, out var v) && v is float f ? f : 0f;
        /// <summary>
        /// This is always true, whatever the state; Unity's HasState is false for a state that the
        /// controller lacks.
        /// </summary>
        public bool HasState(int layerIndex, int stateID) => true;

        /// <summary>The current state; normalizedTime counts seconds of the 1-second stand-in clip times speed.</summary>
        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) => Info(current);
        /// <summary>
        /// layerIndex is ignored, so every layer reports the same state, whereas Unity keeps one
        /// state per layer; before the first applied Play the hash is 0.
        /// </summary>
        AnimatorStateInfo Info(int hash) => new AnimatorStateInfo
        {
            name = NameOf(hash), shortNameHash = hash, fullPathHash = hash, length = 1f, speed = speed,
            normalizedTime = (Time.time - enteredAt) * speed
        };

        internal void Apply()
        {
            if (!pending || !isActiveAndEnabled) return;
            pending = false;
            // One shared instance per StateMachineBehaviour class serves every Animator, unlike
            // Unity, which gives each Animator its own copies. OnStateUpdate is never called here,
            // though Unity calls it each frame.
            smbs = smbs ?? AppDomain.CurrentDomain.GetAssemblies().SelectMany(a => { try { return a.GetTypes(); } catch { return new Type[0]; } })
                .Where(t => t.IsSubclassOf(typeof(StateMachineBehaviour)) && !t.IsAbstract)
                .Select(t => (StateMachineBehaviour)Activator.CreateInstance(t, true)).ToArray();
            var old = Info(current);
            current = next; enteredAt = Time.time;
            var now = Info(current);
            foreach (var s in smbs)
            {
                if (old.shortNameHash != 0) EngineLoop.Guard(() => s.OnStateExit(this, old, 0));
                EngineLoop.Guard(() => s.OnStateEnter(this, now, 0));
            }
        }
    }

    public abstract class StateMachineBehaviour : Object
    {
        public virtual void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
        public virtual void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
        public virtual void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
    }

    public class AudioClip : Object
    {
        public float length = 1f;
    }

    /// <summary>Records what it plays: isPlaying stays true until Stop; PlayOneShot clips are listed in oneShots.</summary>
    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public float volume = 1f;
        public bool loop;
        public bool isPlaying { get; private set; }
        public int playCount;
        public readonly List<AudioClip> oneShots = new List<AudioClip>();
        /// <summary>
        /// isPlaying stays true after the clip's length has passed, because playback never ends on
        /// its own; in Unity a non-looping clip stops and isPlaying turns false.
        /// </summary>
        public void Play() { if (clip != null) { isPlaying = true; playCount++; } }
        public void Stop() => isPlaying = false;
        /// <summary>
        /// volumeScale is ignored.
        /// </summary>
        public void PlayOneShot(AudioClip c, float volumeScale = 1f) { if (c != null) oneShots.Add(c); }
    }

    public class Texture : Object
    {
        public int width, height;
    }

    public class Texture2D : Texture
    {
        public Texture2D(int width, int height) { this.width = width; this.height = height; }
        /// <summary>Reads the size from PNG or JPEG data; false (and 8x8, as Unity's error image) for anything else.</summary>
        public bool LoadImage(byte[] data)
        {
            // Only the width and height are read: from the big-endian PNG IHDR fields at bytes 16
            // to 23, or from a JPEG start-of-frame segment. No pixels are decoded, unlike Unity.
            width = height = 8;
            if (data == null || data.Length < 24) return false;
            if (data[0] == 0x89 && data[1] == 'P' && data[2] == 'N' && data[3] == 'G')
            {
                width = data[16] << 24 | data[17] << 16 | data[18] << 8 | data[19];
                height = data[20] << 24 | data[21] << 16 | data[22] << 8 | data[23];
                return true;
            }
            if (data[0] == 0xFF && data[1] == 0xD8)
                for (int i = 2; i + 9 < data.Length;)
                {
                    if (data[i] != 0xFF) { i++; continue; }
                    int marker = data[i + 1], len = data[i + 2] << 8 | data[i + 3];
                    if (marker >= 0xC0 && marker <= 0xCF && marker != 0xC4 && marker != 0xC8 && marker != 0xCC)
                    {
                        height = data[i + 5] << 8 | data[i + 6]; width = data[i + 7] << 8 | data[i + 8];
                        return true;
                    }
                    i += 2 + len;
                }
            return false;
        }
    }

    public class Sprite : Object
    {
        public Texture2D texture;
        public Rect rect = new Rect(0, 0, 100, 100);
        public Vector2 pivot;
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => new Sprite { texture = texture, rect = rect, pivot = pivot, name = texture?.name ?? "" };
    }

    public class Material : Object
    {
        public Color color = Color.white;
        public Material() { }
        /// <summary>
        /// This copies only color and name; Unity's copy constructor takes the shader and every
        /// property of the source material.
        /// </summary>
        public Material(Material source) { color = source.color; name = source.name; }
    }

    public class Font : Object { }

    public class Canvas : Behaviour
    {
        public bool overrideSorting;
        public string sortingLayerName = "Default";
        public int sortingOrder;
    }

    public class CanvasGroup : Behaviour
    {
        public float alpha = 1f;
        public bool interactable = true, blocksRaycasts = true;
    }

    /// <summary>Orthographic by default, its view centred on its position. Camera.main is the MainCamera-tagged one, else the first
    /// active one, else (standing in for the camera every scene has) a new "Main Camera" in the active scene.</summary>
    public class Camera : Behaviour
    {
        public float orthographicSize = 5f;
        public float aspect => Screen.height == 0 ? 1f : (float)Screen.width / Screen.height;

        public static Camera main
        {
            get
            {
                var all = FindObjectsOfType<Camera>();
                // Unity returns null when no enabled camera is tagged MainCamera; here an untagged
                // camera, or a newly made one, is returned instead.
                var cam = all.FirstOrDefault(c => c.CompareTag("MainCamera")) ?? all.FirstOrDefault();
                if (cam != null) return cam;
                var go = new GameObject("Main Camera") { tag = "MainCamera" };
                go.transform.position = new Vector3(0, 0, -10);
                return go.AddComponent<Camera>();
            }
        }

        public Vector3 ScreenToWorldPoint(Vector3 p)
        {
            // The camera is treated as orthographic and unrotated, while Unity applies the
            // camera's rotation and projection.
            var c = transform.position;
            return new Vector3(c.x + (p.x / Screen.width - 0.5f) * 2f * orthographicSize * aspect, c.y + (p.y / Screen.height - 0.5f) * 2f * orthographicSize, c.z + p.z);
        }
        public Vector3 WorldToScreenPoint(Vector3 w)
        {
            var c = transform.position;
            return new Vector3(((w.x - c.x) / (2f * orthographicSize * aspect) + 0.5f) * Screen.width, ((w.y - c.y) / (2f * orthographicSize) + 0.5f) * Screen.height, w.z - c.z);
        }
    }

    public class Collider2D : Behaviour
    {
        public Vector2 offset;
        public virtual Bounds bounds => new Bounds(transform.position + (Vector3)offset, Vector3.zero);
    }

    public class BoxCollider2D : Collider2D
    {
        public Vector2 size = Vector2.one;
        /// <summary>
        /// The offset is not scaled and rotation is ignored. In Unity the offset is in local space
        /// and the bounds enclose the rotated box.
        /// </summary>
        public override Bounds bounds => new Bounds(transform.position + (Vector3)offset, Vector3.Scale(size, transform.lossyScale));
    }
}
