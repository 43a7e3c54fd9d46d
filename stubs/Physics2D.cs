// Stand-in for the Unity engine's 2D physics queries (UnityEngine): colliders and the overlap and
// ray queries that the scripts make over the enabled colliders of active objects. No bodies move.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public abstract class Collider2D : Behaviour
    {
        [field: SerializeField] public Vector2 offset { get; set; }

        public abstract Bounds bounds { get; }

        internal Vector2 Center
        {
            get
            {
                Vector3 s = transform.lossyScale;
                // The offset is scaled but not rotated with the transform, so on a rotated object
                // this centre differs from Unity's.
                return (Vector2)transform.position + new Vector2(offset.x * s.x, offset.y * s.y);
            }
        }

        internal virtual bool Contains(Vector2 p)
        {
            Bounds b = bounds;
            return p.x >= b.min.x && p.x <= b.max.x && p.y >= b.min.y && p.y <= b.max.y;
        }

        /// <summary>
        /// Polygon colliders do not override this, so area queries test their bounding box rather
        /// than their outline, as Unity would.
        /// </summary>
        internal virtual bool OverlapsBox(Vector2 min, Vector2 max)
        {
            Bounds b = bounds;
            return b.min.x <= max.x && b.max.x >= min.x && b.min.y <= max.y && b.max.y >= min.y;
        }

        internal virtual IEnumerable<(Vector2, Vector2)> Edges()
        {
            Bounds b = bounds;
            var c = new Vector2[] { b.min, new Vector2(b.max.x, b.min.y), b.max, new Vector2(b.min.x, b.max.y) };
            for (int i = 0; i < 4; i++) yield return (c[i], c[(i + 1) % 4]);
        }
    }

    public class BoxCollider2D : Collider2D
    {
        [field: SerializeField] public Vector2 size { get; set; } = new Vector2(1, 1);

        public override Bounds bounds
        {
            get
            {
                Vector3 s = transform.lossyScale;
                // The box stays axis-aligned whatever the object's rotation, while Unity's
                // BoxCollider2D turns with its transform. Containment, overlap and ray tests all
                // use this box.
                return new Bounds(Center, new Vector3(Math.Abs(size.x * s.x), Math.Abs(size.y * s.y), 0));
            }
        }
    }

    public class CircleCollider2D : Collider2D
    {
        [field: SerializeField] public float radius { get; set; } = 0.5f;

        internal float WorldRadius
        {
            get { Vector3 s = transform.lossyScale; return radius * Math.Max(Math.Abs(s.x), Math.Abs(s.y)); }
        }

        public override Bounds bounds
        {
            get { return new Bounds(Center, new Vector3(WorldRadius * 2, WorldRadius * 2, 0)); }
        }

        internal override bool Contains(Vector2 p) { return (p - Center).magnitude <= WorldRadius; }

        internal override bool OverlapsBox(Vector2 min, Vector2 max)
        {
            Vector2 c = Center;
            var closest = new Vector2(Mathf.Clamp(c.x, min.x, max.x), Mathf.Clamp(c.y, min.y, max.y));
            return (closest - c).magnitude <= WorldRadius;
        }
    }

    public class PolygonCollider2D : Collider2D
    {
        [SerializeField] List<Vector2[]> paths = new List<Vector2[]>();

        public int pathCount
        {
            get { return paths.Count; }
            set { while (paths.Count < value) paths.Add(new Vector2[0]); while (paths.Count > value) paths.RemoveAt(paths.Count - 1); }
        }

        public Vector2[] GetPath(int index) { return (Vector2[])paths[index].Clone(); }

        public void SetPath(int index, Vector2[] points)
        {
            if (pathCount <= index) pathCount = index + 1;
            paths[index] = (Vector2[])points.Clone();
        }

        IEnumerable<Vector2[]> WorldPaths()
        {
            return paths.Select(p => p.Select(v => (Vector2)transform.TransformPoint(v + offset)).ToArray());
        }

        public override Bounds bounds
        {
            get
            {
                var pts = WorldPaths().SelectMany(p => p).ToList();
                if (pts.Count == 0) return new Bounds(transform.position, Vector3.zero);
                var min = new Vector2(pts.Min(p => p.x), pts.Min(p => p.y));
                var max = new Vector2(pts.Max(p => p.x), pts.Max(p => p.y));
                return new Bounds((min + max) / 2, max - min);
            }
        }

        internal override bool Contains(Vector2 p)
        {
            bool inside = false;
            foreach (var path in WorldPaths())
                for (int i = 0, j = path.Length - 1; i < path.Length; j = i++)
                    if ((path[i].y > p.y) != (path[j].y > p.y)
                        && p.x < (path[j].x - path[i].x) * (p.y - path[i].y) / (path[j].y - path[i].y) + path[i].x)
                        inside = !inside;
            return inside;
        }

        internal override IEnumerable<(Vector2, Vector2)> Edges()
        {
            foreach (var path in WorldPaths())
                for (int i = 0; i < path.Length; i++) yield return (path[i], path[(i + 1) % path.Length]);
        }
    }

    public struct RaycastHit2D
    {
        public Vector2 point;
        public Vector2 normal;
        public float distance;
        public Collider2D collider;

        public static implicit operator bool(RaycastHit2D hit) { return hit.collider != null; }
    }

    public static class Physics2D
    {
        const int DefaultRaycastLayers = ~(1 << 2);

        static IEnumerable<Collider2D> Colliders(int layerMask)
        {
            return Engine.SceneObjects().Where(g => g.activeInHierarchy)
                .SelectMany(g => g.components.OfType<Collider2D>())
                .Where(c => c.enabled && !c.destroyed && (layerMask & (1 << c.gameObject.layer)) != 0);
        }

        public static Collider2D[] OverlapAreaAll(Vector2 pointA, Vector2 pointB, int layerMask = DefaultRaycastLayers)
        {
            var min = new Vector2(Math.Min(pointA.x, pointB.x), Math.Min(pointA.y, pointB.y));
            var max = new Vector2(Math.Max(pointA.x, pointB.x), Math.Max(pointA.y, pointB.y));
            return Colliders(layerMask).Where(c => c.OverlapsBox(min, max)).ToArray();
        }

        public static Collider2D[] OverlapCircleAll(Vector2 point, float radius, int layerMask = DefaultRaycastLayers)
        {
            return Colliders(layerMask).Where(c =>
            {
                if (c is CircleCollider2D circle) return (circle.Center - point).magnitude <= radius + circle.WorldRadius;
                // Box and polygon colliders are measured from their axis-aligned bounding box, so
                // a circle near a polygon's slanted or concave side can count as overlapping where
                // Unity reports no overlap.
                return ((Vector2)c.bounds.ClosestPoint(point) - point).magnitude <= radius;
            }).ToArray();
        }

        /// <summary>
        /// The nearest hit along the ray; a ray that starts inside a collider hits it at its origin,
        /// and a ray of zero length only tests its origin.
        /// </summary>
        public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction, float distance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
        {
            var best = new RaycastHit2D { distance = float.MaxValue };
            Vector2 dir = direction.normalized;
            foreach (var c in Colliders(layerMask))
            {
                if (c.Contains(origin))
                {
                    if (best.distance > 0) best = new RaycastHit2D { point = origin, normal = -dir, distance = 0, collider = c };
                    continue;
                }
                if (distance <= 0 || dir == Vector2.zero) continue;
                foreach (var (a, b) in c.Edges())
                {
                    Vector2 edge = b - a;
                    float denom = dir.x * edge.y - dir.y * edge.x;
                    if (Math.Abs(denom) < 1e-9f) continue;
                    Vector2 ao = a - origin;
                    float t = (ao.x * edge.y - ao.y * edge.x) / denom;
                    float u = (ao.x * dir.y - ao.y * dir.x) / denom;
                    if (t < 0 || t > distance || u < 0 || u > 1 || t >= best.distance) continue;
                    var normal = new Vector2(edge.y, -edge.x).normalized;
                    if (Vector2.Dot(normal, dir) > 0) normal = -normal;
                    best = new RaycastHit2D { point = origin + dir * t, normal = normal, distance = t, collider = c };
                }
            }
            return best.collider != null ? best : default(RaycastHit2D);
        }
    }
}
