using System;
using System.Collections.Generic;
using ALVETRO;
using UnityEngine;

namespace MIVEREX.DayNightCycle
{
    /// <summary>
    /// Length of a day and its periods. A day starts with the first period; each period runs from
    /// its StartOfPeriodInDay (a fraction of the day) to the next period's start.
    /// </summary>
    [Serializable]
    public class DayNightCycleSettings
    {
        [SerializeField] private List<TimeOfDaySettings> timesOfDaySettings = new List<TimeOfDaySettings>();
        [SerializeField] private float fullDayDurationInSeconds = 1200f;
        /// <summary>
        /// Hour shown on the HUD clock when a day starts.
        /// </summary>
        [SerializeField] private float clockHourAtDayStart = 6f;

        public IEnumerable<TimeOfDaySettings> TimesOfDaySettings => timesOfDaySettings;
        public float FullDayDurationInSeconds => fullDayDurationInSeconds;
        public float ClockHourAtDayStart => clockHourAtDayStart;

        /// <summary>
        /// The period whose start is the latest one at or before the given fraction of the day.
        /// </summary>
        public DayPeriod GetDayPeriodAt(float fractionOfDay)
        {
            var period = DayPeriod.Day;
            var latestStart = float.MinValue;
            foreach (var timeOfDay in timesOfDaySettings)
            {
                if (timeOfDay.StartOfPeriodInDay <= fractionOfDay && timeOfDay.StartOfPeriodInDay > latestStart)
                {
                    latestStart = timeOfDay.StartOfPeriodInDay;
                    period = timeOfDay.TimeOfDay;
                }
            }
            return period;
        }
    }

    [Serializable]
    public class TimeOfDaySettings
    {
        [SerializeField] private DayPeriod timeOfDay;
        [SerializeField, Range(0f, 1f)] private float startOfPeriodInDay;
        [SerializeField] private float characterLightIntensity = 1f;
        [SerializeField] private Color characterLightColor = Color.white;

        public DayPeriod TimeOfDay => timeOfDay;
        public float StartOfPeriodInDay => startOfPeriodInDay;
        public float CharacterLightIntensity => characterLightIntensity;
        public Color CharacterLightColor => characterLightColor;
    }

    [CreateAssetMenu(menuName = "Modules/DayNightCycle/Settings")]
    public class DayNightCycleBaseSettings : BaseSettings<DayNightCycleBaseSettings, DayNightCycleSettings>
    {
    }

    public static class DayPeriods
    {
        private static readonly DayPeriod[] _allValues = { DayPeriod.Day, DayPeriod.Dusk, DayPeriod.Night };

        /// <summary>
        /// The periods of a day, in order; Interior is not one of them.
        /// </summary>
        public static IEnumerable<DayPeriod> AllValues => _allValues;
    }
}
