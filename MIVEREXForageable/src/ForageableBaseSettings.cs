/*
 * Holds the forageables module's configuration. Each ForageableSettings entry covers one
 * ForageableType with its drop, energy, timing, day-period and text data. ForageablesSettings
 * groups those entries together with the shared animation and debug values, and the
 * ForageableBaseSettings asset serves that group. Lookups by type scan the entries in order and
 * return the first match, so each type should have only one entry.
 */
using ALVETRO;
using MIVEREX.DayNightCycle;
using MIVEREX.Items;
using UnityEngine;
using MIVEREX.Localization;

namespace MIVEREX.Forageable
{
    /// <summary>
    /// Per-type values, which the controller reads again on each interaction and each respawn check
    /// instead of keeping a copy.
    /// </summary>
    [System.Serializable]
    public class ForageableSettings
    {    
        [SerializeField] private ForageableType type = default;

        [SerializeField] private ItemDefinition dropType = default;
        
        /// <summary>
        /// Number of separate drop calls made when the forageable is gathered, each call dropping
        /// one item; zero or less drops nothing.
        /// </summary>
        [SerializeField] private int dropCount = default;

        /// <summary>
        /// Serves both as the least energy an interaction needs and as the cost reported back when
        /// the interaction succeeds.
        /// </summary>
        [SerializeField] private float energyCost = default;

        /// <summary>
        /// A forageable of this type can be interacted with, and can respawn, only while the
        /// current day period is in this array.
        /// </summary>
        [SerializeField] private DayPeriod[] activeDayPeriods = default;

        [SerializeField] private float interactionDuration = default;

        /// <summary>
        /// Range the wait before respawning is drawn from after each gathering; by default it lies
        /// between 180 and 210.
        /// </summary>
        [SerializeField] private MinMaxRange respawnInterval = new MinMaxRange(180f, 210f);

        // LOCALIZATION
        // NOTIFICATIONS
        [SerializeField, LocalizationKeyReference] private string notEnoughEnergyMessageKey = default;
        // UI
        [SerializeField, LocalizationKeyReference] private string interactionNameToDisplayKey = default;


        public ForageableType Type => type;
        public ItemDefinition DropItemDefiniton => dropType;
        public int DropCount => dropCount;
        public float EnergyCost => energyCost;
        public System.Collections.Generic.ICollection<DayPeriod> ActiveDayPeriods => activeDayPeriods;
        public float InteractionDuration => interactionDuration;
        public MinMaxRange RespawnInterval => respawnInterval;
        /// <summary>
        /// Both texts are looked up through LocalizationController on every read, so they follow
        /// the current language.
        /// </summary>
        public string NotEnoughEnergyMessage => LocalizationController.GetLocalizedString(notEnoughEnergyMessageKey);
        public string InteractionNameToDisplay => LocalizationController.GetLocalizedString(interactionNameToDisplayKey);
    }

    [System.Serializable]
    public class ForageablesSettings
    {
        [SerializeField] private ForageableSettings[] forageablesSettings = default;

        [SerializeField] private float dayNightStateChangeAnimationDurationInSeconds = default;

        [SerializeField] private AnimationClip interactionAnimation;

        [Header("DEBUG")]
        [SerializeField] private bool drawGizmos = default;


        public bool DrawGizmos => drawGizmos;

        public System.Collections.Generic.IReadOnlyList<ForageableSettings> ForageableSettings => forageablesSettings;

        public float DayNightStateChangeAnimationDurationInSeconds => dayNightStateChangeAnimationDurationInSeconds;
        public AnimationClip InteractionAnimation => interactionAnimation;

        /// <summary>
        /// Linear scan that returns the first entry whose Type matches, or null when no entry does.
        /// </summary>
        public ForageableSettings GetSettingsForType(ForageableType type)
        {
            foreach(ForageableSettings settings in forageablesSettings)
            {
                if(settings.Type == type)
                {
                    return settings;
                }
            }
            return null;
        }

        /// <summary>
        /// Same scan as GetSettingsForType, but returns the localized display name, or null for a
        /// type with no entry.
        /// </summary>
        public string GetInteractionName(ForageableType type)
        {
            foreach(ForageableSettings settings in forageablesSettings)
            {
                if(settings.Type == type)
                {
                    return settings.InteractionNameToDisplay;
                }
            }
            return null;
        }
    }

    [CreateAssetMenu(menuName = "Modules/Forageables/Settings")]
    public class ForageableBaseSettings : BaseSettings<ForageableBaseSettings, ForageablesSettings>
    {
    }
}
