using System.Collections.Generic;
using UnityEngine;

namespace MIVEREX.Temperature
{
    /// <summary>
    /// Warm area around a fire: within Range the world temperature is raised by TemperatureIncrease.
    /// </summary>
    public class TemperatureZone : MonoBehaviour
    {
        private static readonly List<TemperatureZone> _activeZones = new List<TemperatureZone>();

        [SerializeField] private float range = 5f;
        [SerializeField] private float temperatureIncrease = 15f;

        public static IReadOnlyList<TemperatureZone> ActiveZones => _activeZones;

        public float Range
        {
            get => range;
            set => range = value;
        }

        public float TemperatureIncrease => temperatureIncrease;

        private void OnEnable() => _activeZones.Add(this);

        private void OnDisable() => _activeZones.Remove(this);
    }
}
