/*
 * Temperature and storm data edited by designers. Every lookup scans its list from the start:
 * baselines by period, weather entries by day and period, storm settings by level. A missing
 * baseline or weather entry counts as 0, which means no offset and no storm.
 * WorldTemperatureController adds baseline and offset to get its target, and reads the storm level
 * and its per-level settings from here.
 */
using System;
using System.Collections.Generic;
using ALVETRO;
using MIVEREX.DayNightCycle;
using UnityEngine;

namespace MIVEREX.Temperature
{
    /// <summary>
    /// A period's temperature is its baseline plus the schedule's offset for that day and period;
    /// the schedule also sets the snowstorm level (0: no storm). Days after the last scheduled day
    /// repeat the last one.
    /// </summary>
    [Serializable]
    public class WorldTemperatureSettings
    {
        [SerializeField] private List<PeriodBaselineTemperature> baselineTemperatures = new List<PeriodBaselineTemperature>();
        [SerializeField] private List<ScheduledWeather> weatherSchedule = new List<ScheduledWeather>();
        /// <summary>
        /// Level n uses entry n - 1.
        /// </summary>
        [SerializeField] private List<SnowstormEventSettings> snowstormLevels = new List<SnowstormEventSettings>();
        [SerializeField] private SnowstormParticleIntensity baselineParticleIntensity = new SnowstormParticleIntensity();
        /// <summary>
        /// Degrees per second of game time the world temperature moves towards the period's value.
        /// </summary>
        [SerializeField] private float temperatureChangeSpeed = 0.1f;

        public SnowstormParticleIntensity BaselineParticleIntensity => baselineParticleIntensity;
        public float TemperatureChangeSpeed => temperatureChangeSpeed;

        public SnowstormEventSettings GetSnowstormEventSettings(int level)
        {
            // Levels outside the list are clamped. With three entries, level 0 reads the first and
            // level 5 reads the third.
            return snowstormLevels[Mathf.Clamp(level, 1, snowstormLevels.Count) - 1];
        }

        public float GetBaselineTemperature(DayPeriod period)
        {
            // If a period is listed twice, the first entry wins.
            foreach (var baseline in baselineTemperatures)
            {
                if (baseline.dayPeriod == period)
                    return baseline.temperature;
            }
            return 0f;
        }

        public float GetLowestTemperatureForDayAndPeriod(int day, DayPeriod period)
        {
            // With no matching entry the offset is 0, so the baseline stands alone.
            return FindScheduledWeather(day, period)?.lowestTemperatureOffset ?? 0f;
        }

        public int GetSnowstormLevel(int day, DayPeriod period)
        {
            return FindScheduledWeather(day, period)?.snowstormLevel ?? 0;
        }

        public bool IsSnowstormAtDayPeriod(int day, DayPeriod period, ref string data)
        {
            return GetSnowstormLevel(day, period) > 0;
        }

        private ScheduledWeather FindScheduledWeather(int day, DayPeriod period)
        {
            // lastDay starts at 0, so an empty schedule, or one with only negative days, clamps
            // every day to at most 0.
            var lastDay = 0;
            foreach (var weather in weatherSchedule)
                lastDay = Mathf.Max(lastDay, weather.day);

            // Days past the end repeat the last scheduled day. With entries for days 0 to 3, day 7
            // looks up day 3 in the same period. A day inside the schedule that has no entry for
            // the period finds nothing.
            day = Mathf.Min(day, lastDay);
            foreach (var weather in weatherSchedule)
            {
                // If day and period are listed twice, the first entry wins.
                if (weather.day == day && weather.dayPeriod == period)
                    return weather;
            }
            return null;
        }

        [Serializable]
        private class PeriodBaselineTemperature
        {
            public DayPeriod dayPeriod;
            public float temperature;
        }

        [Serializable]
        private class ScheduledWeather
        {
            public int day;
            public DayPeriod dayPeriod;
            public float lowestTemperatureOffset;
            /// <summary>
            /// 0 for no storm; any other value is the level passed to GetSnowstormEventSettings.
            /// </summary>
            public int snowstormLevel;
        }
    }

    [Serializable]
    public class SnowstormEventSettings
    {
        [SerializeField] private SnowstormParticleIntensity particleIntensity = new SnowstormParticleIntensity();
        [SerializeField] private bool playsAmbientAudio = true;
        /// <summary>
        /// Burning seconds taken from every cooking fire per second of game time.
        /// </summary>
        [SerializeField] private float fireExtinguishingRate;

        public SnowstormParticleIntensity ParticleIntensity => particleIntensity;
        public bool PlaysAmbientAudio => playsAmbientAudio;
        public float FireExtinguishingRate => fireExtinguishingRate;
    }

    [Serializable]
    public class SnowstormParticleIntensity
    {
        public float emissionRate;
        public float windStrength;
    }

    /// <summary>
    /// The menu entry creates the asset in the editor, and its data is the WorldTemperatureSettings
    /// above.
    /// </summary>
    [CreateAssetMenu(menuName = "Modules/Temperature/World Temperature Settings")]
    public class WorldTemperatureBaseSettings : BaseSettings<WorldTemperatureBaseSettings, WorldTemperatureSettings>
    {
    }
}
