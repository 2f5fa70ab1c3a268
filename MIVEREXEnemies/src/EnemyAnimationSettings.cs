/*
 * Holds per-state animation data for enemies in a ScriptableObject asset. Each entry pairs an
 * EnemyAnimationState with a clip, a default playback speed and a transition duration, and the
 * asset looks entries up by state.
 */
using System;
using System.Collections.Generic;
using ALVETRO;
using UnityEngine;
using UnityEngine.Serialization;

namespace MIVEREX.Enemies
{
    [Serializable]
    public class EnemyAnimationStateConfig
    {
        [SerializeField] private EnemyAnimationState state;
        [SerializeField] private AnimationClip clip;

        /// <summary>
        /// FormerlySerializedAs keeps values that were saved under the speedMultiplier field name
        /// when this data loads.
        /// </summary>
        [FormerlySerializedAs("speedMultiplier")] [SerializeField]
        private float defaultAnimationSpeed = 1.0f;

        [SerializeField] private float transitionDuration;

        public EnemyAnimationState State => state;
        public AnimationClip Clip => clip;
        public float DefaultAnimationSpeed => defaultAnimationSpeed;
        public float TransitionDuration => transitionDuration;
    }

    [Serializable]
    [CreateAssetMenu(menuName = "Modules/Enemies/AnimationSettings")]
    public class EnemyAnimationSettings : ScriptableObject
    {
        [SerializeField] private List<EnemyAnimationStateConfig> animationStateConfigs;

        /// <summary>
        /// Scans the list in order, so if two entries share a state the first one wins. Returns
        /// null when no entry matches, so callers must handle a state with no config.
        /// </summary>
        public EnemyAnimationStateConfig FindConfigForState(EnemyAnimationState animationState)
        {
            for (int i = 0, n = animationStateConfigs.Count; i < n; i++)
            {
                EnemyAnimationStateConfig config = animationStateConfigs[i];
                if (config.State == animationState)
                {
                    return config;
                }
            }

            return null;
        }
    }
}
