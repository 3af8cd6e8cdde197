// Stand-in for the Unity engine: Shader, Material (stores the properties and keywords set on it), Texture, Texture2D and Sprite placeholders.
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class Shader : Object
    {
        private static readonly Dictionary<string, int> s_PropertyIds = new Dictionary<string, int>();
        private static readonly Dictionary<string, Shader> s_Shaders = new Dictionary<string, Shader>();

        public Shader() { }

        // Every shader name is known to the stand-in; the same name gives the same shader.
        public static Shader Find(string name)
        {
            Shader shader;
            if (!s_Shaders.TryGetValue(name, out shader) || shader == null)
            {
                shader = new Shader { name = name };
                s_Shaders[name] = shader;
            }
            return shader;
        }

        // One id per property name for the life of the process, as in Unity.
        public static int PropertyToID(string name)
        {
            int id;
            if (!s_PropertyIds.TryGetValue(name, out id))
            {
                id = s_PropertyIds.Count + 1;
                s_PropertyIds[name] = id;
            }
            return id;
        }
    }

    public class Material : Object
    {
        private static readonly int s_Color = Shader.PropertyToID("_Color");
        private static readonly int s_MainTex = Shader.PropertyToID("_MainTex");

        // Copied on write, so a Material cloned by Instantiate never shares its tables with the original.
        private Dictionary<int, float> m_Floats = new Dictionary<int, float>();
        private Dictionary<int, Vector4> m_Vectors = new Dictionary<int, Vector4>();
        private Dictionary<int, Texture> m_Textures = new Dictionary<int, Texture>();
        private HashSet<string> m_Keywords = new HashSet<string>();

        protected Material() { }

        public Material(Shader shader)
        {
            this.shader = shader;
        }

        public Material(Material source)
        {
            shader = source.shader;
            name = source.name;
            m_Floats = source.m_Floats;
            m_Vectors = source.m_Vectors;
            m_Textures = source.m_Textures;
            m_Keywords = source.m_Keywords;
        }

        public Shader shader { get; set; }

        public Color color
        {
            get { return m_Vectors.ContainsKey(s_Color) ? (Color)m_Vectors[s_Color] : Color.white; }
            set { SetColor(s_Color, value); }
        }

        public Texture mainTexture
        {
            get { return GetTexture(s_MainTex); }
            set { SetTexture(s_MainTex, value); }
        }

        public bool HasProperty(string name) { return HasProperty(Shader.PropertyToID(name)); }
        public bool HasProperty(int nameID) { return m_Floats.ContainsKey(nameID) || m_Vectors.ContainsKey(nameID) || m_Textures.ContainsKey(nameID); }

        public void SetFloat(string name, float value) { SetFloat(Shader.PropertyToID(name), value); }
        public void SetFloat(int nameID, float value) { m_Floats = With(m_Floats, nameID, value); }
        public float GetFloat(string name) { return GetFloat(Shader.PropertyToID(name)); }
        public float GetFloat(int nameID) { float v; return m_Floats.TryGetValue(nameID, out v) ? v : 0; }

        // Unity keeps integer properties as floats.
        public void SetInt(string name, int value) { SetFloat(name, value); }
        public void SetInt(int nameID, int value) { SetFloat(nameID, value); }
        public int GetInt(string name) { return (int)GetFloat(name); }
        public int GetInt(int nameID) { return (int)GetFloat(nameID); }

        public void SetVector(string name, Vector4 value) { SetVector(Shader.PropertyToID(name), value); }
        public void SetVector(int nameID, Vector4 value) { m_Vectors = With(m_Vectors, nameID, value); }
        public Vector4 GetVector(string name) { return GetVector(Shader.PropertyToID(name)); }
        public Vector4 GetVector(int nameID) { Vector4 v; return m_Vectors.TryGetValue(nameID, out v) ? v : new Vector4(0, 0, 0, 0); }

        public void SetColor(string name, Color value) { SetVector(name, value); }
        public void SetColor(int nameID, Color value) { SetVector(nameID, value); }
        public Color GetColor(string name) { return GetVector(name); }
        public Color GetColor(int nameID) { return GetVector(nameID); }

        public void SetTexture(string name, Texture value) { SetTexture(Shader.PropertyToID(name), value); }
        public void SetTexture(int nameID, Texture value) { m_Textures = With(m_Textures, nameID, value); }
        public Texture GetTexture(string name) { return GetTexture(Shader.PropertyToID(name)); }
        public Texture GetTexture(int nameID) { Texture v; return m_Textures.TryGetValue(nameID, out v) ? v : null; }

        public void EnableKeyword(string keyword)
        {
            if (!m_Keywords.Contains(keyword))
                m_Keywords = new HashSet<string>(m_Keywords) { keyword };
        }

        public void DisableKeyword(string keyword)
        {
            if (!m_Keywords.Contains(keyword))
                return;
            HashSet<string> keywords = new HashSet<string>(m_Keywords);
            keywords.Remove(keyword);
            m_Keywords = keywords;
        }

        public bool IsKeywordEnabled(string keyword)
        {
            return m_Keywords.Contains(keyword);
        }

        private static Dictionary<int, T> With<T>(Dictionary<int, T> table, int key, T value)
        {
            Dictionary<int, T> copy = new Dictionary<int, T>(table);
            copy[key] = value;
            return copy;
        }
    }

    public class Texture : Object
    {
        protected int m_Width;
        protected int m_Height;

        protected Texture() { }

        public virtual int width { get { return m_Width; } }
        public virtual int height { get { return m_Height; } }
    }

    public sealed class Texture2D : Texture
    {
        public Texture2D() { }

        public Texture2D(int width, int height)
        {
            m_Width = width;
            m_Height = height;
        }
    }

    public sealed class Sprite : Object
    {
        // A blank placeholder sprite still has a (blank) texture, as every Unity sprite does.
        public Sprite()
        {
            texture = new Texture2D();
        }

        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        public float pixelsPerUnit { get; private set; } = 100;

        // The pivot in pixels from the rect's lower left corner.
        public Vector2 pivot { get; private set; }

        // Local bounds in world units: the rect scaled by pixels per unit, placed around the pivot.
        public Bounds bounds
        {
            get
            {
                Vector2 size = new Vector2(rect.width / pixelsPerUnit, rect.height / pixelsPerUnit);
                Vector2 center = new Vector2((rect.width * 0.5f - pivot.x) / pixelsPerUnit, (rect.height * 0.5f - pivot.y) / pixelsPerUnit);
                return new Bounds(center, size);
            }
        }

        // pivot is normalized (0..1) within the rect, as in Unity.
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit = 100.0f)
        {
            return new Sprite
            {
                texture = texture,
                rect = rect,
                pivot = new Vector2(pivot.x * rect.width, pivot.y * rect.height),
                pixelsPerUnit = pixelsPerUnit
            };
        }
    }
}
