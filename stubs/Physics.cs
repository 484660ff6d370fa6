// Stand-in for Unity: plain 2D physics. Colliders are axis-aligned boxes; bodies move by their velocity;
// overlaps that begin send trigger or collision messages, overlaps that end send trigger exits. Nothing is
// pushed apart.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum ForceMode2D { Impulse }

    public class Rigidbody2D : Component
    {
        public Vector2 velocity;
        /// <summary>A body of unit mass: an impulse adds to the velocity at once.</summary>
        public void AddForce(Vector2 force, ForceMode2D mode) => velocity += force;
    }

    public class Collider2D : Behaviour
    {
        static int count;
        internal readonly int id = ++count;
        public bool isTrigger;
        public Vector2 offset;
        public Rigidbody2D attachedRigidbody => GetComponentInParent<Rigidbody2D>();
        internal virtual Vector2 HalfSize() => Vector2.zero;
        internal bool Active => !destroyed && enabled && gameObject.activeInHierarchy;

        public Bounds bounds
        {
            get
            {
                Vector2 h = HalfSize();
                float a = transform.eulerAngles.z * Mathf.Deg2Rad, c = Math.Abs(Mathf.Cos(a)), s = Math.Abs(Mathf.Sin(a));
                Vector3 center = transform.TransformPoint(offset);
                return new Bounds(new Vector3(center.x, center.y, 0), new Vector3(2 * (c * h.x + s * h.y), 2 * (s * h.x + c * h.y), 0));
            }
        }

        public bool OverlapPoint(Vector2 point)
        {
            var b = bounds;
            return point.x >= b.min.x && point.x <= b.max.x && point.y >= b.min.y && point.y <= b.max.y;
        }
    }

    public class BoxCollider2D : Collider2D
    {
        public Vector2 size = Vector2.one;
        internal override Vector2 HalfSize()
        {
            Vector3 s = transform.lossyScale;
            return new Vector2(Math.Abs(size.x * s.x) / 2, Math.Abs(size.y * s.y) / 2);
        }
    }

    public class CircleCollider2D : Collider2D
    {
        public float radius = 0.5f;
        internal override Vector2 HalfSize()
        {
            Vector3 s = transform.lossyScale;
            float r = radius * Math.Max(Math.Abs(s.x), Math.Abs(s.y));
            return new Vector2(r, r);
        }
    }

    public class Collision2D
    {
        public Collider2D collider { get; internal set; }
        public GameObject gameObject => collider.attachedRigidbody != null ? collider.attachedRigidbody.gameObject : collider.gameObject;
        public Transform transform => gameObject.transform;
    }

    public struct RaycastHit2D
    {
        public Collider2D collider;
        public float distance;
    }

    public static class Physics2D
    {
        internal static readonly HashSet<(Collider2D, Collider2D)> ignored = new HashSet<(Collider2D, Collider2D)>();
        internal static readonly HashSet<(int, int)> ignoredLayers = new HashSet<(int, int)>();
        internal static readonly HashSet<(Collider2D, Collider2D)> touching = new HashSet<(Collider2D, Collider2D)>();

        static (Collider2D, Collider2D) Key(Collider2D a, Collider2D b) => a.id < b.id ? (a, b) : (b, a);
        public static void IgnoreCollision(Collider2D a, Collider2D b) => ignored.Add(Key(a, b));
        public static void IgnoreLayerCollision(int a, int b) => ignoredLayers.Add(a < b ? (a, b) : (b, a));

        static IEnumerable<Collider2D> Query(int layerMask) =>
            Engine.colliders.Where(c => c.Active && (layerMask & (1 << c.gameObject.layer)) != 0).ToList();

        public static Collider2D OverlapPoint(Vector2 point, int layerMask = -1) => Query(layerMask).FirstOrDefault(c => c.OverlapPoint(point));

        public static Collider2D[] OverlapBoxAll(Vector2 point, Vector2 size, float angle, int layerMask = -1)
        {
            var box = new Bounds(point, size);
            return Query(layerMask).Where(c => Overlaps(c.bounds, box)).ToArray();
        }

        public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction, float distance = float.PositiveInfinity, int layerMask = -1)
        {
            Vector2 d = direction.normalized;
            var best = new RaycastHit2D { distance = float.PositiveInfinity };
            foreach (var c in Query(layerMask))
            {
                var b = c.bounds;
                float near = 0f, far = distance;
                if (!Slab(origin.x, d.x, b.min.x, b.max.x, ref near, ref far) || !Slab(origin.y, d.y, b.min.y, b.max.y, ref near, ref far)) continue;
                if (near < best.distance) best = new RaycastHit2D { collider = c, distance = near };
            }
            return best.collider != null ? best : default;
        }

        static bool Slab(float o, float d, float min, float max, ref float near, ref float far)
        {
            if (Math.Abs(d) < 1e-8f) return o >= min && o <= max;
            float t1 = (min - o) / d, t2 = (max - o) / d;
            near = Math.Max(near, Math.Min(t1, t2));
            far = Math.Min(far, Math.Max(t1, t2));
            return near <= far;
        }

        static bool Overlaps(Bounds a, Bounds b) =>
            a.min.x < b.max.x && a.max.x > b.min.x && a.min.y < b.max.y && a.max.y > b.min.y;

        /// <summary>One physics step: bodies move, then overlaps that began or ended send their messages.</summary>
        internal static void Step(float dt)
        {
            foreach (var body in Object.FindObjectsOfType<Rigidbody2D>())
                if (body.velocity != Vector2.zero) body.transform.position += (Vector3)(body.velocity * dt);

            var active = Engine.colliders.Where(c => c.Active).ToList();
            var boxes = active.Select(c => c.bounds).ToArray();
            var bodies = active.Select(c => c.attachedRigidbody).ToArray();
            var now = new HashSet<(Collider2D, Collider2D)>();
            for (int i = 0; i < active.Count; i++)
            {
                if (bodies[i] == null) continue;
                for (int j = 0; j < active.Count; j++)
                {
                    if (i == j || (bodies[j] != null && j < i) || bodies[i] == bodies[j]) continue;
                    if (!Overlaps(boxes[i], boxes[j])) continue;
                    var key = Key(active[i], active[j]);
                    int la = active[i].gameObject.layer, lb = active[j].gameObject.layer;
                    if (ignored.Contains(key) || ignoredLayers.Contains(la < lb ? (la, lb) : (lb, la))) continue;
                    now.Add(key);
                }
            }
            foreach (var (a, b) in now.Where(p => !touching.Contains(p)).ToList())
            {
                if (a.isTrigger || b.isTrigger)
                {
                    Send(a, "OnTriggerEnter2D", b);
                    Send(b, "OnTriggerEnter2D", a);
                }
                else
                {
                    Send(a, "OnCollisionEnter2D", new Collision2D { collider = b });
                    Send(b, "OnCollisionEnter2D", new Collision2D { collider = a });
                }
            }
            foreach (var (a, b) in touching.Where(p => !now.Contains(p)).ToList())
            {
                if (!a.isTrigger && !b.isTrigger) continue;
                if (!a.destroyed && !b.destroyed) { Send(a, "OnTriggerExit2D", b); Send(b, "OnTriggerExit2D", a); }
            }
            touching.Clear();
            touching.UnionWith(now);
        }

        static void Send(Collider2D self, string message, object other)
        {
            if (self.destroyed) return;
            Engine.SendToObject(self.gameObject, message, other);
            var body = self.attachedRigidbody;
            if (body != null && body.gameObject != self.gameObject) Engine.SendToObject(body.gameObject, message, other);
        }
    }
}
