using System;
using System.Collections;
using System.Collections.Generic;
using MIVEREX.Game;
using UnityEngine;
using Object = UnityEngine.Object;

namespace MIVEREX.Sound
{
    /// <summary>
    /// Plays AudioClipSettings on pooled AudioSources kept on one object that outlives scene loads:
    /// one-shots (2-D, or 3-D at a position) and loops keyed by their settings, which can be paused,
    /// resumed and stopped with their fade-out. Null settings or a null clip play nothing. Fades run
    /// in unscaled time.
    /// </summary>
    public static class SoundController
    {
        /// <summary>
        /// Handle of a managed one-shot; finished turns true once the clip has ended or was stopped.
        /// </summary>
        public class PlayingSoundState
        {
            public bool finished;
            public AudioClipSettings clip;
            public AudioSource source;
        }

        private class LoopState
        {
            public AudioSource source;
            public bool paused;
            public float fadeInElapsed;
            public Action onFadedIn;
        }

        /// <summary>
        /// Ticks the one-shots and the loops' fade-ins every frame.
        /// </summary>
        private class SoundControllerRunner : MonoBehaviour
        {
            private void Update() => Tick();
        }

        private static GameObject _root;
        private static readonly Stack<AudioSource> _freeSources = new Stack<AudioSource>();
        private static readonly List<PlayingSoundState> _oneShots = new List<PlayingSoundState>();
        private static readonly Dictionary<AudioClipSettings, LoopState> _loops = new Dictionary<AudioClipSettings, LoopState>();
        private static readonly Dictionary<AudioClipSettings, float> _lastPlayTimes = new Dictionary<AudioClipSettings, float>();

        public static void Init()
        {
            ClearState();
            _root = new GameObject("SoundController");
            Object.DontDestroyOnLoad(_root);
            _root.AddComponent<SoundControllerRunner>();
        }

        public static void Deinit()
        {
            if (_root != null)
            {
                Object.Destroy(_root);
            }

            ClearState();
        }

        private static void ClearState()
        {
            _oneShots.Clear();
            _loops.Clear();
            _freeSources.Clear();
            _lastPlayTimes.Clear();
            _root = null;
        }

        #region One-shots

        public static void PlayOneTimeSound(AudioClipSettings settings, Vector3 position, float pitch = 1f)
        {
            PlayOneShot(settings, pitch, position);
        }

        public static void PlayOneTimeSound2D(AudioClipSettings settings, float pitch = 1f)
        {
            PlayOneShot(settings, pitch, null);
        }

        /// <summary>
        /// Null when nothing plays (no clip, or the settings' SoundInterval has not passed yet).
        /// </summary>
        public static PlayingSoundState PlayOneTimeSound2DManaged(AudioClipSettings settings)
        {
            return PlayOneShot(settings, 1f, null);
        }

        /// <summary>
        /// A settings entry with a SoundInterval plays at most once per that many seconds.
        /// </summary>
        private static PlayingSoundState PlayOneShot(AudioClipSettings settings, float pitch, Vector3? position)
        {
            if (settings == null || settings.Clip == null || _root == null)
            {
                return null;
            }

            float now = UnityEngine.Time.unscaledTime;
            if (settings.SoundInterval > 0f && _lastPlayTimes.TryGetValue(settings, out float lastPlayTime) &&
                now - lastPlayTime < settings.SoundInterval)
            {
                return null;
            }

            _lastPlayTimes[settings] = now;

            AudioSource source = GetSource(settings, position);
            source.pitch = pitch;
            source.loop = false;
            source.volume = settings.BaseVolume;
            source.Play();

            var state = new PlayingSoundState { clip = settings, source = source };
            _oneShots.Add(state);
            return state;
        }

        #endregion

        #region Loops

        /// <summary>
        /// Starts the loop with its fade-in (none when skipFadeIn); onFadedIn runs at full volume. A
        /// loop that is already running keeps playing, and a paused one resumes.
        /// </summary>
        public static void PlaySoundInLoop(AudioClipSettings settings, bool skipFadeIn = false, Action onFadedIn = null)
        {
            if (settings == null || settings.Clip == null || _root == null)
            {
                return;
            }

            if (_loops.ContainsKey(settings))
            {
                ResumeSpecificAudio(settings);
                return;
            }

            AudioSource source = GetSource(settings, null);
            source.pitch = 1f;
            source.loop = true;

            var loop = new LoopState { source = source, onFadedIn = onFadedIn };
            bool fadeIn = !skipFadeIn && settings.FadeInTime > 0f;
            source.volume = fadeIn ? 0f : settings.BaseVolume;
            loop.fadeInElapsed = fadeIn ? 0f : -1f;

            _loops.Add(settings, loop);
            source.Play();

            if (!fadeIn)
            {
                onFadedIn?.Invoke();
            }
        }

        /// <summary>
        /// Fades the loop out over its FadeOutTime (at once when immediate), stops it and then calls
        /// onStopped. With no such loop running, onStopped is called at once. Run it as a coroutine.
        /// </summary>
        public static IEnumerator StopSound(AudioClipSettings settings, bool immediate = false, Action onStopped = null)
        {
            if (settings == null || !_loops.TryGetValue(settings, out LoopState loop))
            {
                onStopped?.Invoke();
                yield break;
            }

            _loops.Remove(settings);
            AudioSource source = loop.source;

            if (!immediate && !loop.paused && settings.FadeOutTime > 0f)
            {
                float startVolume = source.volume;
                float elapsed = 0f;
                while (elapsed < settings.FadeOutTime && source != null)
                {
                    elapsed += UnityEngine.Time.unscaledDeltaTime;
                    source.volume = Mathf.Lerp(startVolume, 0f, elapsed / settings.FadeOutTime);
                    yield return null;
                }
            }

            if (source != null)
            {
                source.Stop();
                ReleaseSource(source);
            }

            onStopped?.Invoke();
        }

        /// <summary>
        /// Pauses a running loop in place; ResumeSpecificAudio continues it from there.
        /// </summary>
        public static void PauseSpecificAudio(AudioClipSettings settings)
        {
            if (settings != null && _loops.TryGetValue(settings, out LoopState loop) && !loop.paused)
            {
                loop.paused = true;
                loop.source.Pause();
            }
        }

        public static void ResumeSpecificAudio(AudioClipSettings settings)
        {
            if (settings != null && _loops.TryGetValue(settings, out LoopState loop) && loop.paused)
            {
                loop.paused = false;
                loop.source.UnPause();
            }
        }

        /// <summary>
        /// True from PlaySoundInLoop until StopSound, paused or not.
        /// </summary>
        public static bool HasSoundStarted(AudioClipSettings settings)
        {
            return settings != null && _loops.ContainsKey(settings);
        }

        #endregion

        #region Mute

        /// <summary>
        /// Mutes what plays now; sounds started afterwards are heard.
        /// </summary>
        public static void MuteAllRunningSounds()
        {
            foreach (PlayingSoundState oneShot in _oneShots)
            {
                oneShot.source.mute = true;
            }

            foreach (LoopState loop in _loops.Values)
            {
                loop.source.mute = true;
            }
        }

        public static void UnmuteAllSounds()
        {
            foreach (PlayingSoundState oneShot in _oneShots)
            {
                oneShot.source.mute = false;
            }

            foreach (LoopState loop in _loops.Values)
            {
                loop.source.mute = false;
            }
        }

        #endregion

        private static void Tick()
        {
            for (int i = _oneShots.Count - 1; i >= 0; i--)
            {
                PlayingSoundState oneShot = _oneShots[i];
                if (!oneShot.source.isPlaying)
                {
                    oneShot.finished = true;
                    _oneShots.RemoveAt(i);
                    ReleaseSource(oneShot.source);
                }
            }

            List<Action> fadedIn = null;
            foreach (KeyValuePair<AudioClipSettings, LoopState> entry in _loops)
            {
                LoopState loop = entry.Value;
                if (loop.fadeInElapsed < 0f || loop.paused)
                {
                    continue;
                }

                loop.fadeInElapsed += UnityEngine.Time.unscaledDeltaTime;
                float progress = Mathf.Clamp01(loop.fadeInElapsed / entry.Key.FadeInTime);
                loop.source.volume = entry.Key.BaseVolume * progress;

                if (progress >= 1f)
                {
                    loop.fadeInElapsed = -1f;
                    (fadedIn ??= new List<Action>()).Add(loop.onFadedIn);
                }
            }

            // Called after the walk, since a callback may start or stop loops.
            fadedIn?.ForEach(callback => callback?.Invoke());
        }

        /// <summary>
        /// A 2-D source when position is null, else a 3-D one placed there.
        /// </summary>
        private static AudioSource GetSource(AudioClipSettings settings, Vector3? position)
        {
            AudioSource source;
            if (_freeSources.Count > 0)
            {
                source = _freeSources.Pop();
            }
            else
            {
                // One object a source, so each 3-D sound has a position of its own.
                var sourceObject = new GameObject("AudioSource");
                sourceObject.transform.SetParent(_root.transform);
                source = sourceObject.AddComponent<AudioSource>();
            }

            source.clip = settings.Clip;
            source.outputAudioMixerGroup = settings.AudioGroup;
            source.mute = false;
            source.spatialBlend = position.HasValue ? 1f : 0f;
            if (position.HasValue)
            {
                source.transform.position = position.Value;
            }

            return source;
        }

        private static void ReleaseSource(AudioSource source)
        {
            if (_root != null && !_freeSources.Contains(source))
            {
                _freeSources.Push(source);
            }
        }
    }
}
