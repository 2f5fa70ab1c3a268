// Stand-in for Animancer (Animancer.AnimancerComponent, AnimancerNode, AnimancerState, FadeMode): one state a clip whose time advances with the frames; no blending.
using System.Collections.Generic;
using UnityEngine;

namespace Animancer
{
    public enum FadeMode { FixedSpeed }

    public abstract class AnimancerNode
    {
        public float Speed { get; set; } = 1f;
    }

    public class AnimancerState : AnimancerNode
    {
        internal AnimancerState(AnimationClip clip) => Clip = clip;

        /// <summary>Stand-in only.</summary>
        public AnimationClip Clip { get; }

        /// <summary>Stand-in only: seconds played (advances by Time.deltaTime × Speed while playing; not clamped at the end).</summary>
        public float Time { get; set; }

        /// <summary>Stand-in only: the clip's length in seconds.</summary>
        public float Length => Clip != null ? Clip.length : 0f;

        public float NormalizedTime
        {
            get => Length > 0f ? Time / Length : 0f;
            set => Time = value * Length;
        }

        public bool IsPlaying { get; set; }
    }

    public class AnimancerComponent : MonoBehaviour
    {
        private readonly Dictionary<AnimationClip, AnimancerState> m_states = new Dictionary<AnimationClip, AnimancerState>();

        /// <summary>Plays the clip's state (the same state each time for a clip, keeping its time) and stops the others at once.</summary>
        public AnimancerState Play(AnimationClip clip, float fadeDuration, FadeMode mode = FadeMode.FixedSpeed)
        {
            if (!m_states.TryGetValue(clip, out AnimancerState state)) m_states[clip] = state = new AnimancerState(clip);
            foreach (AnimancerState other in m_states.Values) other.IsPlaying = false;
            state.IsPlaying = true;
            return state;
        }

        private void Update()
        {
            foreach (AnimancerState state in m_states.Values)
                if (state.IsPlaying) state.Time += UnityEngine.Time.deltaTime * state.Speed;
        }
    }
}
