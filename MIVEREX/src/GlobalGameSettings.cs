using ALVETRO;
using UnityEngine;

namespace MIVEREX
{
    /// <summary>
    /// Game-wide rules that belong to no single module.
    /// </summary>
    [System.Serializable]
    public class GlobalGameSettingsData
    {
        [SerializeField] bool resetTimeToCurrentDayOnDeath = true;

        /// <summary>
        /// On death the clock goes back to the start of the current day instead of running on.
        /// </summary>
        public bool ResetTimeToCurrentDayOnDeath => resetTimeToCurrentDayOnDeath;
    }

    [CreateAssetMenu(menuName = "Modules/GlobalGameSettings")]
    public class GlobalGameSettings : BaseSettings<GlobalGameSettings, GlobalGameSettingsData>
    {
    }
}
