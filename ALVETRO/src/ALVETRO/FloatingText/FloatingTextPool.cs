/*
 * Pool of FloatingText scene objects; all of its behaviour comes from SceneObjectPool.
 */
namespace ALVETRO.FloatingText
{
    using ALVETRO.ObjectPooling;

    public class FloatingTextPool : SceneObjectPool<FloatingText>
    {
    }
}
