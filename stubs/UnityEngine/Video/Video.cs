// Stand-in for Unity's UnityEngine.Video (VideoPlayer, VideoClip, VideoAudioOutputMode): a player whose time runs with the frames and reaches the clip's end.
using System.Collections.Generic;
using UnityEngine.StandIn;

namespace UnityEngine.Video
{
    public enum VideoAudioOutputMode { None, AudioSource, Direct, APIOnly }

    public class VideoClip : Object
    {
        /// <summary>Seconds; a placeholder clip lasts 1 s and is 1920 x 1080 unless its data says otherwise.</summary>
        public double length { get; set; } = 1.0;
        public uint width { get; set; } = 1920;
        public uint height { get; set; } = 1080;
    }

    /// <summary>
    /// Play runs time with the frames' scaled delta; at the clip's length it raises loopPointReached and stops
    /// (or starts over when isLooping).
    /// </summary>
    public class VideoPlayer : Behaviour
    {
        public delegate void EventHandler(VideoPlayer source);

        private static readonly List<VideoPlayer> s_Playing = new();

        static VideoPlayer()
        {
            Engine.Ticked += Advance;
            Engine.Resetting += () => s_Playing.Clear();
        }

        public event EventHandler loopPointReached;

        public VideoClip clip { get; set; }
        public RenderTexture targetTexture { get; set; }
        public VideoAudioOutputMode audioOutputMode { get; set; } = VideoAudioOutputMode.Direct;
        public bool isLooping { get; set; }
        public double time { get; set; }
        public bool isPlaying { get; private set; }

        public void EnableAudioTrack(ushort trackIndex, bool enabled) { }

        public void SetTargetAudioSource(ushort trackIndex, AudioSource source) { }

        public void Play()
        {
            if (clip == null) return;
            isPlaying = true;
            if (!s_Playing.Contains(this)) s_Playing.Add(this);
        }

        public void Stop()
        {
            isPlaying = false;
            time = 0.0;
            s_Playing.Remove(this);
        }

        private static void Advance()
        {
            foreach (VideoPlayer player in s_Playing.ToArray())
            {
                if (player == null || !player.isActiveAndEnabled || player.clip == null)
                {
                    if (player != null) player.Stop();
                    s_Playing.Remove(player);
                    continue;
                }
                player.time += Time.deltaTime;
                if (player.time < player.clip.length) continue;
                if (player.isLooping) player.time %= player.clip.length > 0 ? player.clip.length : 1.0;
                else player.Stop();
                player.loopPointReached?.Invoke(player);
            }
        }
    }
}
