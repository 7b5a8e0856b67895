// Stand-in for the Unity engine: 2D box colliders, Rigidbody2D, overlap queries and trigger messages (no dynamics).
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Collider2D : Behaviour
    {
        static int counter;
        [NonSerialized] internal int id = ++counter;
        public Vector2 offset;
        public bool isTrigger;

        internal bool Usable => !destroyed && enabled && gameObject.activeInHierarchy;
        internal Vector2 Center
        {
            get { Vector3 s = transform.lossyScale; return (Vector2)transform.position + new Vector2(offset.x * s.x, offset.y * s.y); }
        }
        internal virtual Vector2 HalfSize => Vector2.zero;
        public bool OverlapPoint(Vector2 p) => Physics2D.Hits(this) && Physics2D.Overlap(this, p, Vector2.zero);
    }

    public class BoxCollider2D : Collider2D
    {
        public Vector2 size = Vector2.one;
        /// <summary>
        /// Rotation is ignored, so boxes stay axis-aligned, unlike Unity's, which turn with the
        /// transform.
        /// </summary>
        internal override Vector2 HalfSize
        {
            get { Vector3 s = transform.lossyScale; return new Vector2(Math.Abs(size.x * s.x), Math.Abs(size.y * s.y)) / 2; }
        }
    }

    public class Rigidbody2D : Component
    {
        /// <summary>
        /// Moves the transform at once; Unity moves the body during the next physics step.
        /// </summary>
        public void MovePosition(Vector2 p) => transform.position = new Vector3(p.x, p.y, transform.position.z);
    }

    public static class Physics2D
    {
        public static bool queriesHitTriggers = true;
        static HashSet<(Collider2D, Collider2D)> touching = new HashSet<(Collider2D, Collider2D)>();

        internal static bool Hits(Collider2D c) => c.Usable && (queriesHitTriggers || !c.isTrigger);
        static IEnumerable<Collider2D> Queryable() => Engine.ComponentsOf<Collider2D>().Where(Hits);

        // A circle against each collider's box: the box's nearest point to p lies within the radius.
        public static Collider2D[] OverlapCircleAll(Vector2 p, float radius) =>
            Queryable().Where(c =>
            {
                Vector2 b = c.Center, h = c.HalfSize;
                var nearest = new Vector2(Mathf.Clamp(p.x, b.x - h.x, b.x + h.x), Mathf.Clamp(p.y, b.y - h.y, b.y + h.y));
                return Vector2.Distance(nearest, p) <= radius;
            }).ToArray();
        /// <summary>
        /// The angle is ignored, so the box is never rotated as it would be in Unity.
        /// </summary>
        public static Collider2D OverlapBox(Vector2 point, Vector2 size, float angle) =>
            Queryable().FirstOrDefault(c => Overlap(c, point, size / 2));

        // Does collider c's box overlap a box of half size h centred on p?
        internal static bool Overlap(Collider2D c, Vector2 p, Vector2 h) =>
            Math.Abs(c.Center.x - p.x) <= c.HalfSize.x + h.x && Math.Abs(c.Center.y - p.y) <= c.HalfSize.y + h.y;

        // Each frame: trigger enter/exit between a collider with a Rigidbody2D (on it or a parent) and a trigger.
        internal static void Step()
        {
            var all = Engine.ComponentsOf<Collider2D>().Where(c => c.Usable).ToList();
            var now = new HashSet<(Collider2D, Collider2D)>();
            foreach (var a in all)
            {
                if (a.GetComponentInParent<Rigidbody2D>() == null) continue;
                foreach (var b in all)
                    if (b.gameObject != a.gameObject && (a.isTrigger || b.isTrigger) && Overlap(a, b.Center, b.HalfSize))
                        now.Add(a.id < b.id ? (a, b) : (b, a));
            }
            var ended = touching.Where(p => !now.Contains(p)).OrderBy(p => p.Item1.id).ThenBy(p => p.Item2.id).ToList();
            var begun = now.Where(p => !touching.Contains(p)).OrderBy(p => p.Item1.id).ThenBy(p => p.Item2.id).ToList();
            touching = now;
            foreach (var (a, b) in ended) { Send(a, "OnTriggerExit2D", b); Send(b, "OnTriggerExit2D", a); }
            foreach (var (a, b) in begun) { Send(a, "OnTriggerEnter2D", b); Send(b, "OnTriggerEnter2D", a); }
        }
        static void Send(Collider2D to, string msg, Collider2D other)
        {
            if (!to.destroyed && to.gameObject.activeInHierarchy) to.gameObject.SendMessageInternal(msg, other);
        }

        internal static void Reset() { queriesHitTriggers = true; touching.Clear(); }
    }
}
