// Stand-in for Unity's 2D physics: colliders as their bounds in world space, triggers, overlaps and casts.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Collider2D : Behaviour
    {
        public bool isTrigger;
        public Vector2 offset;

        /// <summary>World-space box; a circle overrides Contains and its box is its square.</summary>
        internal virtual Rect Bounds
        {
            // The box stays aligned with the world axes whatever the object's rotation, while
            // Unity's box and polygon colliders turn with their transform.
            get
            {
                Vector2 size = Size();
                Vector3 s = transform.lossyScale;
                size = new Vector2(Math.Abs(size.x * s.x), Math.Abs(size.y * s.y));
                Vector2 c = (Vector2)transform.TransformPoint(offset) - size / 2;
                return new Rect(c, size);
            }
        }
        internal virtual Vector2 Size()
        {
            var sr = GetComponent<SpriteRenderer>();
            if (sr != null && sr.sprite != null) return sr.sprite.rect.size / sr.sprite.pixelsPerUnit;
            return Vector2.one;
        }
        internal virtual bool Contains(Vector2 p) { Rect r = Bounds; return p.x >= r.xMin && p.x <= r.xMax && p.y >= r.yMin && p.y <= r.yMax; }
        internal virtual bool Overlaps(Collider2D o)
        {
            if (o is CircleCollider2D) return o.Overlaps(this);
            Rect a = Bounds, b = o.Bounds;
            return a.xMin <= b.xMax && b.xMin <= a.xMax && a.yMin <= b.yMax && b.yMin <= a.yMax;
        }
        /// <summary>Distance along the ray to the boundary, or -1.</summary>
        internal virtual float Cast(Vector2 o, Vector2 d, float max)
        {
            Rect r = Bounds;
            float t0 = 0, t1 = max;
            for (int axis = 0; axis < 2; axis++)
            {
                float oo = axis == 0 ? o.x : o.y, dd = axis == 0 ? d.x : d.y;
                float lo = axis == 0 ? r.xMin : r.yMin, hi = axis == 0 ? r.xMax : r.yMax;
                if (Math.Abs(dd) < 1e-9f) { if (oo < lo || oo > hi) return -1; continue; }
                float a = (lo - oo) / dd, b = (hi - oo) / dd;
                if (a > b) { float t = a; a = b; b = t; }
                t0 = Math.Max(t0, a); t1 = Math.Min(t1, b);
                if (t0 > t1) return -1;
            }
            return t0;
        }
    }

    public class BoxCollider2D : Collider2D
    {
        public Vector2 size = Vector2.one;
        internal override Vector2 Size() { return size; }
    }

    /// <summary>Its shape is the sprite's box unless points are given.</summary>
    public class PolygonCollider2D : Collider2D
    {
        public Vector2[] points;
        internal override Vector2 Size()
        {
            if (points == null || points.Length == 0) return base.Size();
            // The shape is only a box centred on the offset, as wide as twice the largest absolute
            // x of the points and as tall as twice the largest absolute y; Unity's collider uses
            // the polygon itself.
            return new Vector2(points.Max(p => Math.Abs(p.x)) * 2, points.Max(p => Math.Abs(p.y)) * 2);
        }
    }

    public class CircleCollider2D : Collider2D
    {
        public float radius = 0.5f;
        float WorldRadius { get { Vector3 s = transform.lossyScale; return radius * Math.Max(Math.Abs(s.x), Math.Abs(s.y)); } }
        Vector2 Center { get { return transform.TransformPoint(offset); } }
        internal override Vector2 Size() { return Vector2.one * radius * 2; }
        internal override bool Contains(Vector2 p) { return (p - Center).sqrMagnitude <= WorldRadius * WorldRadius; }
        internal override bool Overlaps(Collider2D o)
        {
            if (o is CircleCollider2D)
                return (Center - ((CircleCollider2D)o).Center).magnitude <= WorldRadius + ((CircleCollider2D)o).WorldRadius;
            Rect b = o.Bounds;
            Vector2 c = Center;
            Vector2 nearest = new Vector2(Mathf.Clamp(c.x, b.xMin, b.xMax), Mathf.Clamp(c.y, b.yMin, b.yMax));
            return (nearest - c).sqrMagnitude <= WorldRadius * WorldRadius;
        }
        internal override float Cast(Vector2 o, Vector2 d, float max)
        {
            Vector2 m = o - Center;
            float b = Vector2.Dot(m, d), c = m.sqrMagnitude - WorldRadius * WorldRadius;
            if (c <= 0) return 0;
            float disc = b * b - c;
            if (b > 0 || disc < 0) return -1;
            float t = -b - (float)Math.Sqrt(disc);
            return t <= max ? t : -1;
        }
    }

    public struct RaycastHit2D
    {
        public Collider2D collider { get; internal set; }
        public Vector2 point { get; internal set; }
        public float distance { get; internal set; }
        public static implicit operator bool(RaycastHit2D hit) { return hit.collider != null; }
    }

    public static class Physics2D
    {
        public const int DefaultRaycastLayers = ~4;
        static readonly HashSet<Tuple<Collider2D, Collider2D>> touching = new HashSet<Tuple<Collider2D, Collider2D>>();

        static IEnumerable<Collider2D> Active(int mask)
        {
            foreach (GameObject go in EngineLoop.objects.ToArray())
            {
                if (!go || !go.activeInHierarchy || (mask & (1 << go.layer)) == 0) continue;
                foreach (Collider2D c in go.GetComponents<Collider2D>()) if (c.enabled) yield return c;
            }
        }

        /// <summary>Sends OnTriggerEnter2D / OnTriggerExit2D to both sides, once a fixed step.</summary>
        internal static void Step()
        {
            var all = Active(~0).ToList();
            var now = new HashSet<Tuple<Collider2D, Collider2D>>();
            // Pairs are formed across every layer and need no Rigidbody2D here, while Unity sends
            // trigger messages only when one of the two has a Rigidbody2D and the layer collision
            // matrix lets their layers meet.
            for (int i = 0; i < all.Count; i++)
                for (int j = i + 1; j < all.Count; j++)
                    if ((all[i].isTrigger || all[j].isTrigger) && all[i].gameObject != all[j].gameObject && all[i].Overlaps(all[j]))
                        now.Add(Tuple.Create(all[i], all[j]));
            foreach (var p in now.Where(p => !touching.Contains(p)).ToList()) Notify(p, "OnTriggerEnter2D");
            foreach (var p in touching.Where(p => !now.Contains(p)).ToList()) Notify(p, "OnTriggerExit2D");
            touching.Clear();
            touching.UnionWith(now);
        }
        static void Notify(Tuple<Collider2D, Collider2D> p, string message)
        {
            foreach (var side in new[] { Tuple.Create(p.Item1, p.Item2), Tuple.Create(p.Item2, p.Item1) })
            {
                if (!side.Item1 || !side.Item2) continue;
                foreach (MonoBehaviour mb in side.Item1.GetComponents<MonoBehaviour>()) EngineLoop.SendTo(mb, message, side.Item2);
            }
        }

        public static Collider2D[] OverlapPointAll(Vector2 point) { return OverlapPointAll(point, DefaultRaycastLayers); }
        public static Collider2D[] OverlapPointAll(Vector2 point, int layerMask)
        {
            return Active(layerMask).Where(c => c.Contains(point)).ToArray();
        }
        public static Collider2D[] OverlapCircleAll(Vector2 point, float radius) { return OverlapCircleAll(point, radius, DefaultRaycastLayers); }
        public static Collider2D[] OverlapCircleAll(Vector2 point, float radius, int layerMask)
        {
            return Active(layerMask).Where(c =>
            {
                Rect b = c.Bounds;
                Vector2 n = new Vector2(Mathf.Clamp(point.x, b.xMin, b.xMax), Mathf.Clamp(point.y, b.yMin, b.yMax));
                return c.Contains(point) || (n - point).sqrMagnitude <= radius * radius;
            }).ToArray();
        }
        public static RaycastHit2D[] RaycastAll(Vector2 origin, Vector2 direction, float distance, int layerMask)
        {
            Vector2 d = direction.normalized;
            var hits = new List<RaycastHit2D>();
            foreach (Collider2D c in Active(layerMask))
            {
                float t = c.Cast(origin, d, distance);
                if (t >= 0) hits.Add(new RaycastHit2D { collider = c, point = origin + d * t, distance = t });
            }
            return hits.OrderBy(h => h.distance).ToArray();
        }
        public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction, float distance, int layerMask)
        {
            return RaycastAll(origin, direction, distance, layerMask).FirstOrDefault();
        }
        public static RaycastHit2D[] LinecastAll(Vector2 start, Vector2 end) { return LinecastAll(start, end, DefaultRaycastLayers); }
        public static RaycastHit2D[] LinecastAll(Vector2 start, Vector2 end, int layerMask)
        {
            return RaycastAll(start, end - start, (end - start).magnitude, layerMask);
        }
        public static RaycastHit2D Linecast(Vector2 start, Vector2 end, int layerMask)
        {
            return LinecastAll(start, end, layerMask).FirstOrDefault();
        }
    }
}
