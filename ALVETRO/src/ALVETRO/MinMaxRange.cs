/*
 * A serializable pair of float bounds that draws a random float between them through Unity's
 * random generator.
 */
using System;
using UnityEngine;

namespace ALVETRO
{
    [Serializable]
    public struct MinMaxRange
    {
        [SerializeField] private float min;
        [SerializeField] private float max;

        public MinMaxRange(float min, float max)
        {
            this.min = min;
            this.max = max;
        }

        /// <summary>
        /// Uniform in [min, max].
        /// </summary>
        public float GetRandomValue() => UnityEngine.Random.Range(min, max);
    }
}
