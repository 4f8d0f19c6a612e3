// Stand-in for Unity's rendering objects: Mesh (keeps what is set), renderers, Material and
// MaterialPropertyBlock (properties kept by name/ID), textures, sprites, lights, cameras and the
// lighting settings. Nothing is drawn; cameras only drive OnWillRenderObject (see Engine).
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public enum MeshTopology { Triangles }
    public enum TextureFormat { RGBA32 }
    public enum TextureWrapMode { Repeat, Clamp }
    public enum FilterMode { Point, Bilinear }
    public enum LightType { Directional, Point }
    public enum LightShadows { None }
    public enum ColorSpace { Linear }
    public enum LineAlignment { View }
    public enum LineTextureMode { Stretch }

    [Serializable] public class AnimationCurve { }

    public sealed class Mesh : Object
    {
        Vector3[] verts = new Vector3[0], norms = new Vector3[0];
        Color[] cols = new Color[0];
        List<int[]> subs = new List<int[]> { new int[0] };
        public Bounds bounds;
        /// <summary>
        /// This is always true here, unlike Unity, where an imported mesh without read/write access
        /// reports false.
        /// </summary>
        public bool isReadable => true;
        public int vertexCount => verts.Length;
        public int subMeshCount => subs.Count;
        /// <summary>
        /// The format is derived here from the vertex count, so a mesh above 65535 vertices
        /// switches to 32-bit indices by itself. In Unity, indexFormat is a settable property that
        /// stays UInt16 until it is set.
        /// </summary>
        public IndexFormat indexFormat => vertexCount > 65535 ? IndexFormat.UInt32 : IndexFormat.UInt16;
        static T[] Slice<T>(T[] a, int start, int length) => a.Skip(start).Take(length < 0 ? a.Length : length).ToArray();
        public Vector3[] vertices { get => (Vector3[])verts.Clone(); set => verts = (Vector3[])value.Clone(); }
        public Vector3[] normals { get => (Vector3[])norms.Clone(); set => norms = (Vector3[])value.Clone(); }
        public Color32[] colors32 { get => Array.ConvertAll(cols, c => (Color32)c); set => cols = Array.ConvertAll(value, c => (Color)c); }
        public int[] triangles { get => subs.SelectMany(s => s).ToArray(); set { subs = new List<int[]> { new int[0] }; SetTriangles(value, 0); } }
        public void SetVertices(Vector3[] v, int start = 0, int length = -1) => verts = Slice(v, start, length);
        public void SetNormals(Vector3[] v, int start = 0, int length = -1) => norms = Slice(v, start, length);
        /// <summary>
        /// UVs are ignored here, unlike Unity, which stores them in the given channel. No UV
        /// attribute is ever reported or placed in the vertex buffer.
        /// </summary>
        public void SetUVs(int channel, Vector2[] v, int start = 0, int length = -1) { }
        public void SetColors(Color[] c) => cols = (Color[])c.Clone();
        public void SetTriangles(int[] t, int submesh, bool calculateBounds = true)
        {
            if (t.Any(i => i < 0 || i >= verts.Length)) { Debug.LogError("Mesh.SetTriangles: indices out of range on " + name); return; }
            while (subs.Count <= submesh) subs.Add(new int[0]);
            subs[submesh] = (int[])t.Clone();
            if (calculateBounds) RecalculateBounds();
        }
        public void Clear() { verts = norms = new Vector3[0]; cols = new Color[0]; subs = new List<int[]> { new int[0] }; bounds = default; }
        public void MarkDynamic() { }
        public void RecalculateBounds()
        {
            bounds = new Bounds(verts.FirstOrDefault(), Vector3.zero);
            foreach (var v in verts) bounds.Encapsulate(v);
        }
        public void RecalculateNormals()
        {
            var n = new Vector3[verts.Length];
            var t = triangles;
            for (int i = 0; i + 2 < t.Length; i += 3)
            {
                var f = Vector3.Cross(verts[t[i + 1]] - verts[t[i]], verts[t[i + 2]] - verts[t[i]]);
                n[t[i]] += f; n[t[i + 1]] += f; n[t[i + 2]] += f;
            }
            norms = Array.ConvertAll(n, v => v.normalized);
        }
        // One vertex stream: position, then normal when there is one for every vertex.
        bool HasNormals => norms.Length == verts.Length && verts.Length > 0;
        public bool HasVertexAttribute(VertexAttribute a) => a == VertexAttribute.Position ? verts.Length > 0 : HasNormals;
        public VertexAttributeFormat GetVertexAttributeFormat(VertexAttribute a) => VertexAttributeFormat.Float32;
        public int GetVertexAttributeDimension(VertexAttribute a) => 3;
        public int GetVertexAttributeStream(VertexAttribute a) => 0;
        public int GetVertexAttributeOffset(VertexAttribute a) => a == VertexAttribute.Position ? 0 : 12;
        public int GetVertexBufferStride(int stream) => HasNormals ? 24 : 12;
        public GraphicsBuffer GetVertexBuffer(int stream) =>
            new GraphicsBuffer(verts.SelectMany((v, i) => HasNormals ? new[] { v.x, v.y, v.z, norms[i].x, norms[i].y, norms[i].z } : new[] { v.x, v.y, v.z }).ToArray(), GetVertexBufferStride(0));
        public GraphicsBuffer GetIndexBuffer() => indexFormat == IndexFormat.UInt16
            ? new GraphicsBuffer(triangles.Select(i => (ushort)i).ToArray(), 2) : new GraphicsBuffer(triangles, 4);
        public SubMeshDescriptor GetSubMesh(int i) => new SubMeshDescriptor { indexStart = subs.Take(i).Sum(s => s.Length), indexCount = subs[i].Length, topology = MeshTopology.Triangles };
    }

    public sealed class GraphicsBuffer : IDisposable
    {
        readonly byte[] data;
        readonly int stride;
        internal GraphicsBuffer(Array items, int stride) { data = new byte[Buffer.ByteLength(items)]; Buffer.BlockCopy(items, 0, data, 0, data.Length); this.stride = stride; }
        public int count => data.Length / stride;
        public void GetData(Array into) => Buffer.BlockCopy(data, 0, into, 0, Math.Min(data.Length, Buffer.ByteLength(into)));
        public void Dispose() { }
    }

    public class MeshFilter : Component
    {
        public Mesh sharedMesh;
    }

    public class Renderer : Component
    {
        public bool enabled = true, receiveShadows = true;
        public ShadowCastingMode shadowCastingMode = ShadowCastingMode.On;
        Material[] mats = new Material[0];
        MaterialPropertyBlock block = new MaterialPropertyBlock();
        public Material sharedMaterial
        {
            get => mats.FirstOrDefault();
            set { mats = mats.Length == 0 ? new Material[1] : (Material[])mats.Clone(); mats[0] = value; }
        }
        public Material[] sharedMaterials { get => (Material[])mats.Clone(); set => mats = (Material[])value.Clone(); }
        /// <summary>
        /// This is true whenever the renderer is enabled and its object is active, unlike Unity,
        /// where it is true only while some camera renders it.
        /// </summary>
        public bool isVisible => enabled && gameObject.activeInHierarchy;
        public void SetPropertyBlock(MaterialPropertyBlock b) => block = b.Copy();
        // World box around the local bounds.
        public Bounds bounds
        {
            get
            {
                var (local, space) = Local;
                var m = space.localToWorldMatrix;
                var b = new Bounds(m.MultiplyPoint3x4(local.center), Vector3.zero);
                for (int i = 0; i < 8; i++)
                    b.Encapsulate(m.MultiplyPoint3x4(local.center + Vector3.Scale(local.extents, new Vector3((i & 1) * 2 - 1, (i & 2) - 1, (i & 4) / 2 - 1))));
                return b;
            }
        }
        internal virtual (Bounds, Transform) Local => (GetComponent<MeshFilter>()?.sharedMesh?.bounds ?? default, transform);
    }

    public class MeshRenderer : Renderer { }

    public class SkinnedMeshRenderer : Renderer
    {
        public Mesh sharedMesh;
        public Transform rootBone;
        Bounds? boundsSet;
        public Bounds localBounds { get => boundsSet ?? (sharedMesh ? sharedMesh.bounds : default); set => boundsSet = value; }
        internal override (Bounds, Transform) Local => (localBounds, rootBone ? rootBone : transform);
        // No bones move here, so the baked mesh is the bind pose, in the renderer's unscaled space unless useScale.
        public void BakeMesh(Mesh mesh, bool useScale = false)
        {
            var s = useScale ? transform.lossyScale : Vector3.one;
            mesh.Clear();
            if (!sharedMesh) return;
            mesh.vertices = Array.ConvertAll(sharedMesh.vertices, v => Vector3.Scale(v, s));
            mesh.normals = sharedMesh.normals;
            mesh.triangles = sharedMesh.triangles;
        }
    }

    public class TrailRenderer : Renderer
    {
        public float time = 5, widthMultiplier = 1, minVertexDistance = 0.1f;
        public AnimationCurve widthCurve = new AnimationCurve();
        public Gradient colorGradient = new Gradient();
        public LineAlignment alignment;
        public LineTextureMode textureMode;
        public int numCapVertices;
        public bool autodestruct, emitting = true;
        public void Clear() { }
    }

    public class Shader : Object
    {
        static readonly Dictionary<string, Shader> shaders = new Dictionary<string, Shader>();
        static readonly Dictionary<string, int> ids = new Dictionary<string, int>();
        // Every shader exists here; Find hands back one instance per name.
        public static Shader Find(string name) => shaders.TryGetValue(name, out var s) ? s : shaders[name] = new Shader { name = name };
        public static int PropertyToID(string name) => ids.TryGetValue(name, out var id) ? id : ids[name] = ids.Count + 1;
    }

    public class MaterialPropertyBlock
    {
        internal Dictionary<int, object> values = new Dictionary<int, object>();
        internal MaterialPropertyBlock Copy() => new MaterialPropertyBlock { values = new Dictionary<int, object>(values) };
        public void SetColor(int id, Color c) => values[id] = (Vector4)c;
        public void SetFloat(int id, float v) => values[id] = v;
        public Color GetColor(int id) => values.TryGetValue(id, out var v) && v is Vector4 c ? (Color)c : default;
        public float GetFloat(int id) => values.TryGetValue(id, out var v) && v is float f ? f : 0;
    }

    public class Material : Object
    {
        readonly MaterialPropertyBlock props = new MaterialPropertyBlock();
        readonly HashSet<string> keywords = new HashSet<string>();
        public Shader shader;
        public int renderQueue = 2000;
        public Material(Shader shader) { this.shader = shader; }
        public Material(Material source)
        {
            name = source.name; shader = source.shader; renderQueue = source.renderQueue;
            props = source.props.Copy(); keywords = new HashSet<string>(source.keywords);
        }
        static int Id(string name) => Shader.PropertyToID(name);
        public Texture mainTexture { get => GetTexture("_MainTex"); set => SetTexture("_MainTex", value); }
        /// <summary>
        /// This is true only for properties already set on this material, unlike Unity, which
        /// answers from the properties the shader declares.
        /// </summary>
        public bool HasProperty(string name) => props.values.ContainsKey(Id(name));
        public void SetColor(string name, Color c) => props.SetColor(Id(name), c);
        public Color GetColor(string name) => props.GetColor(Id(name));
        public void SetVector(string name, Vector4 v) => props.values[Id(name)] = v;
        public void SetFloat(string name, float v) => props.SetFloat(Id(name), v);
        public void SetInt(string name, int v) => props.SetFloat(Id(name), v);
        public float GetFloat(string name) => props.GetFloat(Id(name));
        public void SetTexture(string name, Texture t) => props.values[Id(name)] = t;
        public Texture GetTexture(string name) => props.values.TryGetValue(Id(name), out var t) ? t as Texture : null;
        public void EnableKeyword(string k) => keywords.Add(k);
    }

    public class Texture : Object
    {
        public int width { get; protected set; }
        public int height { get; protected set; }
        public TextureWrapMode wrapMode;
        public FilterMode filterMode = FilterMode.Bilinear;
    }

    // Keeps the size and readability, not the pixels.
    public class Texture2D : Texture
    {
        bool readable = true;
        public Texture2D(int width, int height) { this.width = width; this.height = height; }
        public Texture2D(int width, int height, TextureFormat format, bool mipChain, bool linear = false) : this(width, height) { }
        void Check(int n)
        {
            if (!readable) throw new InvalidOperationException("Texture '" + name + "' is not readable.");
            if (n != width * height) throw new ArgumentException("Texture pixel count does not match " + width + "x" + height);
        }
        public void SetPixels(Color[] colors) => Check(colors.Length);
        public void SetPixels32(Color32[] colors) => Check(colors.Length);
        public void Apply(bool updateMipmaps = true, bool makeNoLongerReadable = false) { if (makeNoLongerReadable) readable = false; }
        // Reads the size from a PNG's IHDR chunk; anything else is refused.
        public bool LoadImage(byte[] data, bool markNonReadable = false)
        {
            byte[] sig = { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A };
            // JPEG data, which Unity also decodes, returns false here.
            if (data == null || data.Length < 24 || !data.Take(8).SequenceEqual(sig) || System.Text.Encoding.ASCII.GetString(data, 12, 4) != "IHDR") return false;
            int Big(int at) => data[at] << 24 | data[at + 1] << 16 | data[at + 2] << 8 | data[at + 3];
            width = Big(16); height = Big(20);
            readable = !markNonReadable;
            return true;
        }
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        /// <summary>
        /// The pivot and pixelsPerUnit arguments are dropped, unlike Unity, which keeps them on the
        /// sprite.
        /// </summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit = 100) => new Sprite { texture = texture, rect = rect };
    }

    public class Light : Behaviour
    {
        public LightType type = LightType.Point;
        public Color color = Color.white;
        public float intensity = 1, range = 10;
        public LightShadows shadows;
    }

    public class Animator : Behaviour { }

    // A perspective camera looking down its local +z.
    public class Camera : Behaviour
    {
        public float fieldOfView = 60;
        internal int pixelWidth = 1920;
        public int pixelHeight { get; internal set; } = 1080;
        /// <summary>
        /// Any enabled camera qualifies here, with no check of the MainCamera tag that Unity
        /// requires.
        /// </summary>
        public static Camera main => Object.FindObjectsOfType<Camera>().FirstOrDefault(c => c.enabled);
        public static Camera current { get; internal set; }
        float Scale => pixelHeight / 2f / Mathf.Tan(fieldOfView * Mathf.Deg2Rad / 2);
        public Vector3 WorldToScreenPoint(Vector3 p)
        {
            var v = transform.InverseTransformDirection(p - transform.position);
            return new Vector3(pixelWidth / 2f + v.x / v.z * Scale, pixelHeight / 2f + v.y / v.z * Scale, v.z);
        }
        public Ray ScreenPointToRay(Vector3 s) =>
            new Ray(transform.position, transform.TransformDirection(new Vector3((s.x - pixelWidth / 2f) / Scale, (s.y - pixelHeight / 2f) / Scale, 1)));
    }

    public static class RenderSettings
    {
        public static SphericalHarmonicsL2 ambientProbe { get; set; }
        public static Light sun { get; set; }
    }

    public static class QualitySettings
    {
        public static ColorSpace activeColorSpace { get; internal set; } = ColorSpace.Linear;
    }

    public static class LightmapSettings
    {
        public static LightProbes lightProbes { get; set; }
    }

    public sealed class LightProbes : Object
    {
        public Vector3[] positions = new Vector3[0];
        public SphericalHarmonicsL2[] bakedProbes = new SphericalHarmonicsL2[0];
        public int count => positions.Length;
        // Takes the nearest probe.
        public static void GetInterpolatedProbe(Vector3 position, Renderer renderer, out SphericalHarmonicsL2 probe)
        {
            var lp = LightmapSettings.lightProbes;
            // The renderer argument is ignored and no probes are blended, unlike Unity, which
            // interpolates between the surrounding probes.
            probe = lp == null || lp.count == 0 ? default
                : lp.bakedProbes[Enumerable.Range(0, lp.count).OrderBy(i => (lp.positions[i] - position).sqrMagnitude).First()];
        }
    }
}

namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode { Off, On }
    public enum CompareFunction { LessEqual = 4 }
    public enum VertexAttribute { Position, Normal }
    public enum VertexAttributeFormat { Float32 }
    public enum IndexFormat { UInt16, UInt32 }

    public struct SubMeshDescriptor
    {
        public int indexStart, indexCount, baseVertex;
        public MeshTopology topology;
    }

    public static class GraphicsSettings
    {
        public static bool lightsUseLinearIntensity { get; set; }
    }

    // Order-2 spherical harmonics, 9 coefficients per colour channel, on the real SH basis.
    public struct SphericalHarmonicsL2
    {
        float[] c;
        public float this[int rgb, int coefficient]
        {
            get => c == null ? 0 : c[rgb * 9 + coefficient];
            set { c = c == null ? new float[27] : (float[])c.Clone(); c[rgb * 9 + coefficient] = value; }
        }
        public void Evaluate(Vector3[] directions, Color[] results)
        {
            for (int i = 0; i < directions.Length; i++)
            {
                var d = directions[i];
                float[] y = { 0.282095f, 0.488603f * d.y, 0.488603f * d.z, 0.488603f * d.x, 1.092548f * d.x * d.y, 1.092548f * d.y * d.z, 0.315392f * (3 * d.z * d.z - 1), 1.092548f * d.x * d.z, 0.546274f * (d.x * d.x - d.y * d.y) };
                var self = this;
                float Sum(int ch) { float s = 0; for (int k = 0; k < 9; k++) s += self[ch, k] * y[k]; return s; }
                results[i] = new Color(Sum(0), Sum(1), Sum(2), 1);
            }
        }
    }
}
