// Stand-in for the Unity engine: Shader, Material (holds its colour and main texture; its other shader properties and
// keywords are set on nothing, as nothing is drawn), Texture, Texture2D and Sprite placeholders.
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class Shader : Object
    {
        private static readonly Dictionary<string, int> s_PropertyIds = new Dictionary<string, int>();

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
        private static readonly int s_MainTex = Shader.PropertyToID("_MainTex");

        private Material() { }

        public Material(Shader shader) { }

        public Material(Material source)
        {
            name = source.name;
            color = source.color;
            mainTexture = source.mainTexture;
        }

        public Color color { get; set; } = Color.white;

        public Texture mainTexture { get; set; }

        public void SetFloat(int nameID, float value) { }

        public void SetInt(int nameID, int value) { }

        public void SetVector(string name, Vector4 value) { }

        public void SetTexture(string name, Texture value) { SetTexture(Shader.PropertyToID(name), value); }

        public void SetTexture(int nameID, Texture value)
        {
            if (nameID == s_MainTex)
                mainTexture = value;
        }

        public void EnableKeyword(string keyword) { }

        public void DisableKeyword(string keyword) { }
    }

    public class Texture : Object
    {
    }

    public sealed class Texture2D : Texture
    {
    }

    public sealed class Sprite : Object
    {
        // A blank placeholder sprite still has a (blank) texture, as every Unity sprite does.
        public Texture2D texture { get; } = new Texture2D();

        // A blank sprite has no size.
        public Bounds bounds
        {
            get { return new Bounds(Vector3.zero, Vector3.zero); }
        }
    }
}
