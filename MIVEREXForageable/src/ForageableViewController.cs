/*
 * Keeps forageable views visually in step with ForageableController. It hides a view when it is
 * gathered and scales it back in when it respawns. It also hides or shows active views as day
 * periods change. Init expects ForageableController to be initialised already, since it reads that
 * controller's settings and both state maps.
 */
using ALVETRO;
using ALVETRO.Pooling;
using MIVEREX.CameraSystem;
using MIVEREX.DayNightCycle;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace MIVEREX.Forageable {
    public static class ForageableViewController {
        /// <summary>
        /// Holds every view found in the scene, keyed by transform, whatever its foraged state.
        /// </summary>
        private static Dictionary<Transform, ForageableView> activeForageableViews = new Dictionary<Transform, ForageableView>(128);

        public static void Init() {
            ReinitializeViews();

            ForageableController.OnInteractionPerformed.AddListener(OnInteractionPerformed);
            ForageableController.OnForageableRespawned.AddListener(OnForageableRespawned);

            DayNightCycleController.OnDayPeriodStarted.AddListener(RefreshForageablesForCurrentDayPeriod);

            RefreshForageablesForCurrentDayPeriod(DayNightCycleController.GetCurrentDayPeriod());

            // States restored as foraged from a save are hidden at once, without animation.
            foreach ((Transform transform, _) in ForageableController.InactiveForageable) {
                activeForageableViews[transform].SetState(true, 1f);
            }
        }

        private static void OnForageableRespawned(Transform transform, ForageableState state) {
            // Scales the respawned view's objects back to full size over 1.
            state.View.SetState(false, 1f, true);
        }

        public static void Deinit() {
        }

        /// <summary>
        /// Clears the map and makes every view visible at full scale before any state is applied.
        /// </summary>
        public static void ReinitializeViews() {
            ForageableView[] forageableViews = GameObject.FindObjectsByType<ForageableView>(FindObjectsInactive.Include, FindObjectsSortMode.None);

            activeForageableViews.Clear();

            foreach (ForageableView view in forageableViews) {
                activeForageableViews.Add(view.transform, view);

                view.SetState(false, 1f, false);
            }
        }

        /// <summary>
        /// Used for visually updating a forageable upon interaction.
        /// </summary>
        /// <param name="transform">Interactable</param>
        /// <param name="s">Forageable state</param>
        public static void OnInteractionPerformed(Transform transform, ForageableState s) {
            // Hides the gathered view's objects at once, without animation.
            activeForageableViews[transform].SetState(true);
        }

        /// <summary>
        /// Only active states are refreshed. Views of types not allowed in the new period scale to
        /// 0, and allowed ones scale back to 1, over the configured duration.
        /// </summary>
        private static void RefreshForageablesForCurrentDayPeriod(DayPeriod dayPeriod) {
            foreach ((var transform, var forageableState) in ForageableController.ActiveForageable) {
                ForageablesSettings forageableSettings = ForageableController.Settings;
                ForageableSettings currentForageableSettings = forageableSettings.GetSettingsForType(forageableState.Type);
                activeForageableViews[transform].SetState(!currentForageableSettings.ActiveDayPeriods.Contains(dayPeriod), forageableSettings.DayNightStateChangeAnimationDurationInSeconds, true);
            }
        }
    }
}
