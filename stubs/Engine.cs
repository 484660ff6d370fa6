// Stand-in for Unity: the frame loop, messages by name, coroutines, Instantiate and Destroy, time, input,
// debug output, and the host calls that example/ and tests/ use (Host), which Unity does not have.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    internal static class Engine
    {
        internal class Pending { public Object target; public MonoBehaviour owner; public string method; public double due; }

        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<Collider2D> colliders = new List<Collider2D>();
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        internal static readonly List<Pending> invokes = new List<Pending>();
        static readonly List<Pending> destroys = new List<Pending>();
        static readonly Dictionary<(Type, string, int), MethodInfo> methods = new Dictionary<(Type, string, int), MethodInfo>();
        internal static readonly Dictionary<string, Action> scenes = new Dictionary<string, Action>();
        internal static string sceneToLoad;
        internal static int suspend;
        internal const float FrameStep = 1f / 60f;
        static float fixedAccumulator;

        internal static MethodInfo Method(Type type, string name, int parameters)
        {
            if (methods.TryGetValue((type, name, parameters), out var found)) return found;
            for (var t = type; t != null && t != typeof(MonoBehaviour) && found == null; t = t.BaseType)
                found = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .FirstOrDefault(m => m.Name == name && m.GetParameters().Length == parameters);
            return methods[(type, name, parameters)] = found;
        }

        /// <summary>Calls the named message on one component, as Unity does, logging what it throws.</summary>
        internal static void Send(Component c, string name, params object[] args)
        {
            if (c is not MonoBehaviour || c.destroyed) return;
            var m = Method(c.GetType(), name, args.Length);
            if (m == null) return;
            try
            {
                if (m.Invoke(c, args) is IEnumerator routine) StartCoroutine((MonoBehaviour)c, routine);
            }
            catch (TargetInvocationException e) { Report(e.InnerException); }
        }

        static void Report(Exception e) => Console.WriteLine($"Exception: {e.GetType().Name}: {e.Message}\n{e.StackTrace}");

        /// <summary>Sends a message to every behaviour on the object, active or not, as collisions and animation events are sent.</summary>
        internal static void SendToObject(GameObject g, string name, params object[] args)
        {
            if (g == null || !g.activeInHierarchy) return;
            foreach (var c in g.components.ToList()) Send(c, name, args);
        }

        /// <summary>Runs Awake, OnEnable and OnDisable for what changed under this object.</summary>
        internal static void Refresh(GameObject root)
        {
            if (suspend > 0 || root == null || root.asset || root.destroyed) return;
            foreach (var t in root.transform.Subtree().ToList())
            {
                var g = t.gameObject;
                foreach (var c in g.components.ToList())
                {
                    bool act = g.activeInHierarchy && !c.destroyed;
                    if (act && !c.awoken) { c.awoken = true; Send(c, "Awake"); }
                    bool live = g.activeInHierarchy && !c.destroyed && (c is not Behaviour b || b.enabled);
                    if (live && !c.live) { c.live = true; Send(c, "OnEnable"); }
                    else if (!live && c.live)
                    {
                        c.live = false;
                        Send(c, "OnDisable");
                        if (!g.activeInHierarchy && c is MonoBehaviour mb) StopCoroutines(mb);
                    }
                }
            }
        }

        internal static T Clone<T>(T original, Vector3? position, Quaternion? rotation, Transform parent) where T : Object
        {
            var source = original as GameObject ?? ((Component)(Object)original).gameObject;
            var map = new Dictionary<Object, Object>();
            suspend++;
            var copy = CopyTree(source.transform, map);
            if (parent != null) copy.transform.SetParent(parent, position.HasValue);
            if (position.HasValue) { copy.transform.position = position.Value; copy.transform.rotation = rotation.Value; }
            else if (parent == null) { copy.transform.position = source.transform.position; copy.transform.rotation = source.transform.rotation; }
            foreach (var pair in map.ToList())
                if (pair.Key is Component from && from is not Transform) CopyFields(from, (Component)pair.Value, map);
            suspend--;
            copy.name = source.name + "(Clone)";
            Refresh(copy);
            return (T)map[original];
        }

        static GameObject CopyTree(Transform source, Dictionary<Object, Object> map)
        {
            var s = source.gameObject;
            var g = new GameObject(s.name) { tag = s.tag, layer = s.layer };
            g.active = s.active;
            map[s] = g;
            map[source] = g.transform;
            g.transform.localPosition = source.localPosition;
            g.transform.localRotation = source.localRotation;
            g.transform.localScale = source.localScale;
            foreach (var c in s.components)
                if (c is not Transform) map[c] = g.AttachNew(c.GetType());
            foreach (Transform child in source) CopyTree(child, map).transform.SetParent(g.transform, false);
            return g;
        }

        /// <summary>Copies public and [SerializeField] fields; references into the copied hierarchy point at the copies.</summary>
        static void CopyFields(Component from, Component to, Dictionary<Object, Object> map)
        {
            for (var t = from.GetType(); t != typeof(Object); t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsInitOnly || typeof(Delegate).IsAssignableFrom(f.FieldType) || f.IsDefined(typeof(NonSerializedAttribute))) continue;
                    if (f.IsPublic || f.IsDefined(typeof(SerializeField))) f.SetValue(to, MapValue(f.GetValue(from), map));
                }
        }

        static object MapValue(object value, Dictionary<Object, Object> map)
        {
            switch (value)
            {
                case Object o: return map.TryGetValue(o, out var copy) ? copy : o;
                case Array a:
                    var array = Array.CreateInstance(a.GetType().GetElementType(), a.Length);
                    for (int i = 0; i < a.Length; i++) array.SetValue(MapValue(a.GetValue(i), map), i);
                    return array;
                case IList l when value.GetType().IsGenericType:
                    var list = (IList)Activator.CreateInstance(value.GetType());
                    foreach (var item in l) list.Add(MapValue(item, map));
                    return list;
                // Anything else, such as an instance of a plain serializable class, is handed back
                // as is, so the clone shares it with the original. Unity's Instantiate gives the
                // clone its own copy of such serialized data.
                default: return value;
            }
        }

        internal static void Destroy(Object obj, float delay)
        {
            if (obj != null) destroys.Add(new Pending { target = obj, due = Time.now + delay });
        }

        internal static void DestroyNow(Object obj)
        {
            if (obj == null) return;
            var g = obj as GameObject;
            var parts = g != null ? g.transform.Subtree().SelectMany(t => t.gameObject.components).ToList() : new List<Component> { (Component)obj };
            foreach (var c in parts)
            {
                if (c.live) { c.live = false; Send(c, "OnDisable"); }
                if (c.awoken) Send(c, "OnDestroy");
                c.destroyed = true;
                if (c is Collider2D col) colliders.Remove(col);
                c.owner.components.Remove(c);
            }
            if (g == null) return;
            foreach (var t in g.transform.Subtree().ToList()) { t.gameObject.destroyed = true; objects.Remove(t.gameObject); }
            g.transform.Detach();
        }

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            var co = new Coroutine { owner = owner, routine = routine };
            if (!owner.gameObject.activeInHierarchy)
            {
                Debug.LogError($"Coroutine couldn't be started because the game object '{owner.name}' is inactive!");
                co.done = true;
                return co;
            }
            coroutines.Add(co);
            Advance(co);
            return co;
        }

        internal static void StopCoroutines(MonoBehaviour owner)
        {
            foreach (var co in coroutines) if (co.owner == (object)owner) co.done = true;
        }

        static void Advance(Coroutine co)
        {
            try
            {
                if (!co.routine.MoveNext()) { co.done = true; return; }
            }
            catch (Exception e) { co.done = true; Report(e); return; }
            co.child = null;
            co.resumeAt = -1;
            co.frame = Time.frameCount + 1;
            switch (co.routine.Current)
            {
                case WaitForSeconds w: co.resumeAt = Time.now + w.seconds; break;
                case Coroutine c: co.child = c; break;
                case IEnumerator e: co.child = StartCoroutine(co.owner, e); break;
            }
        }

        static bool Ready(Coroutine co) =>
            co.child != null ? co.child.done : co.resumeAt >= 0 ? Time.now >= co.resumeAt - 1e-5 : Time.frameCount >= co.frame;

        static IEnumerable<Component> Live() => objects.ToList().SelectMany(g => g.components.ToList()).Where(c => c.live);

        static void Message(string name)
        {
            foreach (var c in Live()) if (c.live && c.started) Send(c, name);
        }

        internal static void Frame()
        {
            Time.frameCount++;
            Input.previous = Input.held;
            Input.held = new HashSet<KeyCode>(Host.keys);
            // Every frame advances game time by exactly 1/60 s times timeScale, unlike Unity,
            // where deltaTime follows the real length of the frame. At timeScale 0.5, each Step
            // adds 1/120 s.
            Time.deltaTime = FrameStep * Time.timeScale;
            Time.now += Time.deltaTime;

            SceneManagement.SceneManager.Tick();
            StartPending();
            fixedAccumulator += Time.deltaTime;
            while (fixedAccumulator >= Time.fixedDeltaTime - 1e-6f && Time.fixedDeltaTime > 0)
            {
                fixedAccumulator -= Time.fixedDeltaTime;
                Message("FixedUpdate");
                Physics2D.Step(Time.fixedDeltaTime);
            }
            Message("Update");
            foreach (var inv in invokes.Where(i => Time.now >= i.due - 1e-5).ToList())
            {
                invokes.Remove(inv);
                if (inv.owner != null) Send(inv.owner, inv.method);
            }
            foreach (var co in coroutines.ToList())
                if (!co.done && co.owner != null && co.owner.gameObject.activeInHierarchy && Ready(co)) Advance(co);
            coroutines.RemoveAll(c => c.done || c.owner == null);
            foreach (var c in Live()) c.Tick();
            Message("LateUpdate");
            Microphone.Tick(FrameStep);
            EndOfFrame();
        }

        /// <summary>Start for each live behaviour that has not had it, before its first Update.</summary>
        internal static void StartPending()
        {
            foreach (var c in Live()) if (c is MonoBehaviour && c.live && !c.started) { c.started = true; Send(c, "Start"); }
        }

        static void EndOfFrame()
        {
            if (sceneToLoad != null)
            {
                string name = sceneToLoad;
                sceneToLoad = null;
                LoadScene(name);
            }
            foreach (var d in destroys.Where(d => Time.now >= d.due - 1e-5).ToList())
            {
                destroys.Remove(d);
                DestroyNow(d.target);
            }
        }

        internal static void LoadScene(string name)
        {
            foreach (var g in objects.Where(o => o.transform.parent == null && !o.keep).ToList()) DestroyNow(g);
            SceneManagement.SceneManager.activeScene = name;
            suspend++;
            try { scenes[name](); }
            finally { suspend--; }
            foreach (var g in objects.Where(o => o.transform.parent == null).ToList()) Refresh(g);
        }

        internal static void Clear()
        {
            foreach (var g in objects.Where(o => o.transform.parent == null).ToList()) DestroyNow(g);
            objects.Clear();
            colliders.Clear();
            coroutines.Clear();
            invokes.Clear();
            destroys.Clear();
            sceneToLoad = null;
            fixedAccumulator = 0;
        }
    }

    public sealed class Coroutine
    {
        internal MonoBehaviour owner;
        internal IEnumerator routine;
        internal bool done;
        internal int frame;
        internal double resumeAt;
        internal Coroutine child;
    }

    public sealed class WaitForSeconds
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public static class Time
    {
        internal static double now;
        public static float time => (float)now;
        public static float deltaTime { get; internal set; }
        public static float timeScale { get; set; } = 1f;
        /// <summary>
        /// Starts at 1/60 s here, so at the default timeScale one FixedUpdate runs per frame.
        /// Unity's default fixed timestep is 0.02 s.
        /// </summary>
        public static float fixedDeltaTime { get; set; } = Engine.FrameStep;
        public static int frameCount { get; internal set; }
    }

    /// <summary>
    /// Holds only these keys, numbered from 0 in this order so that A is 1. Unity's KeyCode has
    /// many more keys and gives letters their character codes, so casts between ints and keys
    /// differ.
    /// </summary>
    public enum KeyCode
    {
        None, A, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        Space, Escape, Return, Tab, LeftShift, RightShift, UpArrow, DownArrow, LeftArrow, RightArrow
    }

    public static class Input
    {
        internal static HashSet<KeyCode> held = new HashSet<KeyCode>(), previous = new HashSet<KeyCode>();
        public static bool GetKey(KeyCode key) => held.Contains(key);
        public static bool GetKeyDown(KeyCode key) => held.Contains(key) && !previous.Contains(key);
        public static bool GetKeyUp(KeyCode key) => !held.Contains(key) && previous.Contains(key);
        /// <summary>
        /// An axis name other than these two gives 0 here, unlike Unity, which throws an
        /// ArgumentException for an axis that is not set up.
        /// </summary>
        public static float GetAxisRaw(string axis) => axis switch
        {
            "Horizontal" => Axis(KeyCode.D, KeyCode.RightArrow) - Axis(KeyCode.A, KeyCode.LeftArrow),
            "Vertical" => Axis(KeyCode.W, KeyCode.UpArrow) - Axis(KeyCode.S, KeyCode.DownArrow),
            _ => 0f
        };
        static float Axis(KeyCode a, KeyCode b) => GetKey(a) || GetKey(b) ? 1f : 0f;
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);
        public static void LogWarning(object message) => Console.WriteLine("Warning: " + message);
        public static void LogError(object message) => Console.WriteLine("Error: " + message);
    }

    public static class Application
    {
        /// <summary>
        /// Only sets the flag that the host reads, and nothing stops running, unlike Unity, where a
        /// built player exits.
        /// </summary>
        public static void Quit() => Host.quit = true;
    }

    /// <summary>Host calls for example/ and tests/: not part of Unity.</summary>
    public static class Host
    {
        internal static readonly HashSet<KeyCode> keys = new HashSet<KeyCode>();
        public static bool quit;

        public static void RegisterScene(string name, Action build) => Engine.scenes[name] = build;
        public static void LoadScene(string name) => Engine.LoadScene(name);
        public static void Step(int frames = 1)
        {
            for (int i = 0; i < frames; i++) Engine.Frame();
        }
        /// <summary>Runs the Start that objects activated since the last frame are owed, as Unity does before it delivers pointer events.</summary>
        public static void StartPending() => Engine.StartPending();
        public static void Hold(params KeyCode[] held) => keys.UnionWith(held);
        public static void Release() => keys.Clear();
        public static void SetLayer(int index, string name) => LayerMask.names[index] = name;

        /// <summary>Takes the object out of the world as a prefab asset: it runs nothing until instantiated.</summary>
        public static GameObject MakePrefab(GameObject prefab)
        {
            foreach (var t in prefab.transform.Subtree()) { t.gameObject.asset = true; Engine.objects.Remove(t.gameObject); }
            foreach (var c in prefab.GetComponentsInChildren<Collider2D>(true)) Engine.colliders.Remove(c);
            return prefab;
        }

        /// <summary>Empties the world and the engine's clocks and input, keeping the registered scenes.</summary>
        public static void Reset()
        {
            Engine.Clear();
            keys.Clear();
            Input.held.Clear();
            Input.previous.Clear();
            Time.now = 0;
            Time.timeScale = 1f;
            Time.frameCount = 0;
            Physics2D.ignored.Clear();
            Physics2D.touching.Clear();
            Microphone.Reset();
            SceneManagement.SceneManager.Reset();
            quit = false;
        }
    }
}
