// Stand-in for the Unity engine: cameras, lights, renderers, meshes, materials, shaders, textures, sprites and the
// global render/quality/screen settings. Plain state only; nothing is drawn.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum CameraClearFlags { Skybox = 1, Color = 2, SolidColor = 2, Depth = 3, Nothing = 4 }
    public enum LightType { Spot = 0, Directional = 1, Point = 2, Area = 3, Rectangle = 3, Disc = 4 }
    public enum LightShadows { None = 0, Hard = 1, Soft = 2 }
    public enum LightRenderMode { Auto = 0, ForcePixel = 1, ForceVertex = 2 }
    public enum TextureFormat { Alpha8 = 1, ARGB4444 = 2, RGB24 = 3, RGBA32 = 4, ARGB32 = 5, RGB565 = 7, R16 = 9, DXT1 = 10, DXT5 = 12, RGBA4444 = 13, BGRA32 = 14, RHalf = 15, RGHalf = 16, RGBAHalf = 17, RFloat = 18, RGFloat = 19, RGBAFloat = 20, R8 = 63 }
    public enum SpriteMeshType { FullRect = 0, Tight = 1 }
    [Flags] public enum MaterialGlobalIlluminationFlags { None = 0, RealtimeEmissive = 1, BakedEmissive = 2, AnyEmissive = 3, EmissiveIsBlack = 4 }

    public class Camera : Behaviour
    {
        float? m_aspect;
        public float fieldOfView { get; set; } = 60f;
        public bool orthographic { get; set; }
        public float orthographicSize { get; set; } = 5f;
        public CameraClearFlags clearFlags { get; set; } = CameraClearFlags.Skybox;
        public Color backgroundColor { get; set; } = new Color(0.19215687f, 0.3019608f, 0.4745098f, 0f);
        public float aspect { get => m_aspect ?? (float)Screen.width / Math.Max(1, Screen.height); set => m_aspect = value; }

        static IEnumerable<Camera> Live()
        {
            foreach (var go in Engine.Scene.ToArray())
                if (go.activeInHierarchy)
                    foreach (var c in go.m_comps) if (c is Camera cam && cam.enabled && cam.Alive) yield return cam;
        }
        public static Camera main { get { foreach (var c in Live()) if (c.CompareTag("MainCamera")) return c; return null; } }
        public static Camera[] allCameras => new List<Camera>(Live()).ToArray();

        float TanHalf => (float)Math.Tan(fieldOfView * Mathf.Deg2Rad * 0.5f);
        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            var t = transform;
            var local = Quaternion.Inverse(t.rotation) * (position - t.position);
            float z = local.z;
            if (orthographic) return new Vector3(0.5f + 0.5f * local.x / (orthographicSize * aspect), 0.5f + 0.5f * local.y / orthographicSize, z);
            float d = Math.Abs(z) < 1e-6f ? (z < 0 ? -1e-6f : 1e-6f) : z;
            return new Vector3(0.5f + 0.5f * local.x / (d * TanHalf * aspect), 0.5f + 0.5f * local.y / (d * TanHalf), z);
        }
    }

    public sealed class Light : Behaviour
    {
        public LightType type { get; set; } = LightType.Point;
        public Color color { get; set; } = Color.white;
        public float intensity { get; set; } = 1f;
        public float range { get; set; } = 10f;
        public float spotAngle { get; set; } = 30f;
        public LightShadows shadows { get; set; } = LightShadows.None;
        public LightRenderMode renderMode { get; set; } = LightRenderMode.Auto;
    }

    public class Renderer : Component
    {
        Material[] m_materials = new Material[0];
        bool m_instanced;
        public bool enabled { get; set; } = true;
        public bool receiveShadows { get; set; } = true;
        public Rendering.ShadowCastingMode shadowCastingMode { get; set; } = Rendering.ShadowCastingMode.On;
        public Material sharedMaterial
        {
            get => m_materials.Length > 0 ? m_materials[0] : null;
            set { if (m_materials.Length == 0) m_materials = new Material[1]; else m_materials = (Material[])m_materials.Clone(); m_materials[0] = value; }
        }
        // Like Unity: the first read of material gives this renderer its own copies.
        public Material material
        {
            get { Instance(); return sharedMaterial; }
            set { sharedMaterial = value; m_instanced = true; }
        }
        void Instance()
        {
            if (m_instanced) return;
            m_instanced = true;
            m_materials = (Material[])m_materials.Clone();
            for (int i = 0; i < m_materials.Length; i++)
                if (m_materials[i] != null) m_materials[i] = new Material(m_materials[i]) { name = m_materials[i].name + " (Instance)" };
        }
    }
    public class MeshRenderer : Renderer { }
    public sealed class SpriteRenderer : Renderer
    {
        public Sprite sprite { get; set; }
        public Color color { get; set; } = Color.white;
    }
    public sealed class MeshFilter : Component
    {
        public Mesh sharedMesh { get; set; }
    }

    public sealed class Mesh : Object
    {
    }

    public sealed class Shader : Object
    {
        static readonly Dictionary<string, Shader> s_found = new Dictionary<string, Shader>();
        static readonly string[] s_builtin = { "_Color", "_MainTex", "_EmissionColor", "_EmissionMap", "_Cutoff", "_Glossiness", "_Metallic", "_BumpMap", "_Mode", "_SrcBlend", "_DstBlend", "_ZWrite" };
        static readonly string[] s_urp = { "_BaseColor", "_BaseMap", "_EmissionColor", "_EmissionMap", "_Cutoff", "_Smoothness", "_Metallic", "_BumpMap", "_Surface", "_SrcBlend", "_DstBlend", "_ZWrite" };
        // Never null: an unknown name gives a new named shader (with the usual built-in property names).
        public static Shader Find(string name)
        {
            // Unity's Shader.Find returns null for a name it cannot find; this stub instead makes
            // and caches a shader for any name, and makes a new one when the cached one tests
            // false.
            name = name ?? "";
            if (!s_found.TryGetValue(name, out var s) || !s) s_found[name] = s = new Shader { name = name };
            return s;
        }
        /// <summary>
        /// Taken from the name here, 3000 if it contains "Transparent" and 2000 otherwise, unlike
        /// Unity, which reads the queue from the shader's own tags.
        /// </summary>
        public int renderQueue => name.Contains("Transparent") ? 3000 : 2000;
        /// <summary>
        /// Answers from one of two fixed name lists chosen by the shader's name, unlike Unity,
        /// where each shader knows the properties it declares.
        /// </summary>
        internal bool Has(string property) => Array.IndexOf(name.Contains("Universal") || name.Contains("URP") ? s_urp : s_builtin, property) >= 0;
    }

    public class Material : Object
    {
        readonly Dictionary<string, object> m_props = new Dictionary<string, object>();
        readonly List<string> m_keywords = new List<string>();
        int m_queue = -1;
        public Shader shader { get; set; }
        public MaterialGlobalIlluminationFlags globalIlluminationFlags { get; set; } = MaterialGlobalIlluminationFlags.EmissiveIsBlack;
        public Material(Shader shader) { this.shader = shader; }
        public Material(Material source)
        {
            shader = source.shader;
            CopyPropertiesFromMaterial(source);
            name = source.name;
        }
        public int renderQueue { get => m_queue >= 0 ? m_queue : shader != null ? shader.renderQueue : 2000; set => m_queue = value; }
        public Color color { get => GetColor("_Color"); set => SetColor("_Color", value); }
        public Texture mainTexture { get => GetTexture("_MainTex"); set => SetTexture("_MainTex", value); }
        public string[] shaderKeywords { get => m_keywords.ToArray(); set { m_keywords.Clear(); if (value != null) m_keywords.AddRange(value); } }

        T Get<T>(string n, T fallback) => m_props.TryGetValue(n, out var v) && v is T t ? t : fallback;
        public bool HasProperty(string name) => m_props.ContainsKey(name) || (shader != null && shader.Has(name));
        public void SetColor(string name, Color value) => m_props[name] = value;
        public Color GetColor(string name) => Get(name, name == "_Color" || name == "_BaseColor" ? Color.white : Color.clear);
        public void SetInt(string name, int value) => m_props[name] = (float)value;
        public void SetTexture(string name, Texture value) => m_props[name] = value;
        public Texture GetTexture(string name) => Get<Texture>(name, null);
        public void EnableKeyword(string keyword) { if (!m_keywords.Contains(keyword)) m_keywords.Add(keyword); }
        public void CopyPropertiesFromMaterial(Material mat)
        {
            foreach (var p in mat.m_props) m_props[p.Key] = p.Value;
            shaderKeywords = mat.shaderKeywords;
            m_queue = mat.m_queue;
            globalIlluminationFlags = mat.globalIlluminationFlags;
        }
    }

    public class Texture : Object
    {
        public virtual int width { get; set; }
        public virtual int height { get; set; }
    }

    public sealed class Texture2D : Texture
    {
        int m_w, m_h;
        Color[] m_px;
        Color m_fill;
        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain) : this(width, height, textureFormat, mipChain, false) { }
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain, bool linear)
        {
            m_w = Math.Max(1, width); m_h = Math.Max(1, height); format = textureFormat;
            m_fill = new Color(0.8f, 0.8f, 0.8f, 1f);
        }
        public override int width { get => m_w; set { } }
        public override int height { get => m_h; set { } }
        public TextureFormat format { get; private set; }
        Color[] Px => m_px ??= Filled(m_w * m_h, m_fill);
        static Color[] Filled(int n, Color c) { var a = new Color[n]; for (int i = 0; i < n; i++) a[i] = c; return a; }

        /// <summary>
        /// Coordinates outside the texture are ignored here, while Unity clamps or repeats them
        /// according to the texture's wrap mode.
        /// </summary>
        public void SetPixel(int x, int y, Color color) { if (x >= 0 && y >= 0 && x < m_w && y < m_h) Px[y * m_w + x] = color; }
        public void SetPixels(Color[] colors) => SetPixels(0, 0, m_w, m_h, colors);
        public void SetPixels(int x, int y, int blockWidth, int blockHeight, Color[] colors)
        {
            if (colors == null || colors.Length < blockWidth * blockHeight) throw new ArgumentException("Texture2D.SetPixels: size of data to be filled was larger than the size of data.");
            for (int j = 0; j < blockHeight; j++) for (int i = 0; i < blockWidth; i++) SetPixel(x + i, y + j, colors[j * blockWidth + i]);
        }
        /// <summary>
        /// Empty in this stub; in Unity this uploads the changed pixels to the GPU.
        /// </summary>
        public void Apply() { }
        public bool Reinitialize(int width, int height) { m_w = Math.Max(1, width); m_h = Math.Max(1, height); m_px = null; return true; }
        internal void Load(int width, int height) { Reinitialize(width, height); format = TextureFormat.RGBA32; m_fill = Color.clear; }

        static Texture2D s_white;
        static Texture2D Builtin(ref Texture2D t, string n, Color c)
        {
            if (!t) { t = new Texture2D(4, 4, TextureFormat.RGBA32, false) { name = n }; t.m_fill = c; }
            return t;
        }
        public static Texture2D whiteTexture => Builtin(ref s_white, "UnityWhite", Color.white);
    }

    public static class ImageConversion
    {
        public static bool LoadImage(this Texture2D tex, byte[] data) => LoadImage(tex, data, false);
        // Accepts PNG data only: checks the signature and takes the size from the IHDR chunk (pixels are left transparent).
        public static bool LoadImage(this Texture2D tex, byte[] data, bool markNonReadable)
        {
            if (tex == null) throw new ArgumentNullException(nameof(tex));
            byte[] sig = { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A };
            if (data == null || data.Length < 24) return false;
            for (int i = 0; i < 8; i++) if (data[i] != sig[i]) return false;
            if (data[12] != 'I' || data[13] != 'H' || data[14] != 'D' || data[15] != 'R') return false;
            int w = (data[16] << 24) | (data[17] << 16) | (data[18] << 8) | data[19];
            int h = (data[20] << 24) | (data[21] << 16) | (data[22] << 8) | data[23];
            if (w <= 0 || h <= 0 || w > 16384 || h > 16384) return false;
            tex.Load(w, h);
            return true;
        }
    }

    public sealed class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        public Vector2 pivot { get; private set; }
        public float pixelsPerUnit { get; private set; }
        public Vector4 border { get; private set; }
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => Create(texture, rect, pivot, 100f, 0, SpriteMeshType.Tight, Vector4.zero);
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit, uint extrude, SpriteMeshType meshType, Vector4 border)
        {
            if (texture == null) { Debug.LogError("Sprite.Create: texture is null."); return null; }
            return new Sprite { texture = texture, rect = rect, pivot = new Vector2(pivot.x * rect.width, pivot.y * rect.height), pixelsPerUnit = pixelsPerUnit, border = border };
        }
    }

    public sealed class LightmapData
    {
        public Texture2D lightmapColor { get; set; }
    }

    public static class LightmapSettings
    {
        public static LightmapData[] lightmaps { get; set; } = new LightmapData[0];
    }

    public static class RenderSettings
    {
        public static Color ambientLight { get; set; } = new Color(0.212f, 0.227f, 0.259f, 1f);
        public static float ambientIntensity { get; set; } = 1f;
        public static Rendering.AmbientMode ambientMode { get; set; } = Rendering.AmbientMode.Skybox;
        public static float reflectionIntensity { get; set; } = 1f;
        public static Light sun { get; set; }
        public static bool fog { get; set; }
        public static Color fogColor { get; set; } = new Color(0.5f, 0.5f, 0.5f, 1f);
        public static float fogDensity { get; set; } = 0.01f;
    }

    public static class QualitySettings
    {
        public static int pixelLightCount { get; set; } = 4;
    }

    public static class Screen
    {
        public static int width { get; set; } = 1920;
        public static int height { get; set; } = 1080;
    }
}

namespace UnityEngine.Rendering
{
    public enum AmbientMode { Skybox = 0, Trilight = 1, Flat = 3, Custom = 4 }
    public enum ShadowCastingMode { Off = 0, On = 1, TwoSided = 2, ShadowsOnly = 3 }
}
