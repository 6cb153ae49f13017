// Stand-in for Unity's physics types: convex collider shapes, overlap and ray queries, trigger enter messages.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum QueryTriggerInteraction { UseGlobal, Ignore, Collide }
    public enum ForceMode { Force, Acceleration, Impulse, VelocityChange }

    public abstract class Collider : Component
    {
        public bool enabled { get; set; } = true;
        public bool isTrigger { get; set; }

        /// <summary>World axis-aligned box around the shape.</summary>
        public abstract Bounds bounds { get; }

        /// <summary>The point itself when inside, else the nearest point on the surface.</summary>
        public abstract Vector3 ClosestPoint(Vector3 point);

        internal bool TakesPart => enabled && gameObject != null && gameObject.activeInHierarchy;
        internal static float MaxAbs(float a, float b) => Mathf.Max(Mathf.Abs(a), Mathf.Abs(b));
        // Nearest point of the ball (c, r): the point itself when inside.
        internal static Vector3 Ball(Vector3 c, float r, Vector3 point) =>
            (point - c).sqrMagnitude <= r * r ? point : c + (point - c).normalized * r;
    }

    public class SphereCollider : Collider
    {
        public Vector3 center = Vector3.zero;
        public float radius = 0.5f;

        Vector3 WorldCenter => transform.TransformPoint(center);
        float WorldRadius { get { var s = transform.lossyScale; return radius * MaxAbs(s.x, MaxAbs(s.y, s.z)); } }

        public override Bounds bounds => new Bounds(WorldCenter, Vector3.one * (2f * WorldRadius));

        public override Vector3 ClosestPoint(Vector3 point) => Ball(WorldCenter, WorldRadius, point);
    }

    public class BoxCollider : Collider
    {
        public Vector3 center = Vector3.zero;
        public Vector3 size = Vector3.one;

        public override Bounds bounds
        {
            get
            {
                Vector3 h = size * 0.5f;
                var b = new Bounds(transform.TransformPoint(center), Vector3.zero);
                for (int i = 0; i < 8; i++)
                    b.Encapsulate(transform.TransformPoint(center + new Vector3((i & 1) == 0 ? -h.x : h.x, (i & 2) == 0 ? -h.y : h.y, (i & 4) == 0 ? -h.z : h.z)));
                return b;
            }
        }

        // Clamped in the box's local space, so turned and scaled boxes work.
        public override Vector3 ClosestPoint(Vector3 point)
        {
            Vector3 p = transform.InverseTransformPoint(point), h = size * 0.5f, lo = center - h, hi = center + h;
            var q = new Vector3(Mathf.Clamp(p.x, lo.x, hi.x), Mathf.Clamp(p.y, lo.y, hi.y), Mathf.Clamp(p.z, lo.z, hi.z));
            return q.x == p.x && q.y == p.y && q.z == p.z ? point : transform.TransformPoint(q);
        }
    }

    public class CapsuleCollider : Collider
    {
        public Vector3 center = Vector3.zero;
        public float radius = 0.5f;
        public float height = 2f;

        // World segment (a..b) and radius; the capsule runs along local Y.
        void Shape(out Vector3 a, out Vector3 b, out float r)
        {
            var s = transform.lossyScale;
            r = radius * MaxAbs(s.x, s.z);
            Vector3 top = transform.TransformPoint(center + Vector3.up * (height * 0.5f));
            Vector3 bottom = transform.TransformPoint(center - Vector3.up * (height * 0.5f));
            Vector3 mid = (top + bottom) * 0.5f, dir = (top - bottom).normalized;
            float half = Mathf.Max((top - bottom).magnitude * 0.5f - r, 0f);
            a = mid - dir * half;
            b = mid + dir * half;
        }

        public override Bounds bounds
        {
            get { Shape(out var a, out var b, out float r); var box = new Bounds(a, Vector3.zero); box.Encapsulate(b); box.extents += Vector3.one * r; return box; }
        }

        public override Vector3 ClosestPoint(Vector3 point)
        {
            Shape(out var a, out var b, out float r);
            Vector3 ab = b - a;
            float len2 = ab.sqrMagnitude;
            float t = len2 > 0f ? Mathf.Clamp01(Vector3.Dot(point - a, ab) / len2) : 0f;
            return Ball(a + ab * t, r, point);
        }
    }

    public struct RaycastHit { public Collider collider; public Vector3 point; public float distance; }

    public static class Physics
    {
        static HashSet<(int, int)> touching = new HashSet<(int, int)>();

        static List<Collider> Active(int layerMask, QueryTriggerInteraction q)
        {
            var list = new List<Collider>();
            foreach (var c in Object.FindObjectsByType<Collider>(FindObjectsSortMode.None))
                if (c.TakesPart && (layerMask & (1 << c.gameObject.layer)) != 0 && !(c.isTrigger && q == QueryTriggerInteraction.Ignore))
                    list.Add(c);
            return list;
        }

        public static int OverlapSphereNonAlloc(Vector3 position, float radius, Collider[] results, int layerMask,
            QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            int n = 0;
            foreach (var c in Active(layerMask, queryTriggerInteraction))
                if (n < results.Length && (c.ClosestPoint(position) - position).sqrMagnitude <= radius * radius) results[n++] = c;
            return n;
        }

        // Sphere-marches along the ray with the exact distance to each convex shape. A collider that
        // already holds the origin is not reported.
        public static int RaycastNonAlloc(Vector3 origin, Vector3 direction, RaycastHit[] results, float maxDistance,
            int layerMask, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            Vector3 dir = direction.normalized;
            if (dir.sqrMagnitude < 0.5f) return 0;
            int n = 0;
            foreach (var c in Active(layerMask, queryTriggerInteraction))
            {
                if (n >= results.Length) break;
                float t = 0f;
                for (int i = 0; i < 256 && t <= maxDistance; i++)
                {
                    Vector3 p = origin + dir * t, cp = c.ClosestPoint(p);
                    float d = (cp - p).magnitude;
                    if (d < 1e-4f)
                    {
                        if (t > 0f) results[n++] = new RaycastHit { collider = c, point = cp, distance = t };
                        break;
                    }
                    t += d;
                }
            }
            return n;
        }

        // Alternate projections between two convex shapes meet when the shapes overlap.
        static bool Overlap(Collider a, Collider b)
        {
            Bounds ba = a.bounds, bb = b.bounds;
            Vector3 gap = ba.center - bb.center, reach = ba.extents + bb.extents + Vector3.one * 1e-3f;
            if (Mathf.Abs(gap.x) > reach.x || Mathf.Abs(gap.y) > reach.y || Mathf.Abs(gap.z) > reach.z) return false;
            Vector3 q = bb.center, p = q;
            for (int i = 0; i < 16; i++) { p = a.ClosestPoint(q); q = b.ClosestPoint(p); }
            return (p - q).sqrMagnitude < 1e-6f;
        }

        /// <summary>Called by the host once a frame: sends OnTriggerEnter for pairs that began to overlap.</summary>
        internal static void Step()
        {
            // Only OnTriggerEnter is ever sent, never OnTriggerStay or OnTriggerExit, and neither
            // collider needs a Rigidbody, unlike Unity, which sends all three and needs a
            // Rigidbody on one of the pair.
            var all = Active(~0, QueryTriggerInteraction.Collide);
            var now = new HashSet<(int, int)>();
            var enters = new List<(Collider, Collider)>();
            for (int i = 0; i < all.Count; i++)
                for (int j = i + 1; j < all.Count; j++)
                {
                    Collider a = all[i], b = all[j];
                    if (!(a.isTrigger || b.isTrigger) || a.gameObject == b.gameObject) continue;
                    if (!a.isTrigger) (a, b) = (b, a);
                    if (!Overlap(a, b)) continue;
                    int ia = a.GetInstanceID(), ib = b.GetInstanceID();
                    var key = ia < ib ? (ia, ib) : (ib, ia);
                    now.Add(key);
                    if (!touching.Contains(key)) enters.Add((a, b));
                }
            touching = now;
            foreach (var (trigger, other) in enters)
            {
                Host.Send(trigger.gameObject, "OnTriggerEnter", other);
                Host.Send(other.gameObject, "OnTriggerEnter", trigger);
            }
        }

        internal static void ResetState() => touching.Clear();
    }

    public class Rigidbody : Component
    {
        public bool isKinematic { get; set; }
        public float mass { get; set; } = 1f;
        public Vector3 velocity { get; set; }

        public void AddForce(Vector3 force, ForceMode mode = ForceMode.Force)
        {
            // The velocity changes at once and nothing here moves the body or applies gravity;
            // isKinematic is ignored, while Unity ignores forces on a kinematic body.
            velocity += mode == ForceMode.Impulse ? force / mass : mode == ForceMode.VelocityChange ? force
                : mode == ForceMode.Acceleration ? force * Time.deltaTime : force * (Time.deltaTime / mass);
        }
    }

    /// <summary>
    /// main here makes no MainCamera tag check, unlike Unity, so any enabled camera on an active
    /// object may be returned.
    /// </summary>
    public class Camera : Behaviour
    {
        /// <summary>The first enabled camera on an active object, or null.</summary>
        public static Camera main => System.Array.Find(FindObjectsByType<Camera>(FindObjectsSortMode.None), c => c.isActiveAndEnabled);
    }

    public static class Gizmos
    {
        public static Color color { get; set; }
        public static void DrawWireSphere(Vector3 center, float radius) { }
    }
}
