/*
 * Finds every streak counter view in the scene, inactive ones too, and sets each to
 * SurvivedStreakController's count at Init, after each counted day, and after a reset.
 */
using System.Collections.Generic;
using UnityEngine;

namespace MIVEREX.SurvivedStreak
{
    /// <summary>
    /// Keeps the HUD streak counters current. Reinitialize runs when the death screen hides: the
    /// run starts over.
    /// </summary>
    public static class SurvivedStreakViewController
    {
        private static readonly List<SurvivedStreakView> _views = new List<SurvivedStreakView>();

        public static void Init()
        {
            _views.Clear();
            _views.AddRange(Object.FindObjectsByType<SurvivedStreakView>(FindObjectsInactive.Include, FindObjectsSortMode.None));
            Refresh();
            SurvivedStreakController.OnSurvivalStreak.AddListener(_ => Refresh());
        }

        public static void Reinitialize()
        {
            // Resetting before Refresh makes the views show 0, not the finished run.
            SurvivedStreakController.ResetStreak();
            Refresh();
        }

        private static void Refresh()
        {
            foreach (var view in _views)
            {
                // Skips views destroyed since Init, since Unity's null check is true for destroyed
                // objects.
                if (view != null) view.SetDays(SurvivedStreakController.DaysSurvivedInARow);
            }
        }
    }
}
