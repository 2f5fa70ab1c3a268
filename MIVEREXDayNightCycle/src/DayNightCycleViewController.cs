using UnityEngine;

namespace MIVEREX.DayNightCycle
{
    /// <summary>
    /// Drives the HUD clock. Without a clock in the scene, and before Init, the calls do nothing.
    /// </summary>
    public static class DayNightCycleViewController
    {
        private static DayNightCycleView _view;

        public static void Init()
        {
            _view = Object.FindAnyObjectByType<DayNightCycleView>(FindObjectsInactive.Include);
            if (_view == null) return;
            _view.HideSleepIndicator();
            Update();
        }

        public static void Update()
        {
            if (_view == null) return;
            var fraction = DayNightCycleController.GetFractionOfCurrentDay();
            var hours = (DayNightCycleController.Settings.ClockHourAtDayStart + fraction * 24f) % 24f;
            var hour = Mathf.FloorToInt(hours);
            _view.SetTime(hour, Mathf.FloorToInt((hours - hour) * 60f), fraction);
        }

        public static void Deinit()
        {
            _view = null;
        }

        /// <summary>
        /// Marks the part of the day that the given hours of sleep would skip, from now on.
        /// </summary>
        public static void ShowSleepIndicator(int hours)
        {
            if (_view == null) return;
            _view.ShowSleepIndicator(DayNightCycleController.GetFractionOfCurrentDay(), hours / 24f);
        }

        public static void HideSleepIndicator()
        {
            if (_view == null) return;
            _view.HideSleepIndicator();
        }
    }
}
