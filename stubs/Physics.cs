// Stand-in for Unity: plain 2D physics. Colliders are axis-aligned boxes; bodies move by their velocity and
// go back from a solid collider with no body that they run into; overlaps that begin send trigger or
// collision messages, overlaps that end send trigger exits.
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
        public PhysicsMaterial2D sharedMaterial;
        public Rigidbody2D attachedRigidbody => GetComponentInParent<Rigidbody2D>();
        internal virtual Vector2 HalfSize() => Vector2.zero;
        internal bool Active => !destroyed && enabled && gameObject.activeInHierarchy;

        public Bounds bounds
        {
            get
            {
                Vector2 h = HalfSize();
                float a = this is CircleCollider2D ? 0f : transform.eulerAngles.z * Mathf.Deg2Rad, c = Math.Abs(Mathf.Cos(a)), s = Math.Abs(Mathf.Sin(a));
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

    public class PhysicsMaterial2D : Object
    {
        /// <summary>How much of its speed into a collider a body keeps, turned back: 0 stops, 1 bounces whole.</summary>
        public float bounciness;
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
        /// <summary>
        /// These calls cannot be undone here. Unity's forms take a third argument, ignore, which
        /// re-enables the pair when it is false.
        /// </summary>
        public static void IgnoreCollision(Collider2D a, Collider2D b) => ignored.Add(Key(a, b));
        public static void IgnoreLayerCollision(int a, int b) => ignoredLayers.Add(a < b ? (a, b) : (b, a));

        /// <summary>
        /// A mask of -1, the default of the queries below, takes every layer, Ignore Raycast
        /// included. Unity's default, Physics2D.DefaultRaycastLayers, leaves that layer out.
        /// </summary>
        static IEnumerable<Collider2D> Query(int layerMask) =>
            Engine.colliders.Where(c => c.Active && (layerMask & (1 << c.gameObject.layer)) != 0).ToList();

        public static Collider2D OverlapPoint(Vector2 point, int layerMask = -1) => Query(layerMask).FirstOrDefault(c => c.OverlapPoint(point));

        /// <summary>
        /// This stub ignores the angle, so the box is always axis-aligned. Unity turns the box by
        /// that angle before testing.
        /// </summary>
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

        static bool Ignored(Collider2D a, Collider2D b)
        {
            int la = a.gameObject.layer, lb = b.gameObject.layer;
            return ignored.Contains(Key(a, b)) || ignoredLayers.Contains(la < lb ? (la, lb) : (lb, la));
        }

        /// <summary>
        /// A body moves by its velocity. Where a solid collider of its own comes to overlap a solid collider that
        /// has no body, and did not before, the body goes back to where it was, its velocity into that collider is
        /// dropped or turned back as far as its collider bounces, and the two count as touching.
        /// </summary>
        static void Move(Rigidbody2D body, float dt, List<(Collider2D collider, Bounds box)> walls, HashSet<(Collider2D, Collider2D)> blocked)
        {
            var solids = body.GetComponentsInChildren<Collider2D>().Where(c => c.Active && !c.isTrigger && c.attachedRigidbody == body).ToList();
            var before = solids.Select(c => c.bounds).ToList();
            Vector3 from = body.transform.position;
            body.transform.position += (Vector3)(body.velocity * dt);
            Vector2 v = body.velocity;
            bool hit = false, backX = false, backY = false;
            float bounce = 0f;
            for (int i = 0; i < solids.Count; i++)
            {
                var after = solids[i].bounds;
                foreach (var (wall, box) in walls)
                {
                    if (!Overlaps(after, box) || Overlaps(before[i], box) || Ignored(solids[i], wall)) continue;
                    hit = true;
                    blocked.Add(Key(solids[i], wall));
                    backX |= (v.x > 0 && before[i].max.x <= box.min.x) || (v.x < 0 && before[i].min.x >= box.max.x);
                    backY |= (v.y > 0 && before[i].max.y <= box.min.y) || (v.y < 0 && before[i].min.y >= box.max.y);
                    if (solids[i].sharedMaterial != null) bounce = solids[i].sharedMaterial.bounciness;
                }
            }
            if (!hit) return;
            body.transform.position = from;
            body.velocity = new Vector2(backX ? -v.x * bounce : v.x, backY ? -v.y * bounce : v.y);
        }

        /// <summary>One physics step: bodies move, then overlaps that began or ended send their messages.</summary>
        internal static void Step(float dt)
        {
            var walls = Engine.colliders.Where(c => c.Active && !c.isTrigger && c.attachedRigidbody == null).Select(c => (c, c.bounds)).ToList();
            var blocked = new HashSet<(Collider2D, Collider2D)>();
            foreach (var body in Object.FindObjectsOfType<Rigidbody2D>())
                if (body.velocity != Vector2.zero) Move(body, dt, walls, blocked);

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
                    if (!Ignored(active[i], active[j])) now.Add(Key(active[i], active[j]));
                }
            }
            now.UnionWith(blocked);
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
                // Collisions that end send nothing in this stub, while Unity sends
                // OnCollisionExit2D. No Stay messages are sent for triggers or collisions either.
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
