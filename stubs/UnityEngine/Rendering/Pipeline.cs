// Stand-in for Unity's UnityEngine.Rendering (CommandBuffer, Volume, render enums) and URP's UnityEngine.Rendering.Universal.DecalProjector: values kept, nothing rendered.
namespace UnityEngine.Rendering
{
    /// <summary>
    /// CustomProvided gets the value 3 here by implicit numbering, while Unity declares it as 4.
    /// </summary>
    public enum LightProbeUsage { Off, BlendProbes, UseProxyVolume, CustomProvided }

    public enum ShadowCastingMode { Off, On, TwoSided, ShadowsOnly }

    public struct RenderTargetIdentifier
    {
        private readonly Texture m_Texture;

        public RenderTargetIdentifier(Texture texture) { m_Texture = texture; }

        public static implicit operator RenderTargetIdentifier(Texture texture) => new RenderTargetIdentifier(texture);
    }

    /// <summary>Records nothing: executing it draws nothing.</summary>
    public class CommandBuffer
    {
        public void Blit(Texture source, RenderTargetIdentifier dest, Material mat) { }
        public void Clear() { }
        public void ClearRenderTarget(bool clearDepth, bool clearColor, Color backgroundColor) { }
        public void SetRenderTarget(RenderTargetIdentifier rt) { }
    }

    public class Volume : MonoBehaviour
    {
        public float weight { get; set; } = 1f;
    }
}

namespace UnityEngine.Rendering.Universal
{
    public class DecalProjector : MonoBehaviour
    {
        public float fadeFactor { get; set; } = 1f;
    }
}
