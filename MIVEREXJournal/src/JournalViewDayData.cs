/*
 * Holds one day's journal data for each day period: enemy names, a temperature value and a
 * snowstorm flag. Temperatures are stored without the baseline, and the period's baseline from the
 * world temperature settings is added when they are read.
 */
using System.Collections.Generic;
using ALVETRO;
using MIVEREX.DayNightCycle;
using MIVEREX.Temperature;

namespace MIVEREX.Journal
{
    public class JournalViewDayData
    {
        public Dictionary<DayPeriod, List<string>> EnemiesPerPeriod { get; set; }
        private Dictionary<DayPeriod, float> _minTemperaturePerPeriod { get; set; }
        public Dictionary<DayPeriod, bool> SnowstormPerPeriod { get; set; }

        public JournalViewDayData()
        {
            EnemiesPerPeriod = new Dictionary<DayPeriod, List<string>>();
            _minTemperaturePerPeriod = new Dictionary<DayPeriod, float>();
            SnowstormPerPeriod = new Dictionary<DayPeriod, bool>();
        }

        /// <summary>
        /// Example: a baseline of -10 and a stored -5 return -15. When nothing is stored for the
        /// period, only the baseline is returned.
        /// </summary>
        public float GetTemperature(DayPeriod dayPeriod)
        {
            if (_minTemperaturePerPeriod.TryGetValue(dayPeriod, out float temp))
            {
                return BaseSettings<WorldTemperatureBaseSettings, WorldTemperatureSettings>.Settings.GetBaselineTemperature(dayPeriod) + temp;
            }
            else
            {
                return BaseSettings<WorldTemperatureBaseSettings, WorldTemperatureSettings>.Settings.GetBaselineTemperature(dayPeriod);
            }
        }

        public void SetTemperature(DayPeriod dayPeriod, float temperature)
        {
            _minTemperaturePerPeriod[dayPeriod] = temperature;
        }
    }
}
