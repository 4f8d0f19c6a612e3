// Stand-in for Unity's player loop and its static services: Engine (the stand-in's own frame driver),
// coroutines, Time, Input, Debug and the deep copy behind Object.Instantiate.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;

namespace UnityEngine
{
    public static class Engine
    {
        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        internal static readonly HashSet<GameObject> persistent = new HashSet<GameObject>();
        internal static readonly List<(Object o, float due)> doomed = new List<(Object, float)>();
        static readonly List<Coroutine> routines = new List<Coroutine>();
        static readonly Dictionary<(Type, string), MethodInfo> messages = new Dictionary<(Type, string), MethodInfo>();
        static GameObject holder;

        // The hidden inactive root that parked assets and prefabs live under.
        internal static Transform Holder
        {
            get
            {
                if (holder) return holder.transform;
                holder = new GameObject("[Assets]");
                holder.SetActive(false);
                persistent.Add(holder);
                return holder.transform;
            }
        }
        internal static GameObject Park(GameObject go) { go.transform.SetParent(Holder, false); return go; }

        public static void Step(int n) { for (int i = 0; i < n; i++) Step(); }
        public static void Step()
        {
            Time.deltaTime = Time.fixedDeltaTime;
            Time.time += Time.fixedDeltaTime;
            foreach (var b in behaviours.ToArray()) if (!b.started && b.isActiveAndEnabled) Start(b);
            // Exactly one FixedUpdate runs per frame here, whereas Unity runs as many fixed steps
            // as elapsed time calls for, which can be none or several.
            Phase("FixedUpdate");
            Phase("Update");
            Resume(false);
            Phase("LateUpdate");
            Render();
            Resume(true);
            foreach (var d in doomed.ToArray())
                if (d.due <= Time.time) { doomed.Remove(d); Object.DestroyImmediate(d.o); }
            Input.before = new HashSet<KeyCode>(Input.held);
        }

        // Destroys every scene root but the DontDestroyOnLoad ones and the asset holder.
        public static void ClearScene()
        {
            foreach (var g in objects.ToArray())
                if (g && g.transform.p == null && !persistent.Contains(g)) Object.DestroyImmediate(g);
        }

        static void Phase(string message)
        {
            foreach (var b in behaviours.ToArray())
                if (b.isActiveAndEnabled) { if (!b.started) Start(b); Send(b, message); }
        }
        static void Start(MonoBehaviour b)
        {
            b.started = true;
            if (Send(b, "Start") is IEnumerator e) StartCoroutine(b, e);
        }
        // Cameras "draw" every enabled renderer: OnWillRenderObject runs with Camera.current set.
        static void Render()
        {
            foreach (var cam in Object.FindObjectsOfType<Camera>().Where(c => c.enabled))
            {
                Camera.current = cam;
                foreach (var r in Object.FindObjectsOfType<Renderer>().Where(r => r.enabled))
                    foreach (var b in r.GetComponents<MonoBehaviour>()) if (b.isActiveAndEnabled) Send(b, "OnWillRenderObject");
            }
            Camera.current = null;
        }

        // Calls a Unity message method (any visibility, declared anywhere below MonoBehaviour); an
        // exception is logged and the loop goes on, as in Unity.
        internal static object Send(MonoBehaviour b, string name)
        {
            var type = b.GetType();
            if (!messages.TryGetValue((type, name), out var m))
            {
                for (var t = type; m == null && t != typeof(MonoBehaviour); t = t.BaseType)
                    m = t.GetMethod(name, BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
                messages[(type, name)] = m;
            }
            try { return m?.Invoke(b, null); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException); return null; }
        }

        // Sends Awake/OnEnable (or OnDisable) down the part of the hierarchy whose activeInHierarchy changed.
        internal static void Activate(GameObject g, bool on)
        {
            foreach (var c in g.comps.ToArray()) if (c is MonoBehaviour b && !b.dead) b.Activated(on);
            foreach (var k in g.transform.kids.ToArray()) if (k.gameObject.self) Activate(k.gameObject, on);
        }

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator e)
        {
            var c = new Coroutine { owner = owner, stack = { e } };
            Advance(c);
            if (!c.done) routines.Add(c);
            return c;
        }
        // Runs a coroutine to its next wait; nested IEnumerators run inside it.
        static void Advance(Coroutine c)
        {
            c.wait = null;
            while (c.stack.Count > 0)
            {
                var e = c.stack[c.stack.Count - 1];
                bool more;
                try { more = e.MoveNext(); }
                catch (Exception x) { Debug.LogException(x); c.stack.Clear(); break; }
                if (!more) { c.stack.RemoveAt(c.stack.Count - 1); continue; }
                if (e.Current is IEnumerator inner) { c.stack.Add(inner); continue; }
                c.wait = e.Current;
                if (c.wait is WaitForSeconds w) c.until = Time.time + w.seconds;
                return;
            }
            c.done = true;
        }
        static void Resume(bool endOfFrame)
        {
            foreach (var c in routines.ToArray())
            {
                if (!c.owner || !c.owner.gameObject.activeInHierarchy) c.done = true;
                else if (c.wait is WaitForEndOfFrame != endOfFrame) continue;
                else if (c.wait is WaitForSeconds && Time.time < c.until || c.wait is Coroutine o && !o.done) continue;
                else Advance(c);
                if (c.done) routines.Remove(c);
            }
        }
    }

    public class YieldInstruction { }
    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour owner;
        internal readonly List<IEnumerator> stack = new List<IEnumerator>();
        internal object wait;
        internal float until;
        internal bool done;
    }
    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }
    public sealed class WaitForEndOfFrame : YieldInstruction { }

    // Every step is one fixed step, so deltaTime, fixedTime and unscaledTime follow time.
    public static class Time
    {
        public static float time { get; internal set; }
        public static float deltaTime { get; internal set; }
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static float fixedTime => time;
        public static float unscaledTime => time;
    }

    /// <summary>
    /// Only these few keys exist, numbered in order from zero; Unity's KeyCode has many more keys
    /// with other values (A is 97 there), so casting numbers to KeyCode does not match Unity.
    /// </summary>
    public enum KeyCode { None, A, D, R, S, W, Space, LeftShift, Mouse0, Mouse1, Keypad1 }

    public static class Input
    {
        public static readonly HashSet<KeyCode> held = new HashSet<KeyCode>();
        internal static HashSet<KeyCode> before = new HashSet<KeyCode>();
        public static bool GetKey(KeyCode key) => held.Contains(key);
        public static bool GetKeyDown(KeyCode key) => held.Contains(key) && !before.Contains(key);
    }

    public static class Debug
    {
        /// <summary>
        /// Messages go to standard error instead of Unity's console and log.
        /// </summary>
        public static void LogError(object message) => Console.Error.WriteLine("Error: " + message);
        public static void LogException(Exception e) => Console.Error.WriteLine("Exception: " + e);
    }

    // Object.Instantiate: clones a hierarchy, copying what Unity would serialize and pointing
    // references into the source hierarchy at their clones.
    static class Clones
    {
        static readonly object keep = new object();

        internal static T Clone<T>(T original, Transform parent, bool worldStays, Vector3? pos, Quaternion rot) where T : Object
        {
            if (!original) throw new ArgumentException("The Object you want to instantiate is null.");
            if (original is Material m) return (T)(Object)new Material(m) { name = m.name + "(Clone)" };
            if (!(original is GameObject) && !(original is Component))
            {
                var o = original.Copy();
                Fields(original, o, new Dictionary<Object, Object>(), 0);
                o.name = original.name + "(Clone)";
                return (T)o;
            }
            var source = original as GameObject ?? ((Component)(Object)original).gameObject;
            var map = new Dictionary<Object, Object>();
            var copy = Tree(source, Engine.Holder, map);
            foreach (var pair in map) if (pair.Key is Component) Fields(pair.Key, pair.Value, map, 0);
            copy.name = source.name + "(Clone)";
            var t = copy.transform;
            if (worldStays) { t.position = source.transform.position; t.rotation = source.transform.rotation; t.localScale = source.transform.lossyScale; }
            t.Move(parent, worldStays);
            if (pos.HasValue) { t.position = pos.Value; t.rotation = rot; }
            if (copy.activeInHierarchy) Engine.Activate(copy, true);
            return (T)map[original];
        }

        static GameObject Tree(GameObject src, Transform parent, Dictionary<Object, Object> map)
        {
            var g = new GameObject(src.name, src.transform.GetType()) { layer = src.layer };
            g.self = src.self;
            g.transform.Move(parent, false);
            map[src] = g;
            map[src.transform] = g.transform;
            foreach (var c in src.comps.Skip(1))
            {
                var k = (Component)Activator.CreateInstance(c.GetType(), true);
                k.go = g;
                g.comps.Add(k);
                if (k is MonoBehaviour b) Engine.behaviours.Add(b);
                map[c] = k;
            }
            foreach (var kid in src.transform.kids) Tree(kid.gameObject, g.transform, map);
            return g;
        }

        // Copies the serializable instance fields from src to dst (types below Object), skipping
        // [NonSerialized] ones, delegates and other non-serializable references (dst keeps its own).
        static void Fields(object src, object dst, Dictionary<Object, Object> map, int depth)
        {
            for (var t = src.GetType(); t != typeof(Object) && t != typeof(object); t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                {
                    if (f.IsNotSerialized) continue;
                    if (typeof(Delegate).IsAssignableFrom(f.FieldType)) { f.SetValue(dst, null); continue; }
                    var v = Value(f.GetValue(src), map, depth);
                    if (v != keep) f.SetValue(dst, v);
                }
        }

        static object Value(object v, Dictionary<Object, Object> map, int depth)
        {
            if (v == null) return null;
            if (v is Object o) return map.TryGetValue(o, out var r) ? r : o;
            var t = v.GetType();
            if (t.IsPrimitive || t.IsEnum || v is string) return v;
            if (depth > 10 || v is Delegate) return keep;
            if (v is Array a)
            {
                var n = Array.CreateInstance(t.GetElementType(), a.Length);
                for (int i = 0; i < a.Length; i++) n.SetValue(Value(a.GetValue(i), map, depth + 1), i);
                return n;
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                var n = (IList)Activator.CreateInstance(t);
                foreach (var e in (IList)v) n.Add(Value(e, map, depth + 1));
                return n;
            }
            if (t.IsValueType || t.IsSerializable && !(t.Namespace ?? "").StartsWith("System"))
            {
                var n = t.IsValueType ? v : FormatterServices.GetUninitializedObject(t);
                Fields(v, n, map, depth + 1);
                return n;
            }
            return keep;
        }
    }
}
