// Stand-in for UnityEngine (CoreModule): renderers and meshes that keep materials, property blocks and geometry; nothing is drawn.
using System;
using System.Collections.Generic;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public class Renderer : Component
    {
        Material[] m_Shared = Array.Empty<Material>();
        bool[] m_Instanced = Array.Empty<bool>();
        MaterialPropertyBlock m_Block;
        bool m_Enabled = true;

        public bool enabled { get => m_Enabled; set => m_Enabled = value; }
        public bool forceRenderingOff { get; set; }

        public Material sharedMaterial
        {
            get => m_Shared.Length > 0 ? m_Shared[0] : null;
            set { if (m_Shared.Length == 0) sharedMaterials = new[] { value }; else { m_Shared[0] = value; m_Instanced[0] = false; } }
        }
        public Material[] sharedMaterials
        {
            get => (Material[])m_Shared.Clone();
            set { m_Shared = value != null ? (Material[])value.Clone() : Array.Empty<Material>(); m_Instanced = new bool[m_Shared.Length]; }
        }
        // Reading material(s) gives this renderer its own copies, as the engine does.
        Material Instance(int i)
        {
            if (!m_Instanced[i] && m_Shared[i] != null)
            {
                var copy = new Material(m_Shared[i]);
                copy.name = m_Shared[i].name + " (Instance)";
                m_Shared[i] = copy;
                m_Instanced[i] = true;
            }
            return m_Shared[i];
        }
        public Material material
        {
            get => m_Shared.Length > 0 ? Instance(0) : null;
            set { sharedMaterial = value; if (m_Instanced.Length > 0) m_Instanced[0] = true; }
        }
        public Material[] materials
        {
            get { for (int i = 0; i < m_Shared.Length; i++) Instance(i); return (Material[])m_Shared.Clone(); }
            set { sharedMaterials = value; for (int i = 0; i < m_Instanced.Length; i++) m_Instanced[i] = true; }
        }

        public bool HasPropertyBlock() => m_Block != null && !m_Block.isEmpty;
        public void SetPropertyBlock(MaterialPropertyBlock properties)
        {
            if (properties == null) { m_Block = null; return; }
            m_Block ??= new MaterialPropertyBlock();
            m_Block.CopyFrom(properties);
        }
        /// <summary>
        /// The material index is ignored, so every index reads and writes the one renderer-wide
        /// block, unlike Unity, which keeps a separate block for each material slot.
        /// </summary>
        public void SetPropertyBlock(MaterialPropertyBlock properties, int materialIndex) => SetPropertyBlock(properties);
        public void GetPropertyBlock(MaterialPropertyBlock dest)
        {
            if (m_Block != null) dest.CopyFrom(m_Block); else dest.Clear();
        }
        /// <summary>
        /// Gives the renderer-wide block whatever the index, unlike Unity, which returns that
        /// slot's own block.
        /// </summary>
        public void GetPropertyBlock(MaterialPropertyBlock dest, int materialIndex) => GetPropertyBlock(dest);

        internal virtual Bounds LocalBounds => new Bounds(Vector3.zero, Vector3.zero);
        public Bounds bounds
        {
            get
            {
                Transform t = transform;
                Bounds lb = LocalBounds;
                if (t == null) return lb;
                Matrix4x4 m = t.localToWorldMatrix;
                Vector3 c = m.MultiplyPoint3x4(lb.center), e = lb.extents;
                Vector3 ax = m.MultiplyVector(new Vector3(e.x, 0f, 0f)), ay = m.MultiplyVector(new Vector3(0f, e.y, 0f)), az = m.MultiplyVector(new Vector3(0f, 0f, e.z));
                Vector3 ext = new Vector3(Math.Abs(ax.x) + Math.Abs(ay.x) + Math.Abs(az.x), Math.Abs(ax.y) + Math.Abs(ay.y) + Math.Abs(az.y), Math.Abs(ax.z) + Math.Abs(ay.z) + Math.Abs(az.z));
                return new Bounds(c, ext * 2f);
            }
        }
        // Seen when enabled, active and inside some enabled camera's view.
        public bool isVisible
        {
            get
            {
                if (!m_Enabled || forceRenderingOff || gameObject == null || !gameObject.activeInHierarchy) return false;
                Bounds b = bounds;
                // Worked out afresh on each read by testing the world bounds against
                // Camera.allCameras, whereas Unity reports what its last render saw, which also
                // counts shadow casting and Scene view cameras.
                foreach (var cam in Camera.allCameras) if (cam.SeesBounds(b)) return true;
                return false;
            }
        }
    }

    public class MeshRenderer : Renderer
    {
        internal override Bounds LocalBounds
        {
            get
            {
                var mf = gameObject != null ? gameObject.GetComponent<MeshFilter>() : null;
                return mf != null && mf.sharedMesh != null ? mf.sharedMesh.bounds : base.LocalBounds;
            }
        }
    }

    public class SkinnedMeshRenderer : Renderer
    {
        public Mesh sharedMesh { get; set; }
        public Transform rootBone { get; set; }
        public Transform[] bones { get; set; } = Array.Empty<Transform>();
        internal override Bounds LocalBounds => sharedMesh != null ? sharedMesh.bounds : base.LocalBounds;
    }


    public sealed class SpriteRenderer : Renderer
    {
        public Sprite sprite { get; set; }
        public Color color { get; set; } = Color.white;
        Vector2? m_Size;
        public Vector2 size { get => m_Size ?? (sprite != null ? new Vector2(sprite.rect.width / sprite.pixelsPerUnit, sprite.rect.height / sprite.pixelsPerUnit) : Vector2.zero); set => m_Size = value; }
        internal override Bounds LocalBounds => sprite != null ? sprite.bounds : base.LocalBounds;
    }

    public sealed class MeshFilter : Component
    {
        Mesh m_Shared;
        bool m_Instanced;
        public Mesh sharedMesh { get => m_Shared; set { m_Shared = value; m_Instanced = false; } }
        // Reading mesh gives this filter its own copy (an empty mesh when it has none).
        public Mesh mesh
        {
            get
            {
                if (!m_Instanced)
                {
                    var copy = m_Shared != null ? new Mesh(m_Shared) : new Mesh();
                    if (m_Shared != null) copy.name = m_Shared.name + " Instance";
                    m_Shared = copy;
                    m_Instanced = true;
                }
                return m_Shared;
            }
            set { m_Shared = value; m_Instanced = true; }
        }
    }

    public sealed class Mesh : Object
    {
        Vector3[] m_Vertices = Array.Empty<Vector3>();
        Vector3[] m_Normals = Array.Empty<Vector3>();
        Vector2[] m_UV = Array.Empty<Vector2>();
        Color[] m_Colors = Array.Empty<Color>();
        int[] m_Triangles = Array.Empty<int>();
        Bounds m_Bounds;

        public Mesh() { }
        internal Mesh(Mesh src)
        {
            m_Vertices = (Vector3[])src.m_Vertices.Clone(); m_Normals = (Vector3[])src.m_Normals.Clone(); m_UV = (Vector2[])src.m_UV.Clone();
            m_Colors = (Color[])src.m_Colors.Clone(); m_Triangles = (int[])src.m_Triangles.Clone(); m_Bounds = src.m_Bounds;
        }

        public int vertexCount => m_Vertices.Length;
        public Vector3[] vertices { get => (Vector3[])m_Vertices.Clone(); set { m_Vertices = (Vector3[])(value ?? Array.Empty<Vector3>()).Clone(); RecalculateBounds(); } }
        public Vector2[] uv { get => (Vector2[])m_UV.Clone(); set => m_UV = (Vector2[])(value ?? Array.Empty<Vector2>()).Clone(); }
        public Color[] colors { get => (Color[])m_Colors.Clone(); set => m_Colors = (Color[])(value ?? Array.Empty<Color>()).Clone(); }
        /// <summary>
        /// Indices are not checked against the vertex count, unlike Unity, which rejects triangles
        /// that point past the last vertex with an error.
        /// </summary>
        public int[] triangles { get => (int[])m_Triangles.Clone(); set => m_Triangles = (int[])(value ?? Array.Empty<int>()).Clone(); }
        public Bounds bounds { get => m_Bounds; set => m_Bounds = value; }
        public void SetColors(Color[] inColors) => colors = inColors;
        public void RecalculateBounds()
        {
            if (m_Vertices.Length == 0) { m_Bounds = default; return; }
            Vector3 mn = m_Vertices[0], mx = m_Vertices[0];
            foreach (var v in m_Vertices) { mn = Vector3.Min(mn, v); mx = Vector3.Max(mx, v); }
            m_Bounds = new Bounds((mn + mx) * 0.5f, mx - mn);
        }
    }
}

namespace UnityEngine.Rendering
{
}
