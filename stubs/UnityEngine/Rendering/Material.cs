// Stand-in for the Unity engine: Material, Shader, textures and sprites (they keep the values set on them; nothing is drawn).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum FilterMode { Point, Bilinear, Trilinear }
    public enum TextureWrapMode { Repeat, Clamp, Mirror, MirrorOnce }
    public enum RenderTextureFormat { ARGB32 = 0, Depth = 1, ARGBHalf = 2, Default = 7, DefaultHDR = 9 }
    public enum RenderTextureReadWrite { Default, Linear, sRGB }

    public class Shader : Object
    {
        static readonly Dictionary<string, int> s_ids = new Dictionary<string, int>();
        public static int PropertyToID(string name)
        {
            lock (s_ids)
            {
                if (!s_ids.TryGetValue(name, out int id)) s_ids[name] = id = s_ids.Count + 1;
                return id;
            }
        }
        /// <summary>
        /// Any name gives a new shader here, unlike Unity, where a shader that is not found gives
        /// null.
        /// </summary>
        public static Shader Find(string name) { return new Shader { name = name }; }
        public static void WarmupAllShaders() { }
        // A shader's queue comes from its source, which a headless build lacks: every shader is taken as Geometry (2000).
        public int renderQueue { get { return 2000; } }
    }

    public class Material : Object
    {
        Dictionary<int, object> m_props = new Dictionary<int, object>();
        // A material asset always has a shader; a blank one the standard shader.
        Material() { shader = Shader.Find("Standard"); }
        public Material(Shader shader) { this.shader = shader; }
        public Material(Material source)
        {
            name = source.name;
            shader = source.shader;
            m_renderQueue = source.m_renderQueue;
            m_props = new Dictionary<int, object>(source.m_props);
            m_keywords = new HashSet<string>(source.m_keywords);
            m_tags = new Dictionary<string, string>(source.m_tags);
            globalIlluminationFlags = source.globalIlluminationFlags;
        }

        readonly HashSet<string> m_keywords = new HashSet<string>();
        readonly Dictionary<string, string> m_tags = new Dictionary<string, string>();
        public Shader shader { get; set; }
        public MaterialGlobalIlluminationFlags globalIlluminationFlags { get; set; } = MaterialGlobalIlluminationFlags.EmissiveIsBlack;
        public void EnableKeyword(string keyword) { m_keywords.Add(keyword); }
        public void DisableKeyword(string keyword) { m_keywords.Remove(keyword); }
        public bool IsKeywordEnabled(string keyword) { return m_keywords.Contains(keyword); }
        public void SetOverrideTag(string tag, string val) { if (string.IsNullOrEmpty(val)) m_tags.Remove(tag); else m_tags[tag] = val; }
        /// <summary>
        /// Only tags set through SetOverrideTag are seen and searchFallbacks is ignored; Unity also
        /// reads the shader's own tags.
        /// </summary>
        public string GetTag(string tag, bool searchFallbacks, string defaultValue = "") { return m_tags.TryGetValue(tag, out string v) ? v : defaultValue; }
        int m_renderQueue = -1;
        public int renderQueue { get { return m_renderQueue >= 0 ? m_renderQueue : shader != null ? shader.renderQueue : 2000; } set { m_renderQueue = value; } }
        public Color color { get { return GetColor("_Color"); } set { SetColor("_Color", value); } }
        public Texture mainTexture { get { return GetTexture("_MainTex"); } set { SetTexture("_MainTex", value); } }

        T Get<T>(int id, T fallback) { return m_props.TryGetValue(id, out object v) && v is T t ? t : fallback; }
        public void SetColor(string name, Color value) { SetColor(Shader.PropertyToID(name), value); }
        public void SetColor(int id, Color value) { m_props[id] = value; }
        public Color GetColor(string name) { return GetColor(Shader.PropertyToID(name)); }
        public Color GetColor(int id) { return Get(id, new Color(0f, 0f, 0f, 0f)); }
        public void SetFloat(string name, float value) { SetFloat(Shader.PropertyToID(name), value); }
        public void SetFloat(int id, float value) { m_props[id] = value; }
        public float GetFloat(string name) { return GetFloat(Shader.PropertyToID(name)); }
        public float GetFloat(int id) { return Get(id, 0f); }
        public void SetInt(string name, int value) { SetFloat(name, value); }
        public int GetInt(string name) { return (int)GetFloat(name); }
        public void SetTexture(string name, Texture value) { SetTexture(Shader.PropertyToID(name), value); }
        public void SetTexture(int id, Texture value) { m_props[id] = value; }
        public Texture GetTexture(string name) { return GetTexture(Shader.PropertyToID(name)); }
        public Texture GetTexture(int id) { return Get<Texture>(id, null); }
        public void SetTextureOffset(string name, Vector2 value) { m_props[Shader.PropertyToID(name + "_ST_Offset")] = value; }
    }

    public class Texture : Object
    {
        public int width { get; internal set; }
        public int height { get; internal set; }
        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
        public TextureWrapMode wrapMode { get; set; }
        public int anisoLevel { get; set; } = 1;
    }

    public class Texture2D : Texture
    {
        Color[] m_pixels = new Color[0];
        Texture2D() { }
        public Texture2D(int width, int height)
        {
            this.width = width;
            this.height = height;
            m_pixels = new Color[Math.Max(0, width * height)];
        }
        public void SetPixel(int x, int y, Color color)
        {
            if (x >= 0 && y >= 0 && x < width && y < height) m_pixels[y * width + x] = color;
        }
        public Color[] GetPixels() { return (Color[])m_pixels.Clone(); }
        public void SetPixels(Color[] colors)
        {
            if (colors == null || colors.Length != m_pixels.Length) throw new ArgumentException("Array size must be at least width*height");
            colors.CopyTo(m_pixels, 0);
        }
        public bool Resize(int width, int height)
        {
            this.width = width;
            this.height = height;
            m_pixels = new Color[Math.Max(0, width * height)];
            return true;
        }
        public void Apply() { }
    }

    public class RenderTexture : Texture
    {
        public RenderTexture(int width, int height, int depth) : this(width, height, depth, RenderTextureFormat.Default, RenderTextureReadWrite.Default) { }
        /// <summary>
        /// depth, format and readWrite are dropped here; Unity keeps them on the texture.
        /// </summary>
        public RenderTexture(int width, int height, int depth, RenderTextureFormat format, RenderTextureReadWrite readWrite)
        {
            this.width = width;
            this.height = height;
        }
        public bool generateMips { get; set; }
        public bool isPowerOfTwo { get; set; }
        public bool enableRandomWrite { get; set; }
        public bool Create() { return true; }
    }

    public sealed class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        /// <summary>
        /// rect and pivot are ignored here; Unity keeps them on the sprite.
        /// </summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) { return new Sprite { texture = texture }; }
    }

    public sealed class ComputeShader : Object
    {
        readonly List<string> m_kernels = new List<string>();
        public int FindKernel(string name)
        {
            int i = m_kernels.IndexOf(name);
            if (i < 0) { m_kernels.Add(name); i = m_kernels.Count - 1; }
            return i;
        }
        public void SetFloat(string name, float val) { }
        public void SetFloats(string name, params float[] values) { }
        public void SetInts(string name, params int[] values) { }
        public void SetInt(string name, int val) { }
        public void SetTexture(int kernelIndex, string name, Texture texture) { }
        public void Dispatch(int kernelIndex, int threadGroupsX, int threadGroupsY, int threadGroupsZ) { }
    }
}
