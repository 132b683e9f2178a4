// Stand-in for Unity's UnityEngine.Physics, Collider, MeshCollider, BoxCollider, SphereCollider, CapsuleCollider, Rigidbody and RaycastHit (PhysicsModule): raycasts are real geometry against the colliders' shapes (a box, or a mesh's triangles); nothing is simulated.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum QueryTriggerInteraction { UseGlobal, Ignore, Collide }

    public struct RaycastHit
    {
        internal Collider _collider;

        public Vector3 point { get; set; }
        public Vector3 normal { get; set; }
        public float distance { get; set; }
        public int triangleIndex { get; internal set; }
        public Vector2 textureCoord { get; internal set; }
        public Collider collider => _collider;
        public Transform transform => _collider != null ? _collider.transform : null;
        public Rigidbody rigidbody => _collider != null ? _collider.attachedRigidbody : null;
    }

    public class Rigidbody : Component
    {
        public bool isKinematic { get; set; }
        public bool useGravity { get; set; } = true;
        public Vector3 velocity { get; set; }
        public Vector3 position { get => transform.position; set => transform.position = value; }
    }

    public class Collider : Component
    {
        public bool enabled { get; set; } = true;
        public bool isTrigger { get; set; }
        public Rigidbody attachedRigidbody => GetComponentInParent<Rigidbody>();

        // The shape as a box in the object's own space; false when the collider has no shape.
        internal virtual bool LocalBox(out Bounds box) { box = default; return false; }

        public Bounds bounds => LocalBox(out Bounds b) ? Mesh.TransformBounds(transform.localToWorldMatrix, b) : new Bounds(transform.position, Vector3.zero);

        public bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance) => Cast(ray, maxDistance, out hitInfo);

        internal bool Cast(Ray ray, float maxDistance, out RaycastHit hit)
        {
            hit = default;
            Matrix4x4 w2l = transform.worldToLocalMatrix, l2w = transform.localToWorldMatrix;
            Vector3 o = w2l.MultiplyPoint(ray.origin), d = w2l.MultiplyVector(ray.direction);
            if (!LocalCast(o, d, out float t, out Vector3 n, out int tri, out Vector2 uv)) return false;
            Vector3 p = l2w.MultiplyPoint(o + d * t);
            float dist = Vector3.Distance(ray.origin, p);
            if (dist > maxDistance) return false;
            hit = new RaycastHit { _collider = this, point = p, distance = dist, normal = w2l.transpose.MultiplyVector(n).normalized, triangleIndex = tri, textureCoord = uv };
            return true;
        }

        // As Unity's, a ray that starts inside the shape does not hit it.
        internal virtual bool LocalCast(Vector3 o, Vector3 d, out float t, out Vector3 n, out int tri, out Vector2 uv)
        {
            t = 0; n = default; tri = -1; uv = default;
            if (!LocalBox(out Bounds b)) return false;
            float tmin = float.NegativeInfinity, tmax = float.PositiveInfinity;
            int axis = -1;
            for (int i = 0; i < 3; i++)
            {
                if (Math.Abs(d[i]) < 1e-12f)
                {
                    if (o[i] < b.min[i] || o[i] > b.max[i]) return false;
                    continue;
                }
                float t1 = (b.min[i] - o[i]) / d[i], t2 = (b.max[i] - o[i]) / d[i];
                if (Math.Min(t1, t2) > tmin) { tmin = Math.Min(t1, t2); axis = i; }
                tmax = Math.Min(tmax, Math.Max(t1, t2));
            }
            if (axis < 0 || tmin < 0 || tmax < tmin) return false;
            t = tmin;
            n[axis] = -Math.Sign(d[axis]);
            return true;
        }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center { get; set; }
        public Vector3 size { get; set; } = Vector3.one;
        internal override bool LocalBox(out Bounds box) { box = new Bounds(center, size); return true; }
    }

    public class SphereCollider : Collider
    {
        public Vector3 center { get; set; }
        public float radius { get; set; } = 0.5f;
        /// <summary>
        /// Raycasts and overlaps treat the sphere as its bounding cube in this stub, so a ray past
        /// its corners still hits. Unity tests the true sphere.
        /// </summary>
        internal override bool LocalBox(out Bounds box) { box = new Bounds(center, Vector3.one * radius * 2f); return true; }
    }

    public class CapsuleCollider : Collider
    {
        public Vector3 center { get; set; }
        public float radius { get; set; } = 0.5f;
        public float height { get; set; } = 2f;
        public int direction { get; set; } = 1;

        /// <summary>
        /// The capsule is likewise taken as its bounding box, where Unity tests the rounded shape.
        /// </summary>
        internal override bool LocalBox(out Bounds box)
        {
            Vector3 size = Vector3.one * radius * 2f;
            size[direction] = Math.Max(height, radius * 2f);
            box = new Bounds(center, size);
            return true;
        }
    }

    public class MeshCollider : Collider
    {
        private Mesh _mesh;
        private bool _meshSet;

        // Until set, the mesh is the one of the object's MeshFilter, as Unity picks it when the collider is added.
        public Mesh sharedMesh
        {
            get => _meshSet ? _mesh : GetComponent<MeshFilter>()?.sharedMesh;
            set { _mesh = value; _meshSet = true; }
        }

        public bool convex { get; set; }

        internal override bool LocalBox(out Bounds box)
        {
            Mesh m = sharedMesh;
            box = m != null ? m.bounds : default;
            return m != null;
        }

        // Triangles are tested both sides (Moller-Trumbore); the nearest one in front of the origin is hit.
        internal override bool LocalCast(Vector3 o, Vector3 d, out float t, out Vector3 n, out int tri, out Vector2 uv)
        {
            // Unity by default does not hit the back faces of a mesh collider. A convex mesh falls
            // back to its bounds box here, where Unity casts against its convex hull.
            Mesh m = sharedMesh;
            if (m == null || m.TriangleIndexCount < 3 || convex) return base.LocalCast(o, d, out t, out n, out tri, out uv);
            t = float.PositiveInfinity; n = default; tri = -1; uv = default;
            for (int k = 0; k + 2 < m.TriangleIndexCount; k += 3)
            {
                int ia = m.TriangleIndex(k), ib = m.TriangleIndex(k + 1), ic = m.TriangleIndex(k + 2);
                Vector3 a = m.Vertex(ia), e1 = m.Vertex(ib) - a, e2 = m.Vertex(ic) - a;
                Vector3 p = Vector3.Cross(d, e2);
                float det = Vector3.Dot(e1, p);
                if (Math.Abs(det) < 1e-12f) continue;
                Vector3 s = o - a;
                float u = Vector3.Dot(s, p) / det;
                if (u < 0 || u > 1) continue;
                Vector3 q = Vector3.Cross(s, e1);
                float v = Vector3.Dot(d, q) / det;
                if (v < 0 || u + v > 1) continue;
                float tt = Vector3.Dot(e2, q) / det;
                if (tt <= 0 || tt >= t) continue;
                t = tt;
                tri = k / 3;
                Vector3 fn = Vector3.Cross(e1, e2).normalized;
                n = Vector3.Dot(fn, d) > 0 ? -fn : fn;
                uv = m.Uv(ia) * (1 - u - v) + m.Uv(ib) * u + m.Uv(ic) * v;
            }
            return tri >= 0;
        }
    }

    public static class Physics
    {
        public const int IgnoreRaycastLayer = 1 << 2;
        public const int DefaultRaycastLayers = ~IgnoreRaycastLayer;
        public const int AllLayers = ~0;

        public static bool queriesHitTriggers { get; set; } = true;

        private static IEnumerable<Collider> Live(int layerMask, QueryTriggerInteraction q) =>
            Object.FindObjectsOfType<Collider>().Where(c => c.enabled && c.gameObject.activeInHierarchy && (layerMask & (1 << c.gameObject.layer)) != 0
                && (!c.isTrigger || q == QueryTriggerInteraction.Collide || (q == QueryTriggerInteraction.UseGlobal && queriesHitTriggers)));

        // Every enabled collider on the mask that the ray meets, nearest first.
        public static RaycastHit[] RaycastAll(Ray ray, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            // Unity returns RaycastAll hits in no guaranteed order, while this stub sorts them.
            var hits = new List<RaycastHit>();
            foreach (Collider c in Live(layerMask, queryTriggerInteraction))
                if (c.Cast(ray, maxDistance, out RaycastHit h)) hits.Add(h);
            hits.Sort((a, b) => a.distance.CompareTo(b.distance));
            return hits.ToArray();
        }

        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            RaycastHit[] all = RaycastAll(ray, maxDistance, layerMask, queryTriggerInteraction);
            hitInfo = all.Length > 0 ? all[0] : default;
            return all.Length > 0;
        }

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
            => Raycast(new Ray(origin, direction), out hitInfo, maxDistance, layerMask, queryTriggerInteraction);

        // Colliders whose world bounds meet the box's world bounds.
        public static Collider[] OverlapBox(Vector3 center, Vector3 halfExtents, Quaternion orientation, int layerMask = AllLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            Bounds box = Mesh.TransformBounds(Matrix4x4.TRS(center, orientation, Vector3.one), new Bounds(Vector3.zero, halfExtents * 2f));
            return Live(layerMask, queryTriggerInteraction).Where(c => c.bounds.Intersects(box)).ToArray();
        }
    }
}
