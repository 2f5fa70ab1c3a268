using ALVETRO;
using MIVEREX.Sound;
using MIVEREX.Time;
using UnityEngine;

namespace MIVEREX.DayNightCycle
{
    /// <summary>
    /// Reads the day, the time in the day and the period from game time. It keeps no save of its
    /// own: game time is saved, and sleeping moves the cycle by skipping game time.
    /// </summary>
    public static class DayNightCycleController
    {
        public class DayNightCycleState : ALVETRO.ModuleState
        {
            public int LastDay { get; set; }
            public DayPeriod LastDayPeriod { get; set; }
        }

        public static readonly Event<DayPeriod> OnDayPeriodStarted = new Event<DayPeriod>(false);
        public static readonly Event<int> OnNewDayStarted = new Event<int>(false);
        public static readonly Event OnReinitialize = new Event(false);

        public static DayNightCycleState ModuleState { get; } = new DayNightCycleState();
        public static DayNightCycleSettings Settings { get; private set; }

        /// <summary>
        /// 0-based.
        /// </summary>
        public static int CurrentDay => Mathf.FloorToInt(GameTimeController.GetGameTime() / Settings.FullDayDurationInSeconds);

        /// <summary>
        /// Called again once game time is restored; it takes the current day and period as they
        /// are, without raising the events.
        /// </summary>
        public static void Init(DayNightCycleSettings settings)
        {
            Settings = settings;
            ModuleState.LastDay = CurrentDay;
            ModuleState.LastDayPeriod = GetCurrentDayPeriod();
        }

        public static void Update()
        {
            var day = CurrentDay;
            var period = GetCurrentDayPeriod();

            if (day != ModuleState.LastDay)
            {
                ModuleState.LastDay = day;
                OnNewDayStarted.Invoke(day);
            }

            if (period != ModuleState.LastDayPeriod)
            {
                ModuleState.LastDayPeriod = period;
                SoundController.PlayOneTimeSound2D(period == DayPeriod.Day ? SoundDatabase.StartDaySettings
                    : period == DayPeriod.Dusk ? SoundDatabase.StartDuskSettings : SoundDatabase.StartNightSettings);
                OnDayPeriodStarted.Invoke(period);
            }
        }

        public static void Deinit()
        {
            OnDayPeriodStarted.Clear();
            OnNewDayStarted.Clear();
            OnReinitialize.Clear();
        }

        /// <summary>
        /// With the flag, game time goes back to the start of the current day; the period change
        /// this makes is raised by the next Update.
        /// </summary>
        public static void Reinitialize(bool resetTimeToCurrentDay)
        {
            if (resetTimeToCurrentDay)
            {
                GameTimeController.SkipGameTime(-GetTimeInCurrentDay());
            }

            OnReinitialize.Invoke();
        }

        /// <summary>
        /// Seconds of game time since the current day started.
        /// </summary>
        public static float GetTimeInCurrentDay()
        {
            return GameTimeController.GetGameTime() - CurrentDay * Settings.FullDayDurationInSeconds;
        }

        public static float GetFractionOfCurrentDay()
        {
            return GetTimeInCurrentDay() / Settings.FullDayDurationInSeconds;
        }

        public static DayPeriod GetCurrentDayPeriod()
        {
            return Settings.GetDayPeriodAt(GetFractionOfCurrentDay());
        }
    }
}
