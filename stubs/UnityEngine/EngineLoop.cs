// Engine stand-in: the frame loop the host (example or test) steps, the MonoBehaviour lifecycle, Destroy, Instantiate,
// and the filling of null serialized fields when a component is added (it stands in for the scenes' wiring).
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.Audio;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class EngineLoop
    {
        /// <summary>Seconds one Step advances (Time.deltaTime before Time.timeScale).</summary>
        public static float frameTime = 0.02f;
        /// <summary>Runs at the end of every frame, after LateUpdate (DOTween, BestHTTP).</summary>
        public static event Action OnFrame;
        /// <summary>Depth of nested auto-filled objects (field of a field ...) below a created object.</summary>
        public const int MaxFillDepth = 4;

        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        internal static readonly List<MonoBehaviour> pendingStart = new List<MonoBehaviour>();
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        internal static readonly List<Invocation> invokes = new List<Invocation>();
        internal static readonly List<(Object obj, float at)> pendingDestroy = new List<(Object, float)>();
        internal static readonly List<Animator> animators = new List<Animator>();
        static readonly ConcurrentQueue<Action> posted = new ConcurrentQueue<Action>();
        static readonly Dictionary<(Type, string, int), MethodInfo> methods = new Dictionary<(Type, string, int), MethodInfo>();

        internal class Invocation { public MonoBehaviour owner; public string method; public float due, rate; }

        /// <summary>Thread-safe: runs the action at the start of the next Step.</summary>
        public static void Post(Action a) => posted.Enqueue(a);

        /// <summary>One frame per count: posted actions, scene loads, Start, FixedUpdate, Update, coroutines, Invoke, LateUpdate, OnFrame, end of frame, Destroy.</summary>
        public static void Step(int frames = 1)
        {
            for (int f = 0; f < frames; f++)
            {
                while (posted.TryDequeue(out var a)) Guard(a);
                SceneManager.ProcessLoads();
                Time.frameCount++;
                Time.unscaledDeltaTime = frameTime;
                Time.unscaledTime += frameTime;
                Time.deltaTime = frameTime * Time.timeScale;
                Time.time += Time.deltaTime;
                RunStarts();
                if (Time.timeScale > 0) Broadcast("FixedUpdate");
                Broadcast("Update");
                foreach (var co in coroutines.ToArray()) if (!co.done && Ready(co)) Advance(co);
                foreach (var inv in invokes.ToArray())
                {
                    if (!invokes.Contains(inv) || inv.due > Time.time + 1e-4f) continue;
                    if (inv.owner.destroyed) { invokes.Remove(inv); continue; }
                    if (inv.rate > 0) inv.due += inv.rate; else invokes.Remove(inv);
                    var m = Find(inv.owner.GetType(), inv.method, 0);
                    if (m == null) Debug.LogError("Trying to Invoke method: " + inv.owner.GetType().Name + "." + inv.method + " couldn't be called.");
                    else Guard(() => m.Invoke(inv.owner, null));
                }
                foreach (var an in animators.ToArray()) an.Apply();
                Broadcast("LateUpdate");
                if (OnFrame != null) foreach (Action h in OnFrame.GetInvocationList()) Guard(h);
                foreach (var co in coroutines.ToArray()) if (!co.done && co.wait is WaitForEndOfFrame) Advance(co);
                foreach (var d in pendingDestroy.ToArray())
                    if (d.at <= Time.time) { pendingDestroy.Remove(d); DestroyNow(d.obj); }
                Input.keysDown.Clear();
            }
        }

        /// <summary>Steps until done() is true (checked before each frame); false when maxFrames pass first.</summary>
        public static bool RunUntil(Func<bool> done, int maxFrames = 10000)
        {
            for (int i = 0; i < maxFrames; i++) { if (done()) return true; Step(); }
            return done();
        }

        /// <summary>Destroys every object and clears the loaded scenes (registrations stay), Time, Input, PlayerPrefs (in memory), OnFrame,
        /// the Random seed (0) and the logs (Debug.logged, AndroidJavaObject.calls), for test isolation.</summary>
        public static void Reset()
        {
            foreach (var go in objects.ToArray()) if (go._transform._parent == null) DestroyNow(go);
            objects.Clear(); behaviours.Clear(); pendingStart.Clear(); coroutines.Clear(); invokes.Clear();
            pendingDestroy.Clear(); animators.Clear();
            while (posted.TryDequeue(out _)) { }
            OnFrame = null;
            SceneManager.Clear();
            Time.Clear();
            Input.Clear();
            Application.quitRequested = false;
            lock (AndroidJavaObject.calls) AndroidJavaObject.calls.Clear();
            PlayerPrefs.DeleteAll();
            Random.InitState(0);
            lock (Debug.logged) Debug.logged.Clear();
        }

        internal static void Guard(Action a)
        {
            try { a(); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); }
            catch (Exception e) { Debug.LogException(e); }
        }

        /// <summary>The most derived method of that name (any visibility) taking argCount parameters.</summary>
        internal static MethodInfo Find(Type type, string name, int argCount)
        {
            var key = (type, name, argCount);
            if (methods.TryGetValue(key, out var m)) return m;
            for (var t = type; m == null && t != null && t != typeof(MonoBehaviour); t = t.BaseType)
                m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .FirstOrDefault(x => x.Name == name && x.GetParameters().Length == argCount);
            return methods[key] = m;
        }

        /// <summary>Sends a message (Awake, OnEnable, Start ...) to one behaviour; an IEnumerator result runs as a coroutine.</summary>
        internal static void Send(MonoBehaviour mb, string message, params object[] args)
        {
            var m = Find(mb.GetType(), message, args.Length);
            if (m == null) return;
            Guard(() =>
            {
                var r = m.Invoke(mb, args.Length == 0 ? null : args);
                if (r is IEnumerator e && !mb.destroyed) mb.StartCoroutine(e);
            });
        }

        /// <summary>Sends a message to every active and enabled behaviour (OnApplicationPause, OnApplicationQuit ...).</summary>
        public static void Broadcast(string message, params object[] args)
        {
            foreach (var mb in behaviours.ToArray())
                if (mb.isActiveAndEnabled && (mb.started || message.StartsWith("OnApplication"))) Send(mb, message, args);
        }

        internal static void QueueStart(MonoBehaviour mb)
        {
            if (mb.started || mb.startQueued) return;
            mb.startQueued = true;
            pendingStart.Add(mb);
        }

        static void RunStarts()
        {
            while (pendingStart.Count > 0)
            {
                var list = pendingStart.ToArray();
                pendingStart.Clear();
                foreach (var mb in list)
                {
                    mb.startQueued = false;
                    if (mb.started || !mb.isActiveAndEnabled) continue;
                    mb.started = true;
                    Send(mb, "Start");
                }
            }
        }

        static void Activate(MonoBehaviour mb)
        {
            if (!mb.awoken) { mb.awoken = true; Send(mb, "Awake"); }
            if (mb._enabled && !mb.destroyed && mb.gameObject.activeInHierarchy) { Send(mb, "OnEnable"); QueueStart(mb); }
        }

        /// <summary>The object's active state in the hierarchy changed: Awake/OnEnable or OnDisable down its subtree.</summary>
        internal static void HierarchyChanged(GameObject go, bool nowActive, bool destroying = false)
        {
            foreach (var c in go.components.ToArray())
            {
                if (!(c is MonoBehaviour mb) || mb.destroyed || !destroying && go.activeInHierarchy != nowActive) continue;
                if (nowActive) Activate(mb);
                else
                {
                    foreach (var co in coroutines.ToArray()) if (co.owner == mb) co.Stop();
                    if (mb._enabled && mb.awoken) Send(mb, "OnDisable");
                }
            }
            foreach (var ch in go._transform.children.ToArray())
                if (ch.gameObject._active && !ch.destroyed && (destroying || go.activeInHierarchy == nowActive)) HierarchyChanged(ch.gameObject, nowActive, destroying);
        }

        internal static Component AddComponent(GameObject go, Type type, bool fill)
        {
            if (go.destroyed) return null;
            if (type == typeof(Transform)) return go._transform;
            if (type == typeof(RectTransform)) return ToRect(go);
            foreach (RequireComponent rc in type.GetCustomAttributes(typeof(RequireComponent), true))
                foreach (var req in new[] { rc.m_Type0, rc.m_Type1, rc.m_Type2 })
                    if (req != null && go.GetComponent(req) == null) AddComponent(go, req, fill);
            var c = (Component)Activator.CreateInstance(type, true);
            c._go = go;
            go.components.Add(c);
            if (fill) Fill(c, go.fillDepth);
            if (c is Animator an) animators.Add(an);
            if (c is MonoBehaviour mb)
            {
                behaviours.Add(mb);
                if (go.activeInHierarchy) Activate(mb);
            }
            return c;
        }

        /// <summary>Gives the object a RectTransform in place of its Transform, keeping its values, parent and children.</summary>
        static RectTransform ToRect(GameObject go)
        {
            if (go._transform is RectTransform r) return r;
            var old = go._transform;
            r = new RectTransform { _go = go, localPosition = old.localPosition, localRotation = old.localRotation, localScale = old.localScale, _parent = old._parent };
            r.children.AddRange(old.children);
            foreach (var ch in r.children) ch._parent = r;
            if (old._parent != null) old._parent.children[old._parent.children.IndexOf(old)] = r;
            go.components[0] = r;
            go._transform = r;
            old.destroyed = true;
            return r;
        }

        static readonly Type[] tooGeneric = { typeof(Component), typeof(Behaviour), typeof(MonoBehaviour), typeof(Object) };

        /// <summary>
        /// Stands in for the scene wiring: null public or [SerializeField] fields (not [HideInInspector], not static) of GameObject or
        /// component type (other than the component's own kind) get a fresh object, inside its own holder object under the component's
        /// (code often hides a wired object's parent panel); a "...prefab" field gets a prefab asset (never active) instead; a singleton type
        /// (with a static Instance) gets the live instance if there is one; arrays and lists of them are left empty;
        /// AudioMixer, AnimationCurve and RectOffset fields get blank ones, as Unity's serializer never leaves them null.
        /// </summary>
        static void Fill(Component c, int depth)
        {
            if (depth >= MaxFillDepth) return;
            for (var t = c.GetType(); t != null && !tooGeneric.Contains(t); t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (!(f.IsPublic && !f.IsDefined(typeof(NonSerializedAttribute), false) || f.IsDefined(typeof(SerializeField), false)) || f.IsInitOnly || f.IsDefined(typeof(HideInInspector), false)) continue;
                    if (f.GetValue(c) != null) continue;
                    var ft = f.FieldType;
                    object v = null;
                    if (ft.IsArray && IsWired(ft.GetElementType())) v = Array.CreateInstance(ft.GetElementType(), 0);
                    else if (ft.IsGenericType && ft.GetGenericTypeDefinition() == typeof(List<>) && IsWired(ft.GetGenericArguments()[0])) v = Activator.CreateInstance(ft);
                    else if (ft == typeof(AnimationCurve) || ft == typeof(RectOffset) || ft == typeof(AudioMixer)) v = Activator.CreateInstance(ft);
                    else if (IsWired(ft) && !ft.IsAbstract && !tooGeneric.Contains(ft) && !ft.ContainsGenericParameters && !ft.IsAssignableFrom(c.GetType()))
                    {
                        if (ft.GetMember("Instance", BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.FlattenHierarchy).Length > 0)
                            v = ft == typeof(GameObject) ? null : Object.FindObjectOfType(ft);
                        else
                        {
                            var go = new GameObject(f.Name) { fillDepth = depth + 1 };
                            if (c.transform is RectTransform) ToRect(go);
                            if (f.Name.IndexOf("prefab", StringComparison.OrdinalIgnoreCase) >= 0) go.isAsset = true;
                            else
                            {
                                var holder = new GameObject(f.Name + "Holder");
                                if (c.transform is RectTransform) ToRect(holder);
                                holder._transform.SetParent(c.transform, false);
                                go._transform.SetParent(holder._transform, false);
                            }
                            v = ft == typeof(GameObject) ? go : (object)AddWired(go, ft);
                        }
                    }
                    if (v != null) f.SetValue(c, v);
                }
        }
        /// <summary>
        /// Adds a component to an object that stands in for a scene object: first the built-in engine components and the Spine
        /// skeleton its code fetches itself (non-serialized fields of Animator, AudioSource, CanvasGroup, SkeletonAnimation ... type,
        /// set by GetComponent in Awake), as the object holds them next to it.
        /// </summary>
        internal static Component AddWired(GameObject go, Type type)
        {
            for (var t = type; t != null && !tooGeneric.Contains(t); t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    var ft = f.FieldType;
                    bool engine = ft.Namespace == "UnityEngine" && !typeof(MonoBehaviour).IsAssignableFrom(ft);
                    if (f.IsDefined(typeof(SerializeField), false) || !(engine || ft.Namespace == "Spine.Unity") || !typeof(Component).IsAssignableFrom(ft)
                        || ft.IsAbstract || ft == typeof(Transform)) continue;
                    if (go.GetComponent(ft) == null) AddComponent(go, ft, false);
                }
            return AddComponent(go, type, true);
        }
        static bool IsWired(Type t) => t == typeof(GameObject) || typeof(Component).IsAssignableFrom(t);

        internal static void DestroyLater(Object obj, float t)
        {
            if (!(obj is null) && !obj.destroyed) pendingDestroy.Add((obj, Time.time + t));
        }

        /// <summary>OnDisable (if it was active) then OnDestroy (if it was awoken), down the whole subtree; removes it.</summary>
        internal static void DestroyNow(Object obj)
        {
            if (obj is null || obj.destroyed) return;
            if (obj is GameObject go)
            {
                if (go.activeInHierarchy) HierarchyChanged(go, false, true);
                Tear(go);
                go._transform._parent?.children.Remove(go._transform);
                go._transform._parent = null;
            }
            else if (obj is Transform) Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead.");
            else if (obj is Component c)
            {
                if (c is MonoBehaviour mb)
                {
                    foreach (var co in coroutines.ToArray()) if (co.owner == mb) co.Stop();
                    if (mb.isActiveAndEnabled && mb.awoken) Send(mb, "OnDisable");
                    if (mb.awoken) Send(mb, "OnDestroy");
                    behaviours.Remove(mb);
                    invokes.RemoveAll(i => i.owner == mb);
                }
                c._go.components.Remove(c);
                if (c is Animator an) animators.Remove(an);
                c.destroyed = true;
            }
            else obj.destroyed = true;
        }

        static void Tear(GameObject go)
        {
            foreach (var ch in go._transform.children.ToArray()) Tear(ch.gameObject);
            foreach (var c in go.components.ToArray())
            {
                if (c is MonoBehaviour mb)
                {
                    foreach (var co in coroutines.ToArray()) if (co.owner == mb) co.Stop();
                    if (mb.awoken) Send(mb, "OnDestroy");
                    behaviours.Remove(mb);
                    invokes.RemoveAll(i => i.owner == mb);
                }
                if (c is Animator an) animators.Remove(an);
                c.destroyed = true;
            }
            go.destroyed = true;
            objects.Remove(go);
        }

        static bool Ready(Coroutine co)
        {
            switch (co.wait)
            {
                case null: return co.yieldFrame < Time.frameCount;
                case WaitForSeconds _: return Time.time + 1e-4f >= co.resumeAt;
                case WaitForEndOfFrame _: return false;
                case Coroutine c: return c.done;
                case AsyncOperation op: return op.isDone;
                default: return co.yieldFrame < Time.frameCount;
            }
        }

        /// <summary>Runs the coroutine to its next yield; a yielded IEnumerator runs nested, its caller resumes when it ends.</summary>
        internal static void Advance(Coroutine co)
        {
            while (!co.done)
            {
                if (co.owner.destroyed) { co.Stop(); return; }
                var top = co.stack.Peek();
                bool moved;
                try { moved = top.MoveNext(); }
                catch (Exception e) { Debug.LogException(e); co.Stop(); return; }
                if (!moved)
                {
                    co.stack.Pop();
                    if (co.stack.Count == 0) co.Stop();
                    continue;
                }
                var y = top.Current;
                if (y is IEnumerator nested) { co.stack.Push(nested); continue; }
                co.wait = y;
                co.yieldFrame = Time.frameCount;
                if (y is WaitForSeconds w) co.resumeAt = Time.time + w.seconds;
                return;
            }
        }

        /// <summary>
        /// Instantiate: a GameObject (or a component's GameObject) is copied with its subtree: new components of the same
        /// types, their public and [SerializeField] fields copied shallowly (references into the copied tree point to the copy),
        /// then Awake/OnEnable run on the active copy. Other objects (assets) are copied member by member.
        /// </summary>
        internal static Object Clone(Object original, Transform parent, bool worldStays, Vector3? pos, Quaternion? rot)
        {
            if (original == null) throw new ArgumentException("The Object you want to instantiate is null.");
            var srcGo = original as GameObject ?? (original as Component)?.gameObject;
            if (srcGo == null) return original.CloneShallow();
            var map = new Dictionary<Object, Object>();
            var root = CopyTree(srcGo, map);
            root.name = srcGo.name + "(Clone)";
            foreach (var pair in map)
                if (pair.Key is Component sc && !(sc is Transform)) CopyFields(sc, (Component)pair.Value, map);
            var rt = root._transform;
            if (parent != null)
            {
                rt._parent = parent; parent.children.Add(rt);
                if (worldStays && pos == null) { rt.position = srcGo._transform.position; rt.rotation = srcGo._transform.rotation; }
            }
            if (pos != null) { rt.position = pos.Value; rt.rotation = rot.Value; }
            if (root.activeInHierarchy) HierarchyChanged(root, true);
            return map[original];
        }

        /// <summary>Stand-ins keep their state in private fields, which Unity would serialize: copied as well.</summary>
        static bool IsStandIn(Type t) => t.Namespace != null && new[] { "UnityEngine", "TMPro", "UIWidgets", "Spine" }.Any(n => t.Namespace.StartsWith(n));

        static GameObject CopyTree(GameObject src, Dictionary<Object, Object> map)
        {
            var g = new GameObject(src.name) { tag = src.tag, layer = src.layer, _active = src._active, fillDepth = src.fillDepth };
            if (src._transform is RectTransform sr)
            {
                var r = ToRect(g);
                r.anchorMin = sr.anchorMin; r.anchorMax = sr.anchorMax; r.pivot = sr.pivot; r.sizeDelta = sr.sizeDelta;
            }
            var t = g._transform;
            t.localPosition = src._transform.localPosition; t.localRotation = src._transform.localRotation; t.localScale = src._transform.localScale;
            map[src] = g; map[src._transform] = t;
            foreach (var c in src.components)
            {
                if (c is Transform) continue;
                var n = (Component)Activator.CreateInstance(c.GetType(), true);
                n._go = g; g.components.Add(n);
                if (c is Behaviour b) ((Behaviour)n)._enabled = b._enabled;
                if (n is MonoBehaviour mb) behaviours.Add(mb);
                if (n is Animator an) animators.Add(an);
                map[c] = n;
            }
            foreach (var ch in src._transform.children)
            {
                var cg = CopyTree(ch.gameObject, map);
                cg._transform._parent = t; t.children.Add(cg._transform);
            }
            return g;
        }

        static void CopyFields(Component from, Component to, Dictionary<Object, Object> map)
        {
            for (var t = from.GetType(); t != null && t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component); t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (!(f.IsPublic && !f.IsDefined(typeof(NonSerializedAttribute), false) || f.IsDefined(typeof(SerializeField), false) || IsStandIn(t)) || f.IsInitOnly) continue;
                    var v = f.GetValue(from);
                    if (v is Object o && map.TryGetValue(o, out var m)) v = m;
                    else if (v is Events.UnityEventBase) v = Activator.CreateInstance(v.GetType());
                    else if (v is Object[] arr && arr.Any(x => !(x is null) && map.ContainsKey(x)))
                    {
                        var copy = (Object[])arr.Clone();
                        for (int i = 0; i < copy.Length; i++) if (!(copy[i] is null) && map.TryGetValue(copy[i], out var mi)) copy[i] = mi;
                        v = copy;
                    }
                    else if (v is IList list && v.GetType().IsGenericType && !(v is Array))
                    {
                        var copy = (IList)Activator.CreateInstance(v.GetType());
                        foreach (var x in list) copy.Add(x is Object xo && map.TryGetValue(xo, out var mx) ? mx : x);
                        v = copy;
                    }
                    f.SetValue(to, v);
                }
        }
    }
}
