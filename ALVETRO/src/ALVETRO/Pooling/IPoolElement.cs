/*
 * Contract that pooled elements implement, exposing a single Reset method.
 */
namespace ALVETRO.Pooling
{
    public interface IPoolElement
    {
        public void Reset();
    }
}
