/*
 * Serializable set of one clip with its mixer group, fade times, interval and a volume that
 * defaults to 1.
 */
using UnityEngine;
using UnityEngine.Audio;


namespace MIVEREX.Game
{
    [System.Serializable]
    public class AudioClipSettings
    {
        public AudioClip Clip;
        public AudioMixerGroup AudioGroup;
        public float FadeInTime;
        public float FadeOutTime;
        public float SoundInterval;
        public float BaseVolume = 1.0f;
    }
}
