// Stand-in for Unity's object model: Object (with Unity's "destroyed equals null"), GameObject,
// Component, Behaviour, MonoBehaviour, ScriptableObject and Transform with a real hierarchy.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    [Flags] public enum HideFlags { DontUnloadUnusedAsset = 32 }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class RequireComponent : Attribute
    {
        internal readonly Type[] types;
        public RequireComponent(Type a) { types = new[] { a }; }
        public RequireComponent(Type a, Type b) { types = new[] { a, b }; }
    }

    public class Object
    {
        static int ids;
        [NonSerialized] internal int id = ++ids;
        [NonSerialized] internal bool dead;
        string objectName = "";
        public virtual string name { get => objectName; set => objectName = value; }
        public HideFlags hideFlags { get; set; }
        public int GetInstanceID() => id;
        public override string ToString() => name + " (" + GetType().FullName + ")";
        static bool Alive(Object o) => (object)o != null && !o.dead;
        public static implicit operator bool(Object o) => Alive(o);
        public static bool operator ==(Object a, Object b) => Alive(a) || Alive(b) ? ReferenceEquals(a, b) : true;
        public static bool operator !=(Object a, Object b) => !(a == b);
        public override bool Equals(object o) => ReferenceEquals(this, o) || o == null && !Alive(this);
        public override int GetHashCode() => id;

        public static T Instantiate<T>(T original) where T : Object => Clones.Clone(original, null, false, null, default);
        public static T Instantiate<T>(T original, Transform parent) where T : Object => Clones.Clone(original, parent, false, null, default);
        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object => Clones.Clone(original, parent, worldPositionStays, null, default);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object => Clones.Clone(original, null, false, position, rotation);
        internal Object Copy() { var o = (Object)MemberwiseClone(); o.id = ++ids; return o; }

        // Destruction waits for the end of the current (or next) Engine.Step, then runs OnDisable and OnDestroy.
        public static void Destroy(Object o, float t = 0) { if (o) Engine.doomed.Add((o, Time.time + t)); }
        public static void DestroyImmediate(Object o) { if (o) o.Kill(); }
        internal virtual void Kill() => dead = true;
        public static void DontDestroyOnLoad(Object o)
        {
            var go = o as GameObject ?? (o as Component)?.gameObject;
            // A child, or a component on one, makes its whole root persistent here. Unity instead
            // accepts only root objects and warns about any other.
            if (go) Engine.persistent.Add(go.transform.root.gameObject);
        }
        /// <summary>
        /// Only components on active objects are searched here. A GameObject, ScriptableObject or
        /// other non-component type therefore gives an empty array, unlike Unity, which also
        /// returns loaded objects of those types.
        /// </summary>
        public static T[] FindObjectsOfType<T>() where T : Object =>
            Engine.objects.Where(g => g.activeInHierarchy).SelectMany(g => g.comps.OfType<T>()).ToArray();
    }

    public sealed class GameObject : Object
    {
        [NonSerialized] internal readonly List<Component> comps = new List<Component>();
        [NonSerialized] internal bool self = true;
        public int layer { get; set; }
        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            var t = (Transform)Activator.CreateInstance(components.FirstOrDefault(typeof(Transform).IsAssignableFrom) ?? typeof(Transform));
            t.go = this;
            comps.Add(t);
            Engine.objects.Add(this);
            foreach (var c in components) if (!typeof(Transform).IsAssignableFrom(c)) AddComponent(c);
        }
        public Transform transform => (Transform)comps[0];
        public bool activeSelf => self;
        public bool activeInHierarchy => self && !dead && (transform.p == null || transform.p.gameObject.activeInHierarchy);
        public void SetActive(bool value)
        {
            if (self == value) return;
            bool was = activeInHierarchy;
            self = value;
            if (was != activeInHierarchy) Engine.Activate(this, !was);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public Component AddComponent(Type type)
        {
            foreach (RequireComponent r in type.GetCustomAttributes(typeof(RequireComponent), true))
                foreach (var t in r.types) if (!GetComponent(t)) AddComponent(t);
            var c = (Component)Activator.CreateInstance(type, true);
            c.go = this;
            comps.Add(c);
            if (c is MonoBehaviour b) { Engine.behaviours.Add(b); if (activeInHierarchy) b.Activated(true); }
            return c;
        }
        public T GetComponent<T>() => comps.OfType<T>().FirstOrDefault();
        public Component GetComponent(Type type) => comps.FirstOrDefault(type.IsInstanceOfType);
        public T[] GetComponents<T>() => comps.OfType<T>().ToArray();
        public T GetComponentInChildren<T>(bool includeInactive = false) => Tree(includeInactive).SelectMany(g => g.comps.OfType<T>()).FirstOrDefault();
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => Tree(includeInactive).SelectMany(g => g.comps.OfType<T>()).ToArray();
        public T GetComponentInParent<T>(bool includeInactive = false)
        {
            for (var t = transform; t != null; t = t.p)
                if (includeInactive || t.gameObject.activeInHierarchy)
                    foreach (var c in t.gameObject.comps.OfType<T>()) return c;
            return default;
        }
        // This object and its descendants, depth first, skipping inactive ones unless asked.
        internal IEnumerable<GameObject> Tree(bool includeInactive)
        {
            if (!includeInactive && !activeInHierarchy) yield break;
            yield return this;
            foreach (var k in transform.kids.ToArray())
                foreach (var g in k.gameObject.Tree(includeInactive)) yield return g;
        }
        internal override void Kill()
        {
            if (dead) return;
            if (activeInHierarchy) Engine.Activate(this, false);
            dead = true;
            foreach (var k in transform.kids.ToArray()) k.gameObject.Kill();
            foreach (var c in comps.Skip(1).ToArray()) c.Kill();
            transform.dead = true;
            transform.p?.kids.Remove(transform);
            Engine.objects.Remove(this);
            Engine.persistent.Remove(this);
        }
    }

    public class Component : Object
    {
        [NonSerialized] internal GameObject go;
        public GameObject gameObject => go;
        public Transform transform => go.transform;
        public override string name { get => go.name; set => go.name = value; }
        public T GetComponent<T>() => go.GetComponent<T>();
        public Component GetComponent(Type type) => go.GetComponent(type);
        public T[] GetComponents<T>() => go.GetComponents<T>();
        public T GetComponentInChildren<T>(bool includeInactive = false) => go.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => go.GetComponentsInChildren<T>(includeInactive);
        public T GetComponentInParent<T>(bool includeInactive = false) => go.GetComponentInParent<T>(includeInactive);
        internal override void Kill()
        {
            if (dead) return;
            if (this is Transform) throw new InvalidOperationException("Can't destroy Transform component of '" + go.name + "'.");
            if (this is MonoBehaviour b) b.Dying();
            go.comps.Remove(this);
            dead = true;
        }
    }

    public class Behaviour : Component
    {
        bool on = true;
        public bool enabled
        {
            get => on;
            set { if (on == value) return; on = value; (this as MonoBehaviour)?.Toggled(); }
        }
        public bool isActiveAndEnabled => on && !dead && go.activeInHierarchy;
    }

    public class MonoBehaviour : Behaviour
    {
        [NonSerialized] internal bool awoken, started;
        internal void Activated(bool active)
        {
            if (active)
            {
                if (!awoken) { awoken = true; Engine.Send(this, "Awake"); }
                if (enabled && !dead && go.activeInHierarchy) Engine.Send(this, "OnEnable");
            }
            else if (awoken && enabled) Engine.Send(this, "OnDisable");
        }
        internal void Toggled() { if (awoken && go.activeInHierarchy) Engine.Send(this, enabled ? "OnEnable" : "OnDisable"); }
        internal void Dying()
        {
            if (awoken && isActiveAndEnabled) Engine.Send(this, "OnDisable");
            if (awoken) Engine.Send(this, "OnDestroy");
            Engine.behaviours.Remove(this);
        }
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));
        /// <summary>
        /// No Awake or OnEnable is sent to the new instance here, unlike Unity, which calls both
        /// when it creates a ScriptableObject.
        /// </summary>
        public static ScriptableObject CreateInstance(Type type) => (ScriptableObject)Activator.CreateInstance(type, true);
    }

    public class Transform : Component, IEnumerable
    {
        public Vector3 localPosition;
        public Quaternion localRotation = Quaternion.identity;
        public Vector3 localScale = Vector3.one;
        [NonSerialized] internal Transform p;
        [NonSerialized] internal readonly List<Transform> kids = new List<Transform>();

        public Transform parent { get => p; set => SetParent(value); }
        public Transform root => p == null ? this : p.root;
        public int childCount => kids.Count;
        public Transform GetChild(int i) => kids[i];
        public IEnumerator GetEnumerator() => kids.ToArray().GetEnumerator();
        public void SetAsFirstSibling() { if (p != null) { p.kids.Remove(this); p.kids.Insert(0, this); } }
        public Transform Find(string path)
        {
            var t = this;
            foreach (var n in path.Split('/'))
                if ((t = t.kids.FirstOrDefault(k => k.gameObject.name == n)) == null) return null;
            return t;
        }
        public void SetParent(Transform parent) => SetParent(parent, true);
        public void SetParent(Transform parent, bool worldPositionStays)
        {
            bool was = gameObject.activeInHierarchy;
            Move(parent, worldPositionStays);
            if (was != gameObject.activeInHierarchy) Engine.Activate(gameObject, !was);
        }
        // Reparents without sending activation messages.
        internal void Move(Transform parent, bool worldPositionStays)
        {
            if (parent == this || parent != null && parent.IsChildOf(this)) throw new InvalidOperationException("Cannot parent a transform under itself.");
            Vector3 pos = position, scale = lossyScale;
            Quaternion rot = rotation;
            p?.kids.Remove(this);
            p = parent;
            p?.kids.Add(this);
            if (!worldPositionStays) return;
            position = pos;
            rotation = rot;
            var ps = p == null ? Vector3.one : p.lossyScale;
            localScale = new Vector3(scale.x / ps.x, scale.y / ps.y, scale.z / ps.z);
        }
        public bool IsChildOf(Transform t) => this == t || p != null && p.IsChildOf(t);

        public Matrix4x4 localToWorldMatrix
        {
            get { var m = Matrix4x4.TRS(localPosition, localRotation, localScale); return p == null ? m : p.localToWorldMatrix * m; }
        }
        public Matrix4x4 worldToLocalMatrix => localToWorldMatrix.inverse;
        public Vector3 position
        {
            get => p == null ? localPosition : p.TransformPoint(localPosition);
            set => localPosition = p == null ? value : p.InverseTransformPoint(value);
        }
        public Quaternion rotation
        {
            get => p == null ? localRotation : p.rotation * localRotation;
            set => localRotation = p == null ? value : Quaternion.Inverse(p.rotation) * value;
        }
        public Vector3 lossyScale => p == null ? localScale : Vector3.Scale(p.lossyScale, localScale);
        public Vector3 forward { get => rotation * Vector3.forward; set => rotation = Quaternion.LookRotation(value); }
        public void SetPositionAndRotation(Vector3 pos, Quaternion rot) { position = pos; rotation = rot; }
        public Vector3 TransformPoint(Vector3 v) => localToWorldMatrix.MultiplyPoint3x4(v);
        public Vector3 InverseTransformPoint(Vector3 v) => worldToLocalMatrix.MultiplyPoint3x4(v);
        public Vector3 TransformDirection(Vector3 v) => rotation * v;
        public Vector3 InverseTransformDirection(Vector3 v) => Quaternion.Inverse(rotation) * v;
    }
}
