/*
 * Update runs each frame. It reads the day and period, eases the scheduled temperature toward that
 * slot's target at TemperatureChangeSpeed per second of game time, and raises the storm events
 * only when the storm level changes. All of this state lives in the shared ModuleState. The
 * reported world temperature adds the warmest zone within range of the transform given to
 * SetTargetTransform. Init must come before Update, because Update reads Settings.
 */
using ALVETRO;
using MIVEREX.DayNightCycle;
using MIVEREX.Time;
using UnityEngine;

namespace MIVEREX.Temperature
{
    /// <summary>
    /// World temperature follows the schedule of the current day and period, warmed near a
    /// temperature zone around the target; snowstorms start and stop with the schedule.
    /// </summary>
    public static class WorldTemperatureController
    {
        public class WorldTemperatureState : ALVETRO.ModuleState
        {
            public float ScheduledTemperature { get; set; }
            /// <summary>
            /// 0 means no storm; a positive value is a level looked up in the settings.
            /// </summary>
            public int SnowstormLevel { get; set; }
            /// <summary>
            /// A storm ended by DeactivateSnowstorm stays off until the period changes.
            /// </summary>
            public bool SnowstormSuppressed { get; set; }
            /// <summary>
            /// Init sets this to -1 to mark that no day has been seen yet.
            /// </summary>
            public int LastDay { get; set; }
            public DayPeriod LastDayPeriod { get; set; }
        }

        public static readonly Event<int> OnSnowstormActivated = new Event<int>(false);
        public static readonly Event OnSnowstormDeactivated = new Event(false);

        public static WorldTemperatureState ModuleState { get; } = new WorldTemperatureState();
        public static WorldTemperatureSettings Settings { get; private set; }

        private static Transform _target;

        public static float CurrentWorldTemperature => ModuleState.ScheduledTemperature + GetZoneWarmth();
        public static bool IsAnySnowstormActive => ModuleState.SnowstormLevel > 0;
        public static int CurrentSnowstormLevel => ModuleState.SnowstormLevel;
        /// <summary>
        /// With no storm this returns 0 without touching the settings.
        /// </summary>
        public static float SnowstormFireExtinguishingRate =>
            IsAnySnowstormActive ? Settings.GetSnowstormEventSettings(ModuleState.SnowstormLevel).FireExtinguishingRate : 0f;

        /// <summary>
        /// Game time is restored after this, so the first Update takes the temperature of the
        /// current day and period at once.
        /// </summary>
        public static void Init(WorldTemperatureSettings settings)
        {
            Settings = settings;
            ModuleState.LastDay = -1;
            ModuleState.SnowstormLevel = 0;
            ModuleState.SnowstormSuppressed = false;
        }

        public static void Update()
        {
            var day = DayNightCycleController.CurrentDay;
            var period = DayNightCycleController.GetCurrentDayPeriod();
            // On the first Update after Init the temperature jumps straight to the target instead
            // of easing from a stale value. The comparison below then sees a new slot, so the ease
            // step has nothing left to move.
            if (ModuleState.LastDay < 0)
                ModuleState.ScheduledTemperature = GetScheduledTemperature(day, period);

            // A change of day or period lifts a suppression set by DeactivateSnowstorm, which lets
            // the schedule start a storm again.
            if (day != ModuleState.LastDay || period != ModuleState.LastDayPeriod)
            {
                ModuleState.LastDay = day;
                ModuleState.LastDayPeriod = period;
                ModuleState.SnowstormSuppressed = false;
            }

            // MoveTowards never overshoots. From -10 toward -20 at 0.1 degrees per second, 0.5 s
            // of game time gives -10.05.
            ModuleState.ScheduledTemperature = Mathf.MoveTowards(ModuleState.ScheduledTemperature,
                GetScheduledTemperature(day, period), Settings.TemperatureChangeSpeed * GameTimeController.DeltaTime);

            var level = ModuleState.SnowstormSuppressed ? 0 : Settings.GetSnowstormLevel(day, period);
            // Events fire only when the level changes. A stormy period raises one activation, and
            // a step from level 1 to level 2 raises another with 2.
            if (level == ModuleState.SnowstormLevel) return;

            ModuleState.SnowstormLevel = level;
            if (level > 0)
                OnSnowstormActivated.Invoke(level);
            else
                OnSnowstormDeactivated.Invoke();
        }

        public static void Deinit()
        {
            _target = null;
            OnSnowstormActivated.Clear();
            OnSnowstormDeactivated.Clear();
        }

        public static void SetTargetTransform(Transform target)
        {
            _target = target;
        }

        public static void DeactivateSnowstorm()
        {
            ModuleState.SnowstormSuppressed = true;
            // Suppression is set even when no storm is running, so a storm the schedule would
            // start later in the same period stays off.
            if (ModuleState.SnowstormLevel == 0) return;

            ModuleState.SnowstormLevel = 0;
            OnSnowstormDeactivated.Invoke();
        }

        private static float GetScheduledTemperature(int day, DayPeriod period)
        {
            return Settings.GetBaselineTemperature(period) + Settings.GetLowestTemperatureForDayAndPeriod(day, period);
        }

        private static float GetZoneWarmth()
        {
            // With no target there is no zone warmth.
            if (_target == null) return 0f;

            var warmth = 0f;
            // Zone warmth does not add up: zones of +3 and +5 both in range give +5. A zone whose
            // range equals the distance counts.
            foreach (var zone in TemperatureZone.ActiveZones)
            {
                if (Vector3.Distance(zone.transform.position, _target.position) <= zone.Range)
                    warmth = Mathf.Max(warmth, zone.TemperatureIncrease);
            }
            return warmth;
        }
    }
}
