/*
 * Groups the settings of four player needs (energy, health, hunger and temperature) into one asset
 * created from the editor menu. The asset exposes a serializable container through Settings. The
 * container hands out each need's nested settings class unchanged, so one asset can configure all
 * of them from the inspector.
 */
using MIVEREX.Energy;
using MIVEREX.Health;
using MIVEREX.Hunger;
using MIVEREX.PlayerTemperature;
using UnityEngine;

namespace MIVEREX.PlayerStats
{
    [CreateAssetMenu(menuName = "Modules/PlayerStats/Settings")]
    public class PlayerStatsBaseSettings: ScriptableObject
    {
        [SerializeField] private PlayerStatsSettings playerStatsSettings;
        
        public PlayerStatsSettings Settings => playerStatsSettings;
    }

    /// <summary>
    /// A plain serializable class, so its four blocks are edited inline inside the asset rather
    /// than as separate assets.
    /// </summary>
    [System.Serializable]
    public class PlayerStatsSettings
    {
        [SerializeField] private EnergyBaseSettings.EnergySettings energySettings;
        [SerializeField] private HealthBaseSettings.HealthSettings healthSettings;
        [SerializeField] private PlayerHungerBaseSettings.PlayerHungerSettings hungerSettings;
        [SerializeField] private PlayerTemperatureBaseSettings.PlayerTemperatureSettings playerTemperatureSettings;
        
        public EnergyBaseSettings.EnergySettings EnergySettings => energySettings;
        public HealthBaseSettings.HealthSettings HealthSettings => healthSettings;
        public PlayerHungerBaseSettings.PlayerHungerSettings HungerSettings => hungerSettings;
        public PlayerTemperatureBaseSettings.PlayerTemperatureSettings PlayerTemperatureSettings => playerTemperatureSettings;
    }
}
