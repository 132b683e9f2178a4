// Stand-in for Unity's UnityEngine.Renderer, MeshRenderer, SkinnedMeshRenderer, LineRenderer, MeshFilter and Mesh (CoreModule): materials, geometry and settings are kept; bounds are computed; nothing is drawn.
using System.Collections.Generic;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public class Renderer : Component
    {
        private Material[] _materials = new Material[0];
        private readonly HashSet<Material> _instances = new HashSet<Material>();
        private readonly MaterialPropertyBlock _block = new MaterialPropertyBlock();

        public bool enabled { get; set; } = true;
        public ShadowCastingMode shadowCastingMode { get; set; } = ShadowCastingMode.On;
        /// <summary>
        /// Unity sets isVisible only while some camera, the scene view included, renders the
        /// object; this stub derives it from enabled and the active hierarchy, with no camera
        /// involved.
        /// </summary>
        public bool isVisible => enabled && gameObject.activeInHierarchy;

        public Material sharedMaterial
        {
            get => _materials.Length > 0 ? _materials[0] : null;
            set { if (_materials.Length == 0) _materials = new Material[1]; _materials[0] = value; }
        }

        public Material[] sharedMaterials
        {
            get => (Material[])_materials.Clone();
            set => _materials = value != null ? (Material[])value.Clone() : new Material[0];
        }

        // As Unity: reading .material gives this renderer its own copy of the shared material, once.
        public Material material
        {
            get { if (_materials.Length == 0) _materials = new Material[1]; return Instance(0); }
            set { sharedMaterial = value; if (value != null) _instances.Add(value); }
        }

        public Material[] materials
        {
            get { for (int i = 0; i < _materials.Length; i++) Instance(i); return sharedMaterials; }
            set { sharedMaterials = value; if (value != null) foreach (var m in value) if (m != null) _instances.Add(m); }
        }

        private Material Instance(int i)
        {
            Material m = _materials[i];
            if (m != null && _instances.Contains(m)) return m;
            m = m != null ? new Material(m) { name = m.name + " (Instance)" } : new Material(Shader.Find("Standard")) { name = "Default-Material (Instance)" };
            _instances.Add(m);
            return _materials[i] = m;
        }

        public void GetPropertyBlock(MaterialPropertyBlock properties)
        {
            properties._props.Clear();
            foreach (var kv in _block._props) properties._props[kv.Key] = kv.Value;
        }

        public void SetPropertyBlock(MaterialPropertyBlock properties)
        {
            _block._props.Clear();
            if (properties != null) foreach (var kv in properties._props) _block._props[kv.Key] = kv.Value;
        }

        public Bounds bounds
        {
            get
            {
                if (!LocalBounds(out Bounds b, out bool world)) return new Bounds(transform.position, Vector3.zero);
                return world ? b : Mesh.TransformBounds(transform.localToWorldMatrix, b);
            }
        }

        internal virtual bool LocalBounds(out Bounds b, out bool world)
        {
            b = default;
            world = false;
            return false;
        }
    }

    public class MeshRenderer : Renderer
    {
        internal override bool LocalBounds(out Bounds b, out bool world)
        {
            world = false;
            Mesh m = GetComponent<MeshFilter>()?.sharedMesh;
            b = m != null ? m.bounds : default;
            return m != null;
        }
    }

    public class SkinnedMeshRenderer : Renderer
    {
        public Mesh sharedMesh { get; set; }
        public Transform[] bones { get; set; } = new Transform[0];
        public Transform rootBone { get; set; }

        /// <summary>
        /// bones and rootBone only hold values here. The box is the mesh's stored bounds seen
        /// through this object's transform, whereas Unity bounds the skinned mesh around its
        /// animated pose and root bone.
        /// </summary>
        internal override bool LocalBounds(out Bounds b, out bool world)
        {
            world = false;
            b = sharedMesh != null ? sharedMesh.bounds : default;
            return sharedMesh != null;
        }
    }

    public enum LineAlignment { View, TransformZ }

    public class LineRenderer : Renderer
    {
        private List<Vector3> _positions = new List<Vector3> { Vector3.zero, new Vector3(0, 0, 1) };

        public float startWidth { get; set; } = 1f;
        public float endWidth { get; set; } = 1f;
        public Color startColor { get; set; } = Color.white;
        public Color endColor { get; set; } = Color.white;
        public bool useWorldSpace { get; set; } = true;
        public LineAlignment alignment { get; set; }
        public int numCapVertices { get; set; }
        public int numCornerVertices { get; set; }

        public int positionCount
        {
            get => _positions.Count;
            set
            {
                value = Mathf.Max(0, value);
                if (value < _positions.Count) _positions.RemoveRange(value, _positions.Count - value);
                while (_positions.Count < value) _positions.Add(Vector3.zero);
            }
        }

        public void SetPosition(int index, Vector3 position) => _positions[index] = position;
        public Vector3 GetPosition(int index) => _positions[index];

        public void SetPositions(Vector3[] positions)
        {
            for (int i = 0; i < positions.Length && i < _positions.Count; i++) _positions[i] = positions[i];
        }

        public int GetPositions(Vector3[] positions)
        {
            int n = Mathf.Min(positions.Length, _positions.Count);
            for (int i = 0; i < n; i++) positions[i] = _positions[i];
            return n;
        }

        /// <summary>
        /// The box covers the points alone; Unity's line bounds also take in the line's width.
        /// </summary>
        internal override bool LocalBounds(out Bounds b, out bool world)
        {
            world = useWorldSpace;
            b = default;
            if (_positions.Count == 0) return false;
            b = new Bounds(_positions[0], Vector3.zero);
            foreach (var p in _positions) b.Encapsulate(p);
            return true;
        }
    }

    public class MeshFilter : Component
    {
        public Mesh sharedMesh { get; set; }
    }

    public class Mesh : Object
    {
        private Vector3[] _vertices = new Vector3[0];
        private Vector3[] _normals = new Vector3[0];
        private Vector2[] _uv = new Vector2[0];
        private int[] _triangles = new int[0];

        public Bounds bounds { get; set; }
        public int vertexCount => _vertices.Length;

        // As Unity, the arrays are copies both ways; setting the vertices recomputes the bounds.
        public Vector3[] vertices
        {
            get => (Vector3[])_vertices.Clone();
            set { _vertices = (Vector3[])value.Clone(); RecalculateBounds(); }
        }

        public Vector3[] normals { get => (Vector3[])_normals.Clone(); set => _normals = (Vector3[])value.Clone(); }
        public Vector2[] uv { get => (Vector2[])_uv.Clone(); set => _uv = (Vector2[])value.Clone(); }
        public int[] triangles { get => (int[])_triangles.Clone(); set => _triangles = (int[])value.Clone(); }

        public void SetVertices(List<Vector3> inVertices) => vertices = inVertices.ToArray();
        /// <summary>
        /// submesh is ignored, so each call replaces the single triangle list; Unity keeps a
        /// separate list per submesh.
        /// </summary>
        public void SetTriangles(int[] inTriangles, int submesh) => triangles = inTriangles;

        public void Clear()
        {
            _vertices = new Vector3[0];
            _normals = new Vector3[0];
            _uv = new Vector2[0];
            _triangles = new int[0];
            bounds = default;
        }

        public void RecalculateBounds()
        {
            if (_vertices.Length == 0) { bounds = default; return; }
            var b = new Bounds(_vertices[0], Vector3.zero);
            foreach (var v in _vertices) b.Encapsulate(v);
            bounds = b;
        }

        // Area-weighted vertex normals from the triangles.
        public void RecalculateNormals()
        {
            var n = new Vector3[_vertices.Length];
            for (int t = 0; t + 2 < _triangles.Length; t += 3)
            {
                int a = _triangles[t], b = _triangles[t + 1], c = _triangles[t + 2];
                Vector3 face = Vector3.Cross(_vertices[b] - _vertices[a], _vertices[c] - _vertices[a]);
                n[a] += face;
                n[b] += face;
                n[c] += face;
            }
            for (int i = 0; i < n.Length; i++) n[i] = n[i].normalized;
            _normals = n;
        }

        internal Vector3 Vertex(int i) => _vertices[i];
        internal int TriangleIndexCount => _triangles.Length;
        internal int TriangleIndex(int i) => _triangles[i];
        internal Vector2 Uv(int i) => i < _uv.Length ? _uv[i] : Vector2.zero;

        // World axis-aligned box around a local box seen through matrix m.
        internal static Bounds TransformBounds(Matrix4x4 m, Bounds b)
        {
            Vector3 c = m.MultiplyPoint(b.center), e = b.extents;
            var ext = new Vector3(
                Mathf.Abs(m.m00) * e.x + Mathf.Abs(m.m01) * e.y + Mathf.Abs(m.m02) * e.z,
                Mathf.Abs(m.m10) * e.x + Mathf.Abs(m.m11) * e.y + Mathf.Abs(m.m12) * e.z,
                Mathf.Abs(m.m20) * e.x + Mathf.Abs(m.m21) * e.y + Mathf.Abs(m.m22) * e.z);
            return new Bounds(c, ext * 2f);
        }
    }
}
