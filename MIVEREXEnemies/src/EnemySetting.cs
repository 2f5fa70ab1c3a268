/*
 * Serializable spawn configuration edited in the Unity inspector: SpawnPerDaySettings ties one day
 * period to a list of SpawnSettings, each covering its own day range with spawn rates and limits
 * exposed as read-only properties.
 */
using System;
using System.Collections.Generic;
using NaughtyAttributes;
using MIVEREX.DayNightCycle;
using UnityEngine;

namespace MIVEREX.Enemies
{
    [Serializable]
    public struct DayRange
    {
        /// <summary>
        /// The slider keeps both ends within 0 to 10000; x is read as Min and y as Max.
        /// </summary>
        [SerializeField]
        [MinMaxSlider(0f, 10000f)]
        private Vector2Int dayRange;
        
        public int Min => dayRange.x;
        public int Max => dayRange.y;
    }

    [Serializable]
    public class SpawnSettings
    {
        [SerializeField]
        private DayRange dayRange;


        [Header("Spawn settings")]
        [SerializeField]
        private float spawnIntervalInSeconds;

        [Range(0, 100)]
        [SerializeField]
        private int spawnChance; // percentage
        /// <summary>
        /// A non-forced TrySpawnEnemy fails once spawned enemies with the same ID reach this value,
        /// e.g. with 3, a fourth spawn is refused.
        /// </summary>
        [SerializeField]
        private int maxNumberSpawnedAtOnce;
        // if there is already at least this number of successful spawns (i.e. spawn chance results in a spawn happening), that
        // are not unique then enemy cannot be spawned
        [SerializeField]
        private int successfulSpawnCap;
        /// <summary>
        /// Counts stay between 1 and 10; x gives MinSpawnCount and y MaxSpawnCount.
        /// </summary>
        [MinMaxSlider(1, 10)]
        [SerializeField]
        private Vector2Int spawnCountRange;

        public int MinDay => dayRange.Min;
        public int MaxDay => dayRange.Max;
        public float SpawnIntervalInSeconds { get => spawnIntervalInSeconds; }
        public int SpawnChance { get => spawnChance; }
        public int MaxNumberSpawnedAtOnce { get => maxNumberSpawnedAtOnce; }
        public int SuccessfulSpawnCap { get => successfulSpawnCap; }
        public int MinSpawnCount { get => spawnCountRange.x; }
        public int MaxSpawnCount { get => spawnCountRange.y; }
    }

    [Serializable]
    public class SpawnPerDaySettings
    {
        [SerializeField]
        private DayPeriod dayPeriod;
        /// <summary>
        /// Exposed only through the read-only DayRanges property.
        /// </summary>
        [SerializeField]
        private List<SpawnSettings> dayRanges;

        public DayPeriod DayPeriod { get => dayPeriod; }

        public IReadOnlyList<SpawnSettings> DayRanges => dayRanges;
    }
}
