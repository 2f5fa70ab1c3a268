// Stand-in for Unity's audio module (UnityEngine.AudioSource, AudioClip; UnityEngine.Audio.AudioMixer, AudioMixerGroup): play state and clip length kept, no sound output.
using System.Collections.Generic;
using UnityEngine.Audio;
using UnityEngine.StandIn;

namespace UnityEngine
{
    public class AudioClip : Object
    {
        /// <summary>Seconds; a placeholder clip lasts 1 s unless its data sets "length".</summary>
        public float length { get; set; } = 1f;
    }

    /// <summary>
    /// Playback advances with the frames' unscaled time (audio ignores Time.timeScale), times pitch; a non-looping
    /// source stops at its clip's end. PlayOneShot plays alongside and keeps isPlaying true until the shot ends.
    /// Disabling the source or its object stops it.
    /// </summary>
    public class AudioSource : Behaviour
    {
        private static readonly List<AudioSource> s_Active = new();
        private readonly List<float> m_OneShotsLeft = new();
        private bool m_Playing;
        private bool m_Paused;

        static AudioSource()
        {
            Engine.Ticked += Advance;
            Engine.Resetting += () => s_Active.Clear();
        }

        public AudioClip clip { get; set; }
        public float volume { get; set; } = 1f;
        public float pitch { get; set; } = 1f;
        public bool loop { get; set; }
        public bool mute { get; set; }
        public float spatialBlend { get; set; }
        public AudioMixerGroup outputAudioMixerGroup { get; set; }
        public float time { get; set; }
        public bool isPlaying => !m_Paused && (m_Playing || m_OneShotsLeft.Count > 0);

        public void Play()
        {
            m_Paused = false;
            time = 0f;
            m_Playing = clip != null;
            Track();
        }

        public void Stop()
        {
            m_Playing = false;
            m_Paused = false;
            m_OneShotsLeft.Clear();
            time = 0f;
        }

        public void Pause() => m_Paused = true;

        public void UnPause() => m_Paused = false;

        public void PlayOneShot(AudioClip clip, float volumeScale = 1f)
        {
            if (clip == null) return;
            m_OneShotsLeft.Add(clip.length);
            Track();
        }

        private void Track()
        {
            if (!s_Active.Contains(this)) s_Active.Add(this);
        }

        private static void Advance()
        {
            float dt = Time.unscaledDeltaTime;
            for (int i = s_Active.Count - 1; i >= 0; i--)
            {
                AudioSource source = s_Active[i];
                if (source == null || !source.isActiveAndEnabled)
                {
                    if (source != null) source.Stop();
                    s_Active.RemoveAt(i);
                    continue;
                }
                if (source.m_Paused) continue;
                float step = dt * Mathf.Abs(source.pitch);
                for (int s = source.m_OneShotsLeft.Count - 1; s >= 0; s--)
                    if ((source.m_OneShotsLeft[s] -= step) <= 0f) source.m_OneShotsLeft.RemoveAt(s);
                if (source.m_Playing)
                {
                    float length = source.clip != null ? source.clip.length : 0f;
                    source.time += step;
                    if (source.time >= length)
                    {
                        if (source.loop && length > 0f) source.time %= length;
                        else { source.m_Playing = false; source.time = 0f; }
                    }
                }
                if (!source.m_Playing && source.m_OneShotsLeft.Count == 0) s_Active.RemoveAt(i);
            }
        }
    }
}

namespace UnityEngine.Audio
{
    public class AudioMixerGroup : Object
    {
        public AudioMixer audioMixer { get; set; }
    }

    /// <summary>Exposed parameters as stored values.</summary>
    public class AudioMixer : Object
    {
        private readonly Dictionary<string, float> m_Values = new();

        /// <summary>
        /// Any name is stored and true is returned in this stub, unlike Unity, which returns false
        /// for a parameter the mixer does not expose.
        /// </summary>
        public bool SetFloat(string name, float value)
        {
            m_Values[name] = value;
            return true;
        }

        /// <summary>
        /// Only a name earlier passed to SetFloat is found here; any other gives false and 0, where
        /// Unity returns true and the current value of every exposed parameter.
        /// </summary>
        public bool GetFloat(string name, out float value) => m_Values.TryGetValue(name, out value);
    }
}
