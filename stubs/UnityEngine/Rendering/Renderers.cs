// Stand-in for Unity's renderer components (UnityEngine.Renderer, MeshRenderer, SkinnedMeshRenderer, SpriteRenderer, MeshFilter, TextMesh): value holders, nothing is drawn.
using UnityEngine.Rendering;

namespace UnityEngine
{
    public enum MotionVectorGenerationMode { Camera, Object, ForceNoMotion }

    public class Renderer : Component
    {
        private Material[] m_Materials;

        public bool enabled { get; set; } = true;
        public LightProbeUsage lightProbeUsage { get; set; } = LightProbeUsage.BlendProbes;
        public MotionVectorGenerationMode motionVectorGenerationMode { get; set; }
        public ShadowCastingMode shadowCastingMode { get; set; } = ShadowCastingMode.On;

        /// <summary>A unit box at the object's position, scaled by the transform (nothing has a mesh here).</summary>
        public Bounds bounds => new Bounds(transform.position, transform.lossyScale);

        /// <summary>Every renderer has one material; a placeholder one until set.</summary>
        public Material[] materials
        {
            get => m_Materials ??= new[] { new Material() };
            set => m_Materials = value;
        }

        public Material material
        {
            get => materials.Length > 0 ? materials[0] : null;
            set => materials = new[] { value };
        }

        public Material sharedMaterial
        {
            get => material;
            set => material = value;
        }
    }

    public class MeshRenderer : Renderer { }

    public class SkinnedMeshRenderer : Renderer { }

    public class SpriteRenderer : Renderer { }

    public class MeshFilter : Component
    {
        private Mesh m_Mesh;

        public Mesh sharedMesh
        {
            get => m_Mesh ??= new Mesh();
            set => m_Mesh = value;
        }
    }

    public class TextMesh : Component { }
}
