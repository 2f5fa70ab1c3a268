using ALVETRO;
using UnityEngine;
using UnityEngine.Audio;

namespace MIVEREX.GameSettings
{
    [System.Serializable]
    public class GameSettingsSettings
    {
        /// <summary>
        /// Exposes one volume parameter per sound group, named "MasterVolume", "MusicVolume" and
        /// "SFXVolume".
        /// </summary>
        [SerializeField] AudioMixer audioMixer;

        public AudioMixer AudioMixer => audioMixer;
    }

    [CreateAssetMenu(menuName = "Modules/GameSettings/GameSettings")]
    public class GameSettingsBaseSettings : BaseSettings<GameSettingsBaseSettings, GameSettingsSettings>
    {
    }
}
