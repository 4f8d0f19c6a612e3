// Stand-in for Unity's physics queries over the active colliders (box, sphere, capsule), in world
// space from their transforms including scale, filtered by layer mask and trigger setting.
// No simulation: only the queries the callers make.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum QueryTriggerInteraction { UseGlobal, Ignore, Collide }

    public struct LayerMask
    {
        public int value;
        public static implicit operator int(LayerMask m) => m.value;
        public static implicit operator LayerMask(int v) => new LayerMask { value = v };
    }

    public struct RaycastHit
    {
        public Vector3 point, normal;
        public float distance;
        public Collider collider;
    }

    // Every shape is a core (point, segment or oriented box) grown by a radius.
    internal struct Shape
    {
        public Vector3 a, b;
        public float r;
        public bool box;
        public Vector3[] axes;
        public Vector3 half;

        public static Shape Box(Vector3 c, Quaternion q, Vector3 h) => new Shape { a = c, b = c, box = true, half = h, axes = new[] { q * Vector3.right, q * Vector3.up, q * Vector3.forward } };
        // Nearest point of the core to p.
        public Vector3 Core(Vector3 p)
        {
            if (box)
            {
                var d = p - a; var q = a;
                for (int i = 0; i < 3; i++) q += axes[i] * Mathf.Clamp(Vector3.Dot(d, axes[i]), -half[i], half[i]);
                return q;
            }
            var ab = b - a; float l = ab.sqrMagnitude;
            return l < 1e-12f ? a : a + ab * Mathf.Clamp01(Vector3.Dot(p - a, ab) / l);
        }
        public float Distance(Vector3 p) => (p - Core(p)).magnitude - r;
        public Vector3 Surface(Vector3 p) { var c = Core(p); return c + (p - c).normalized * r; }
        float Radius(Vector3 l) { float s = 0; for (int i = 0; i < 3; i++) s += half[i] * Mathf.Abs(Vector3.Dot(axes[i], l)); return s; }

        public bool Overlaps(Shape o)
        {
            var self = this;
            if (box && o.box)
                return axes.Concat(o.axes).Concat(axes.SelectMany(x => o.axes.Select(y => Vector3.Cross(x, y))))
                    .All(l => l.sqrMagnitude < 1e-10f || Mathf.Abs(Vector3.Dot(o.a - self.a, l)) <= self.Radius(l) + o.Radius(l));
            if (box) return o.Overlaps(this);
            return Physics.Min(t => o.Distance(Vector3.LerpUnclamped(self.a, self.b, t)), 1, out _) <= r;
        }
    }

    public class Collider : Component
    {
        public bool enabled = true, isTrigger;
        internal virtual Shape World => default;
        public Vector3 ClosestPoint(Vector3 position) { var s = World; return s.Distance(position) <= 0 ? position : s.Surface(position); }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center, size = Vector3.one;
        internal override Shape World
        {
            get { var s = transform.lossyScale; return Shape.Box(transform.TransformPoint(center), transform.rotation, Vector3.Scale(size * 0.5f, new Vector3(Mathf.Abs(s.x), Mathf.Abs(s.y), Mathf.Abs(s.z)))); }
        }
    }

    public class SphereCollider : Collider
    {
        public Vector3 center;
        public float radius = 0.5f;
        internal override Shape World
        {
            get { var s = transform.lossyScale; var c = transform.TransformPoint(center); return new Shape { a = c, b = c, r = radius * Mathf.Max(Mathf.Abs(s.x), Mathf.Max(Mathf.Abs(s.y), Mathf.Abs(s.z))) }; }
        }
    }

    public class CapsuleCollider : Collider
    {
        public Vector3 center;
        public float radius = 0.5f, height = 2;
        public int direction = 1;
        internal override Shape World
        {
            get
            {
                var s = transform.lossyScale;
                float along = Mathf.Abs(s[direction]), across = Mathf.Max(Mathf.Abs(s[(direction + 1) % 3]), Mathf.Abs(s[(direction + 2) % 3]));
                var axis = Vector3.zero; axis[direction] = 1;
                float r = radius * across, half = Mathf.Max(0, height * along * 0.5f - r);
                var c = transform.TransformPoint(center); axis = transform.rotation * axis * half;
                return new Shape { a = c - axis, b = c + axis, r = r };
            }
        }
    }

    public static class Physics
    {
        public const int DefaultRaycastLayers = ~(1 << 2), AllLayers = -1;

        static IEnumerable<Collider> Colliders(int mask, QueryTriggerInteraction q) =>
            Object.FindObjectsOfType<Collider>().Where(c => c.enabled && (mask & 1 << c.gameObject.layer) != 0 && !(c.isTrigger && q == QueryTriggerInteraction.Ignore));

        // Minimum of a convex function on [0, length] by ternary search.
        internal static float Min(System.Func<float, float> f, float length, out float at)
        {
            float lo = 0, hi = length;
            for (int i = 0; i < 150 && hi - lo > 1e-5f; i++)
            {
                float m1 = lo + (hi - lo) / 3, m2 = hi - (hi - lo) / 3;
                if (f(m1) <= f(m2)) hi = m2; else lo = m1;
            }
            at = (lo + hi) / 2;
            return f(at);
        }

        // Sweeps a sphere (radius 0 for a ray) along the direction; colliders that already touch
        // the start are skipped for rays and reported at distance 0 for sphere casts.
        static IEnumerable<RaycastHit> Sweep(Vector3 origin, float radius, Vector3 dir, float max, int mask, QueryTriggerInteraction q)
        {
            dir = dir.normalized;
            // An infinite distance is capped at 100000 units here, so colliders farther along the
            // ray are missed. In Unity, Mathf.Infinity leaves the cast unbounded.
            if (float.IsInfinity(max)) max = 1e5f;
            foreach (var c in Colliders(mask, q))
            {
                var s = c.World;
                float F(float t) => s.Distance(origin + dir * t) - radius;
                if (F(0) <= 0)
                {
                    if (radius > 0) yield return new RaycastHit { collider = c, normal = -dir };
                    continue;
                }
                if (Min(F, max, out float far) > 1e-4f) continue; // the search ends at a face, a hair outside
                float lo = 0, hi = far;
                for (int i = 0; i < 60; i++) { float m = (lo + hi) / 2; if (F(m) > 0) lo = m; else hi = m; }
                var before = origin + dir * (hi - 1e-4f);
                var surface = s.Surface(before);
                yield return new RaycastHit { collider = c, distance = hi, normal = (before - surface).normalized, point = radius > 0 ? surface : origin + dir * hi };
            }
        }

        public static RaycastHit[] RaycastAll(Vector3 origin, Vector3 direction, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal) =>
            Sweep(origin, 0, direction, maxDistance, layerMask, q).OrderBy(h => h.distance).ToArray();
        public static RaycastHit[] RaycastAll(Ray ray, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal) =>
            RaycastAll(ray.origin, ray.direction, maxDistance, layerMask, q);
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hit, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal)
        {
            var all = RaycastAll(origin, direction, maxDistance, layerMask, q);
            hit = all.FirstOrDefault();
            return all.Length > 0;
        }
        public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal) =>
            Raycast(origin, direction, out _, maxDistance, layerMask, q);
        public static bool Raycast(Ray ray, out RaycastHit hit, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal) =>
            Raycast(ray.origin, ray.direction, out hit, maxDistance, layerMask, q);
        public static bool Linecast(Vector3 start, Vector3 end, out RaycastHit hit, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal) =>
            Raycast(start, end - start, out hit, (end - start).magnitude, layerMask, q);
        public static bool Linecast(Vector3 start, Vector3 end, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal) =>
            Linecast(start, end, out _, layerMask, q);
        public static RaycastHit[] SphereCastAll(Ray ray, float radius, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal) =>
            Sweep(ray.origin, radius, ray.direction, maxDistance, layerMask, q).OrderBy(h => h.distance).ToArray();

        static Collider[] Overlap(Shape s, int mask, QueryTriggerInteraction q) => Colliders(mask, q).Where(c => c.World.Overlaps(s)).ToArray();
        public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask = AllLayers, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal) =>
            Overlap(new Shape { a = position, b = position, r = radius }, layerMask, q);
        public static Collider[] OverlapCapsule(Vector3 point0, Vector3 point1, float radius, int layerMask = AllLayers, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal) =>
            Overlap(new Shape { a = point0, b = point1, r = radius }, layerMask, q);
        public static Collider[] OverlapBox(Vector3 center, Vector3 halfExtents, Quaternion orientation, int layerMask = AllLayers, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal) =>
            Overlap(Shape.Box(center, orientation, halfExtents), layerMask, q);
    }
}
