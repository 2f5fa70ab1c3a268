// Stand-in for Unity's render assets (UnityEngine.Material, Shader, Mesh, Texture, Texture2D, RenderTexture, Sprite): property stores, no GPU.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum RenderTextureFormat { ARGB32, Depth, ARGBHalf, Default }

    public class Material : Object
    {
        private readonly Dictionary<int, Color> m_Colors = new();
        private readonly Dictionary<int, Texture> m_Textures = new();

        /// <summary>An unset colour reads as clear black, as Unity's default for a missing property.</summary>
        public Color GetColor(string name) => GetColor(Shader.PropertyToID(name));
        public Color GetColor(int nameID) => m_Colors.TryGetValue(nameID, out Color c) ? c : default;
        public void SetColor(string name, Color value) => SetColor(Shader.PropertyToID(name), value);
        public void SetColor(int nameID, Color value) => m_Colors[nameID] = value;
        public void SetTexture(string name, Texture value) => m_Textures[Shader.PropertyToID(name)] = value;
    }

    public class Shader : Object
    {
        private static readonly Dictionary<string, int> s_Ids = new();
        private static readonly Dictionary<string, object> s_Globals = new();

        public static int PropertyToID(string name)
        {
            lock (s_Ids)
            {
                if (!s_Ids.TryGetValue(name, out int id))
                    s_Ids[name] = id = s_Ids.Count + 1;
                return id;
            }
        }

        public static void SetGlobalColor(string name, Color value) => s_Globals[name] = value;
        public static void SetGlobalFloat(string name, float value) => s_Globals[name] = value;
    }

    public class Mesh : Object
    {
        /// <summary>Placeholder meshes are a unit box around the origin.</summary>
        public Bounds bounds { get; set; } = new Bounds(Vector3.zero, Vector3.one);
    }

    public class Texture : Object
    {
        /// <summary>Placeholder textures are 256 x 256.</summary>
        public virtual int width { get; set; } = 256;
        public virtual int height { get; set; } = 256;
    }

    public class Texture2D : Texture
    {
        public Texture2D() { }
        public Texture2D(int width, int height) { this.width = width; this.height = height; }
    }

    public class RenderTexture : Texture
    {
        public RenderTexture(int width, int height, int depth) : this(width, height, depth, RenderTextureFormat.Default) { }

        /// <summary>
        /// The depth argument is ignored in this stub, whereas Unity keeps it as the render
        /// texture's depth-buffer bit count.
        /// </summary>
        public RenderTexture(int width, int height, int depth, RenderTextureFormat format)
        {
            this.width = width;
            this.height = height;
            this.format = format;
        }

        public RenderTextureFormat format { get; }

        public bool Create() => true;
    }

    public class Sprite : Object
    {
        private Texture2D m_Texture;

        /// <summary>A placeholder sprite covers the whole of its (placeholder) texture.</summary>
        public Rect rect { get; set; } = new Rect(0f, 0f, 256f, 256f);

        public Texture2D texture
        {
            get => m_Texture ??= new Texture2D((int)rect.width, (int)rect.height) { name = name };
            set => m_Texture = value;
        }
    }
}
