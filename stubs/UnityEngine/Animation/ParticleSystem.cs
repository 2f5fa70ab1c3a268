// Stand-in for Unity's UnityEngine.ParticleSystem: play state and the shape arc as values; no particles.
namespace UnityEngine
{
    public class ParticleSystem : Component
    {
        private ShapeModule m_Shape = new ShapeModule { arc = 360f };

        public bool isPlaying { get; private set; }

        /// <summary>A view of this system's shape settings: writes go to the system, as in Unity.</summary>
        public ShapeModule shape => m_Shape.Bind(this);

        public void Play() => isPlaying = true;

        public void Stop() => isPlaying = false;

        public struct ShapeModule
        {
            private ParticleSystem m_Owner;
            private float m_Arc;

            public float arc
            {
                get => m_Arc;
                set
                {
                    m_Arc = value;
                    if (m_Owner != null) m_Owner.m_Shape.m_Arc = value;
                }
            }

            internal ShapeModule Bind(ParticleSystem owner)
            {
                m_Owner = owner;
                return this;
            }
        }
    }
}
