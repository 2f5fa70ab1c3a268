/*
 * Links sleeping spot views and the sleeping interface to SleepingSpotsController. It tracks each
 * SleepingSpotView by transform, turns views on when spots are built or repaired, and owns the
 * single SleepingTimeView. The controller's interaction handler opens the interface, and it closes
 * again after the player picks Sleep or Cancel. The SLEEPING_VIEW input region is pushed while it
 * is open.
 */
using System;
using System.Collections.Generic;
using MIVEREX.Interactables;
using MIVEREX.Sound;
using UnityEngine;

namespace MIVEREX.DayNightCycle.SleepingSpots {
    public static class SleepingSpotsViewController {
        /// <summary>
        /// Starts with every scene view, including inactive ones; built spots are added as they are
        /// placed.
        /// </summary>
        private static readonly Dictionary<Transform, SleepingSpotView> _sleepingSpotViews = new(8);
        private static SleepingTimeView _sleepingTimeView;

        public static void Init() {
            _sleepingSpotViews.Clear();
            var foundSleepingSpots = UnityEngine.Object.FindObjectsByType<SleepingSpotView>(FindObjectsInactive.Include,
                FindObjectsSortMode.None);
            foreach (var foundSleepingSpot in foundSleepingSpots) _sleepingSpotViews.Add(foundSleepingSpot.transform, foundSleepingSpot);

            SleepingSpotsController.OnNewSleepingSpotBuilt.AddListener(OnNewSleepingSpotBuilt);
            SleepingSpotsController.OnSleepingSpotRepaired.AddListener(OnSleepingSpotActivated);
            SleepingSpotsController.OnSleepingSpotDeactivated.AddListener(OnSleepingSpotDeactivated);
            InteractablesController.OnObjectSelected.AddListener(OnInteractableSelected);
            InteractablesController.OnObjectDeselected.AddListener(OnInteractableDeselected);

            // The true argument also finds the view while its object is inactive.
            _sleepingTimeView = UnityEngine.Object.FindObjectOfType<SleepingTimeView>(true);
            _sleepingTimeView.Init(OnCancelSleep, OnSleep, SleepingSpotsBaseSettings.Settings.MaxSleepHours);
            _sleepingTimeView.Hide();
        }

        public static void OpenSleepingInterface() {
            _sleepingTimeView.Show();
            Input.PushRegion(Input.InputRegion.SLEEPING_VIEW);
        }

        public static void CloseSleepingInterface() {
            _sleepingTimeView.Hide();
            Input.RemoveRegion(Input.InputRegion.SLEEPING_VIEW);
        }

        public static void UpdateNeedChanges(float energyChange, float healthChange, float hungerChange,
            float temperatureChange) {
            _sleepingTimeView.UpdateNeedChanges(energyChange, healthChange, hungerChange, temperatureChange);
        }

        private static void OnCancelSleep() {
            SleepingSpotsController.CancelPlayerSleep();
            CloseSleepingInterface();
        }

        /// <summary>
        /// PerformSleep pushes the SLEEPING region before returning, so input stays blocked after
        /// SLEEPING_VIEW is removed here.
        /// </summary>
        private static void OnSleep(int hours) {
            SleepingSpotsController.PerformSleep(hours);
            CloseSleepingInterface();
        }

        public static void Deinit() {
            _sleepingTimeView.Deinit();
        }

        private static void OnNewSleepingSpotBuilt(SleepingSpotView view) {
            // Uses TryAdd because a pooled view reused for a new spot may already be keyed by its
            // transform.
            _sleepingSpotViews.TryAdd(view.transform, view);
            view.SetActive(true);
            SoundController.PlayOneTimeSound(SoundDatabase.TentPlaceSettings, view.transform.position);
        }

        private static void OnSleepingSpotActivated(Transform transform, SleepingSpotState state) {
            // The indexer throws for a transform not tracked here. Repaired spots are always scene
            // spots, which Init has already added.
            _sleepingSpotViews[transform].SetActive(true);
        }

        private static void OnSleepingSpotDeactivated(Transform transform, SleepingSpotState state) {
            _sleepingSpotViews[transform].SetActive(false);
        }

        private static void OnInteractableSelected(InteractableObject interactable) {
        }

        private static void OnInteractableDeselected(InteractableObject interactable) {
        }
    }
}
