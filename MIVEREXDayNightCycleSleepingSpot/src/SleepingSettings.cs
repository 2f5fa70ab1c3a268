/*
 * Holds the inspector-set configuration for sleeping spots and the runtime record kept for each
 * spot. SleepingSettings keeps private serialized fields and exposes each one through a read-only
 * property. SleepingSpotsBaseSettings turns that payload into a creatable asset through the
 * generic BaseSettings base. SleepingSpotState is a mutable set of flags plus an item definition,
 * and Reset clears it so the same object can be reused for another spot.
 */
using System;
using System.Collections.Generic;
using ALVETRO;
using MIVEREX.Items;
using MIVEREX.Localization;
using UnityEngine;

namespace MIVEREX.DayNightCycle.SleepingSpots {
    /// <summary>
    /// The four *ChangedOnSleep values are per hour slept. Keys are serialized; the text getters
    /// look the text up on every read.
    /// </summary>
    [Serializable]
    public class SleepingSettings {
        [SerializeField] private SleepingSpotView sleepingSpotPrefab;
        /// <summary>
        /// Defaults to 4; no lower bound is enforced here, so the value is handed out exactly as
        /// the asset sets it.
        /// </summary>
        [SerializeField] private int sleepingSpotPoolSize = 4;
        /// <summary>
        /// Starts as an empty list, so the getter never returns null on a fresh instance. It is
        /// exposed as IReadOnlyList, so callers cannot add or remove items through the property.
        /// </summary>
        [SerializeField] private List<ItemDefinition> itemsRequiredToActivateSleepingSpot = new List<ItemDefinition>();
        [SerializeField, LocalizationKeyReference] private string interactionNameToDisplayKey;
        [SerializeField] private float defaultInteractionDistance = 2f;
        [SerializeField, LocalizationKeyReference] private string activationFailureMessageKey;
        [SerializeField, LocalizationKeyReference] private string notEnoughEnergyFailureMessageKey;
        /// <summary>
        /// Fraction of the maximum energy at or below which the player may sleep.
        /// </summary>
        [SerializeField, Range(0f, 1f)] private float energyRequiredThreshold = 0.5f;
        /// <summary>
        /// All four deltas default to 0, so any one left unset leaves that stat unchanged; the sign
        /// of the value decides the direction of the change.
        /// </summary>
        [SerializeField] private float energyChangedOnSleep;
        [SerializeField] private float healthChangedOnSleep;
        [SerializeField] private float hungerChangedOnSleep;
        [SerializeField] private float temperatureChangedOnSleep;
        /// <summary>
        /// Defaults to 12 and, unlike the energy threshold, has no Range attribute, so the
        /// inspector accepts any int.
        /// </summary>
        [SerializeField] private int maxSleepHours = 12;
        [SerializeField] private bool pauseTimeOnOpenView = true;
        /// <summary>
        /// Unlike the other keys, these two are returned raw by SleepHourKey and SleepHoursKey
        /// rather than resolved, so the caller does the localization lookup.
        /// </summary>
        [SerializeField, LocalizationKeyReference] private string sleepHourKey;
        [SerializeField, LocalizationKeyReference] private string sleepHoursKey;

        public SleepingSpotView SleepingSpotPrefab => sleepingSpotPrefab;
        public int SleepingSpotPoolSize => sleepingSpotPoolSize;
        public IReadOnlyList<ItemDefinition> ItemsRequiredToActivateSleepingSpot => itemsRequiredToActivateSleepingSpot;
        public string InteractionNameToDisplay => LocalizationController.GetLocalizedString(interactionNameToDisplayKey);
        public float DefaultInteractionDistance => defaultInteractionDistance;
        public string ActivationFailureMessage => LocalizationController.GetLocalizedString(activationFailureMessageKey);
        public string NotEnoughEnergyFailureMessage => LocalizationController.GetLocalizedString(notEnoughEnergyFailureMessageKey);
        /// <summary>
        /// The 0 to 1 range is enforced only by the inspector attribute; the getter returns the
        /// stored value unchecked.
        /// </summary>
        public float EnergyRequiredThreshold => energyRequiredThreshold;
        public float EnergyChangedOnSleep => energyChangedOnSleep;
        public float HealthChangedOnSleep => healthChangedOnSleep;
        public float HungerChangedOnSleep => hungerChangedOnSleep;
        public float TemperatureChangedOnSleep => temperatureChangedOnSleep;
        public int MaxSleepHours => maxSleepHours;
        public bool PauseTimeOnOpenView => pauseTimeOnOpenView;
        public string SleepHourKey => sleepHourKey;
        public string SleepHoursKey => sleepHoursKey;
    }

    /// <summary>
    /// The settings class adds no members of its own; everything comes from BaseSettings with
    /// SleepingSettings as its payload, and the attribute adds a menu entry for creating the asset.
    /// </summary>
    [CreateAssetMenu(menuName = "Modules/DayNightCycle/Sleeping Spots Settings")]
    public class SleepingSpotsBaseSettings : BaseSettings<SleepingSpotsBaseSettings, SleepingSettings> {
    }

    /// <summary>
    /// Runtime state of one sleeping spot, scene-placed or built by the player.
    /// </summary>
    public class SleepingSpotState {
        /// <summary>
        /// The four flags are set independently; nothing in this class ties one to another.
        /// </summary>
        public bool IsActive { get; set; }
        public bool IsBuilt { get; set; }
        public bool IsActivated { get; set; }
        public bool IsPlaced { get; set; }
        public ItemDefinition ItemDefinition { get; set; }

        /// <summary>
        /// Puts every flag back to false and ItemDefinition back to its default value, matching a
        /// newly constructed instance.
        /// </summary>
        public void Reset() {
            IsActive = false;
            IsBuilt = false;
            IsActivated = false;
            IsPlaced = false;
            ItemDefinition = default;
        }
    }
}
