/*
 * Wraps one particle system that plays on request wherever it has been placed.
 */
using UnityEngine;

namespace MIVEREX.Cooking
{
    public class CookingVFXView : MonoBehaviour
    {
        [SerializeField]
        private ParticleSystem particles;

        public void Play()
        {
            particles.Play();
        }
    }
}
