// Stand-in for Animancer (Animancer.AnimancerComponent, AnimancerNode, AnimancerState, FadeMode): one state a clip whose time advances with the frames, raising the clip's events; no blending.
using System.Collections.Generic;
using System.Linq;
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

        /// <summary>
        /// Advances the playing states; each event of a clip whose time the state passes (each turn of a looping clip)
        /// is sent to the components of this object, as Unity's animation events are.
        /// </summary>
        private void Update()
        {
            foreach (AnimancerState state in m_states.Values.ToArray())
            {
                if (!state.IsPlaying) continue;
                float from = state.Time, to = state.Time += UnityEngine.Time.deltaTime * state.Speed;
                bool looping = state.Clip.isLooping && state.Length > 0f;
                foreach (AnimationEvent e in state.Clip.events)
                    for (float t = e.time + (looping ? Mathf.Floor(from / state.Length) * state.Length : 0f); t < to; t += looping ? state.Length : float.PositiveInfinity)
                        if (t >= from) gameObject.SendMessage(e.functionName, e.intParameter, SendMessageOptions.DontRequireReceiver);
            }
        }
    }
}
