/*
 * Starts or stops every assigned particle system together. Keeps the intensity last handed to it
 * in ParticleIntensity, where other code can read it.
 */
using UnityEngine;

namespace MIVEREX.Temperature
{
    /// <summary>
    /// The snowfall particles around the player; their intensity follows the storm level.
    /// </summary>
    public class SnowstormView : MonoBehaviour
    {
        [SerializeField] private ParticleSystem[] particleSystems;

        public SnowstormParticleIntensity ParticleIntensity { get; private set; }

        public void SetParticlesEnabled(bool enabled)
        {
            foreach (var particles in particleSystems)
            {
                if (enabled)
                    particles.Play();
                else
                    particles.Stop();
            }
        }

        /// <summary>
        /// Only records the intensity; no particle system is changed here.
        /// </summary>
        public void SetParticleSettings(SnowstormParticleIntensity intensity)
        {
            ParticleIntensity = intensity;
        }
    }
}
