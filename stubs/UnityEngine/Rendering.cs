// Stand-in for UnityEngine's rendering API (renderers, meshes, materials, shaders, textures, sprites, lights, cameras), written from the mod's calls.
using System;
using System.Collections.Generic;

namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode { Off = 0, On = 1 }
    public enum LightProbeUsage { BlendProbes = 1 }
}

namespace UnityEngine
{
    public partial class Renderer : Component
    {
        public bool enabled = true;
        Material[] m_Materials = new Material[0];
        bool m_Instanced;
        Bounds? m_BoundsOverride;

        public Rendering.ShadowCastingMode shadowCastingMode = Rendering.ShadowCastingMode.On;
        public bool receiveShadows = true;
        public Rendering.LightProbeUsage lightProbeUsage = Rendering.LightProbeUsage.BlendProbes;

        // World box: the override if set, else the local geometry box through the transform.
        public Bounds bounds
        {
            get
            {
                if (m_BoundsOverride.HasValue) return m_BoundsOverride.Value;
                var local = LocalGeometryBounds();
                if (!local.HasValue) return new Bounds(transform.position, Vector3.zero);
                return ToWorld(BoundsTransform(), local.Value);
            }
            set => m_BoundsOverride = value;
        }

        protected virtual Bounds? LocalGeometryBounds() => null;
        protected virtual Transform BoundsTransform() => transform;

        static Bounds ToWorld(Transform t, Bounds local)
        {
            Vector3 c = local.center, e = local.extents;
            var b = new Bounds(t.TransformPoint(c - e), Vector3.zero);
            for (int i = 1; i < 8; i++)
            {
                var corner = new Vector3((i & 1) != 0 ? e.x : -e.x, (i & 2) != 0 ? e.y : -e.y, (i & 4) != 0 ? e.z : -e.z);
                b.Encapsulate(t.TransformPoint(c + corner));
            }
            return b;
        }

        public Material sharedMaterial
        {
            get => m_Materials.Length > 0 ? m_Materials[0] : null;
            set
            {
                if (m_Materials.Length == 0) m_Materials = new[] { value };
                else m_Materials[0] = value;
            }
        }

        public Material[] sharedMaterials
        {
            get => (Material[])m_Materials.Clone();
            set { m_Materials = value == null ? new Material[0] : (Material[])value.Clone(); m_Instanced = false; }
        }

        // Reading materials gives this renderer its own copies once, as Unity does.
        public Material[] materials
        {
            get { Instance(); return (Material[])m_Materials.Clone(); }
            set { m_Materials = value == null ? new Material[0] : (Material[])value.Clone(); m_Instanced = true; }
        }

        void Instance()
        {
            if (m_Instanced) return;
            for (int i = 0; i < m_Materials.Length; i++)
                if (m_Materials[i] != null)
                    m_Materials[i] = new Material(m_Materials[i]) { name = m_Materials[i].name + " (Instance)" };
            m_Instanced = true;
        }
    }

    public partial class MeshRenderer : Renderer
    {
        protected override Bounds? LocalGeometryBounds()
        {
            var filter = GetComponent<MeshFilter>();
            return filter != null && filter.sharedMesh != null ? filter.sharedMesh.bounds : (Bounds?)null;
        }
    }

    public partial class SkinnedMeshRenderer : Renderer
    {
        public Mesh sharedMesh;
        public Transform[] bones = new Transform[0];
        public Transform rootBone;
        Bounds? m_LocalBounds;

        // Defaults to the mesh's box until set.
        public Bounds localBounds
        {
            get => m_LocalBounds ?? (sharedMesh != null ? sharedMesh.bounds : default);
            set => m_LocalBounds = value;
        }

        protected override Bounds? LocalGeometryBounds() => m_LocalBounds.HasValue || sharedMesh != null ? localBounds : (Bounds?)null;
        protected override Transform BoundsTransform() => rootBone != null ? rootBone : transform;
    }

    public enum LineTextureMode { Stretch = 0 }

    public partial class LineRenderer : Renderer
    {
        readonly List<Vector3> m_Positions = new List<Vector3>();
        public bool useWorldSpace = true;
        public int numCapVertices;
        public LineTextureMode textureMode = LineTextureMode.Stretch;
        public float startWidth = 1f, endWidth = 1f;
        public Color startColor = Color.white, endColor = Color.white;

        public int positionCount
        {
            get => m_Positions.Count;
            set
            {
                while (m_Positions.Count < value) m_Positions.Add(Vector3.zero);
                if (m_Positions.Count > value) m_Positions.RemoveRange(value, m_Positions.Count - value);
            }
        }
        public void SetPosition(int index, Vector3 position) => m_Positions[index] = position;

        protected override Bounds? LocalGeometryBounds()
        {
            // With useWorldSpace on, this stub reports no geometry, so bounds falls back to a
            // zero-size box at the transform. Unity's line bounds cover the line's points and
            // width. In local space the box here covers the points alone, with no width.
            if (m_Positions.Count == 0 || useWorldSpace) return null;
            var b = new Bounds(m_Positions[0], Vector3.zero);
            foreach (var p in m_Positions) b.Encapsulate(p);
            return b;
        }
    }

    public enum ParticleSystemRenderMode { Billboard = 0, Stretch = 1 }

    public partial class ParticleSystemRenderer : Renderer
    {
        public ParticleSystemRenderMode renderMode = ParticleSystemRenderMode.Billboard;
        public float velocityScale;
        public float lengthScale = 2f;
    }

    public partial class MeshFilter : Component
    {
        public Mesh sharedMesh;
    }

    public sealed partial class Mesh : Object
    {
        Vector3[] m_Vertices = new Vector3[0];
        Vector2[] m_UV = new Vector2[0];
        readonly List<int[]> m_SubMeshes = new List<int[]> { new int[0] };

        public Bounds bounds;

        public Mesh() { }
        public int subMeshCount
        {
            get => m_SubMeshes.Count;
            set
            {
                while (m_SubMeshes.Count < value) m_SubMeshes.Add(new int[0]);
                if (m_SubMeshes.Count > value && value > 0) m_SubMeshes.RemoveRange(value, m_SubMeshes.Count - value);
            }
        }

        public Vector3[] vertices
        {
            get => (Vector3[])m_Vertices.Clone();
            set { m_Vertices = value == null ? new Vector3[0] : (Vector3[])value.Clone(); RecalculateBounds(); }
        }
        public Vector2[] uv { get => (Vector2[])m_UV.Clone(); set => m_UV = value == null ? new Vector2[0] : (Vector2[])value.Clone(); }

        // All sub-meshes joined, as Unity's triangles property; setting it leaves one sub-mesh.
        public int[] triangles
        {
            get
            {
                var all = new List<int>();
                foreach (var s in m_SubMeshes) all.AddRange(s);
                return all.ToArray();
            }
            set
            {
                m_SubMeshes.Clear();
                m_SubMeshes.Add(value == null ? new int[0] : (int[])value.Clone());
                RecalculateBounds();
            }
        }

        public void SetVertices(List<Vector3> inVertices) => vertices = inVertices.ToArray();
        public void SetTriangles(List<int> triangles, int submesh) => SetTriangles(triangles.ToArray(), submesh);
        public void SetTriangles(int[] triangles, int submesh)
        {
            // An index past the last sub-mesh grows the sub-mesh list here. Unity instead reports
            // the index as out of bounds and leaves the mesh unchanged.
            if (submesh >= m_SubMeshes.Count) subMeshCount = submesh + 1;
            m_SubMeshes[submesh] = (int[])triangles.Clone();
            RecalculateBounds();
        }

        public void RecalculateBounds()
        {
            if (m_Vertices.Length == 0) { bounds = default; return; }
            var b = new Bounds(m_Vertices[0], Vector3.zero);
            foreach (var v in m_Vertices) b.Encapsulate(v);
            bounds = b;
        }

        // Nothing here reads normals or the dynamic hint.
        public void RecalculateNormals() { }
        public void MarkDynamic() { }
    }

    public partial class Shader : Object
    {
        // Properties the shader declares; Material.HasProperty answers from this set.
        public HashSet<string> properties = new HashSet<string>();
        public int renderQueue = 2000;
        public bool isSupported = true;

        // Property sets of the well-known built-in shaders.
        static readonly string[] Standard = { "_Color", "_MainTex", "_Cutoff", "_Glossiness", "_Metallic", "_BumpMap", "_EmissionColor", "_EmissionMap" };
        static readonly string[] UrpLit = { "_BaseColor", "_BaseMap", "_Color", "_MainTex", "_Cutoff", "_Smoothness", "_Metallic", "_EmissionColor", "_EmissionMap" };
        static readonly string[] Unlit = { "_Color", "_MainTex" };

        // Any name gives a shader of that name, as if it were included in the build.
        public static Shader Find(string name)
        {
            var s = new Shader { name = name };
            if (name == null) return s;
            if (name.StartsWith("Universal Render Pipeline", StringComparison.Ordinal)) s.properties.UnionWith(UrpLit);
            else if (name == "Standard" || name.StartsWith("Legacy Shaders", StringComparison.Ordinal)) s.properties.UnionWith(Standard);
            else if (name.StartsWith("Sprites/", StringComparison.Ordinal) || name.StartsWith("Unlit/", StringComparison.Ordinal)
                     || name.StartsWith("Particles/", StringComparison.Ordinal) || name.StartsWith("UI/", StringComparison.Ordinal)) s.properties.UnionWith(Unlit);
            if (name.StartsWith("Sprites/", StringComparison.Ordinal) || name.StartsWith("Particles/", StringComparison.Ordinal)
                || name.Contains("Transparent") || name.StartsWith("UI/", StringComparison.Ordinal)) s.renderQueue = 3000;
            return s;
        }
    }

    public partial class Material : Object
    {
        public Shader shader;
        int m_RenderQueue = -1;
        readonly Dictionary<string, float> m_Floats = new Dictionary<string, float>();
        readonly Dictionary<string, Color> m_Colors = new Dictionary<string, Color>();
        readonly Dictionary<string, Vector4> m_Vectors = new Dictionary<string, Vector4>();
        readonly Dictionary<string, Texture> m_Textures = new Dictionary<string, Texture>();
        readonly HashSet<string> m_Keywords = new HashSet<string>();

        public Material(Shader shader) { this.shader = shader; name = shader != null ? shader.name : ""; }

        public Material(Material source)
        {
            shader = source.shader;
            name = source.name;
            m_RenderQueue = source.m_RenderQueue;
            CopyPropertiesFromMaterial(source);
        }

        public void CopyPropertiesFromMaterial(Material source)
        {
            foreach (var kv in source.m_Floats) m_Floats[kv.Key] = kv.Value;
            foreach (var kv in source.m_Colors) m_Colors[kv.Key] = kv.Value;
            foreach (var kv in source.m_Vectors) m_Vectors[kv.Key] = kv.Value;
            foreach (var kv in source.m_Textures) m_Textures[kv.Key] = kv.Value;
            m_Keywords.UnionWith(source.m_Keywords);
        }

        // URP shaders mark _BaseColor/_BaseMap as the main colour and texture.
        string MainColorName => shader != null && shader.properties.Contains("_BaseColor") ? "_BaseColor" : "_Color";
        string MainTextureName => shader != null && shader.properties.Contains("_BaseMap") ? "_BaseMap" : "_MainTex";

        public Color color { get => GetColor(MainColorName); set => SetColor(MainColorName, value); }
        public Texture mainTexture { get => GetTexture(MainTextureName); set => SetTexture(MainTextureName, value); }

        // -1 means "use the shader's queue", as in Unity.
        public int renderQueue
        {
            get => m_RenderQueue >= 0 ? m_RenderQueue : shader != null ? shader.renderQueue : 2000;
            set => m_RenderQueue = value;
        }

        public bool HasProperty(string name) => shader != null && shader.properties.Contains(name);

        public void SetFloat(string name, float value) => m_Floats[name] = value;
        public void SetColor(string name, Color value) => m_Colors[name] = value;
        // Unset colours the shader declares read as its usual white default.
        public Color GetColor(string name) => m_Colors.TryGetValue(name, out var v) ? v : HasProperty(name) ? Color.white : Color.clear;
        public void SetTexture(string name, Texture value) => m_Textures[name] = value;
        public Texture GetTexture(string name) => m_Textures.TryGetValue(name, out var v) ? v : null;
    }

    public enum TextureFormat { RGBA32 = 4 }

    public partial class Texture : Object
    {
        public virtual int width { get; set; }
        public virtual int height { get; set; }
    }

    public partial class Texture2D : Texture
    {
        Color[] m_Pixels;
        int m_Width, m_Height;

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain) : this(width, height, textureFormat, mipChain, false) { }
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain, bool linear)
        {
            // The format, mip-chain and linear arguments are ignored in this stub, which keeps
            // only one colour per pixel. Unity uses them to choose the texture's storage.
            Reinitialize(width, height);
        }

        public override int width { get => m_Width; set { } }
        public override int height { get => m_Height; set { } }

        static Texture2D s_White;
        public static Texture2D whiteTexture
        {
            get
            {
                if (s_White == null)
                {
                    s_White = new Texture2D(4, 4) { name = "UnityWhite" };
                    var white = new Color[16];
                    for (int i = 0; i < white.Length; i++) white[i] = Color.white;
                    s_White.SetPixels(white);
                    s_White.Apply();
                }
                return s_White;
            }
        }

        public bool Reinitialize(int width, int height)
        {
            m_Width = Math.Max(0, width);
            m_Height = Math.Max(0, height);
            m_Pixels = new Color[m_Width * m_Height];
            return true;
        }
        public void SetPixels(Color[] colors)
        {
            if (colors.Length != m_Pixels.Length) throw new ArgumentException("Array size must be at least width*height");
            Array.Copy(colors, m_Pixels, colors.Length);
        }
        public void Apply() => Apply(true, false);
        // Uploads to the GPU in Unity; the stand-in keeps the pixels where they are.
        public void Apply(bool updateMipmaps, bool makeNoLongerReadable = false) { }
    }

    public static class ImageConversion
    {
        // Reads only the PNG header's size; the pixels come out white.
        public static bool LoadImage(this Texture2D tex, byte[] data, bool markNonReadable = false)
        {
            byte[] signature = { 137, 80, 78, 71, 13, 10, 26, 10 };
            // Only data starting with the fixed eight-byte signature and an IHDR chunk is
            // accepted. JPG data, which Unity's LoadImage also decodes, returns false here and
            // leaves the texture as it was.
            if (tex == null || data == null || data.Length < 24) return false;
            for (int i = 0; i < 8; i++) if (data[i] != signature[i]) return false;
            if (data[12] != 'I' || data[13] != 'H' || data[14] != 'D' || data[15] != 'R') return false;
            int w = (data[16] << 24) | (data[17] << 16) | (data[18] << 8) | data[19];
            int h = (data[20] << 24) | (data[21] << 16) | (data[22] << 8) | data[23];
            if (w <= 0 || h <= 0) return false;
            tex.Reinitialize(w, h);
            var pixels = new Color[w * h];
            for (int i = 0; i < pixels.Length; i++) pixels[i] = Color.white;
            tex.SetPixels(pixels);
            // markNonReadable reaches Apply, whose body is empty here, so the pixels stay
            // readable. In Unity, passing true makes the texture non-readable.
            tex.Apply(true, markNonReadable);
            return true;
        }
    }

    public sealed partial class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        public Vector2 pivot { get; private set; }
        public float pixelsPerUnit { get; private set; }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit = 100f)
        {
            if (texture == null) return null;
            // Pivot is given normalised and stored in pixels, as Unity does.
            return new Sprite { texture = texture, rect = rect, pivot = new Vector2(pivot.x * rect.width, pivot.y * rect.height), pixelsPerUnit = pixelsPerUnit };
        }
    }

    public enum LightType { Point = 2 }
    public enum LightShadows { None = 0 }

    public partial class Light : Behaviour
    {
        public LightType type = LightType.Point;
        public Color color = Color.white;
        public float range = 10f;
        public float intensity = 1f;
        public LightShadows shadows = LightShadows.None;
    }

    public partial class Camera : Behaviour
    {
        // Set by the host (the stand-in for Unity's "MainCamera"-tagged camera).
        public static Camera main { get; set; }
    }
}
