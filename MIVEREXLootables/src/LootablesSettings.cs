/*
 * Holds serialized lootable tuning edited in the Unity inspector: interaction range, duration and
 * animation, default container capacity, hold-to-take-all timing, a respawn duration range and a
 * pool reference. Text settings are stored as localization keys. Their matching properties call
 * LocalizationController on every read, so no translated text is cached here.
 */
using System;
using ALVETRO;
using MIVEREX.Localization;
using UnityEngine;

namespace MIVEREX.Lootables
{
    [Serializable]
    public class LootablesSettings
    {
        [SerializeField]
        [LocalizationKeyReference]
        private string interactionNameToDisplayKey;
        public float InteractionDistance => interactionDistance;
        [SerializeField]
        private float interactionDistance;
        public bool PauseTimeOnOpenView => pauseTimeOnOpenView;
        /// <summary>
        /// Defaults to true when the settings are first created.
        /// </summary>
        [SerializeField]
        private bool pauseTimeOnOpenView = true;
        public float InteractionDuration => interactionDuration;
        [SerializeField]
        private float interactionDuration;
        public AnimationClip InteractionAnimation => interactionAnimation;
        [SerializeField]
        private AnimationClip interactionAnimation;
        public int DefaultContainerItemCapacity => defaultContainerItemCapacity;
        [SerializeField]
        private int defaultContainerItemCapacity;
        /// <summary>
        /// Press point and duration are raw floats, and nothing here checks their range or order.
        /// </summary>
        public float HoldToTakeAllPressPoint => holdToTakeAllPressPoint;
        [SerializeField]
        private float holdToTakeAllPressPoint;
        public float HoldToTakeAllDuration => holdToTakeAllDuration;
        [SerializeField]
        private float holdToTakeAllDuration;
        public MinMaxRange LootableRespawnDuration => lootableRespawnDuration;
        /// <summary>
        /// Defaults to a range of 3 to 5.
        /// </summary>
        [SerializeField]
        private MinMaxRange lootableRespawnDuration = new(3, 5);
        [SerializeField]
        [LocalizationKeyReference]
        private string contextIfEmptyKey;
        [SerializeField]
        [LocalizationKeyReference]
        private string  interactionNameToDisplayIfPersistentKey;
        [SerializeField]
        [LocalizationKeyReference]
        private string persistentContainerTitleKey;
        [SerializeField]
        [LocalizationKeyReference]
        private string playerInventoryTitleKey;

        public string ContextIfEmpty => LocalizationController.GetLocalizedString(contextIfEmptyKey);
        public string InteractionNameToDisplay => LocalizationController.GetLocalizedString(interactionNameToDisplayKey);
        public string InteractionNameToDisplayIfPersistent => LocalizationController.GetLocalizedString(interactionNameToDisplayIfPersistentKey);
        public string PersistentContainerTitle => LocalizationController.GetLocalizedString(persistentContainerTitleKey);
        /// <summary>
        /// Returns localized text looked up by playerInventoryTitleKey.
        /// </summary>
        public string PlayerBodyTitleKey => LocalizationController.GetLocalizedString(playerInventoryTitleKey);

#pragma warning disable CS0649
        /// <summary>
        /// Groups the pool reference under a Debug header in the inspector.
        /// </summary>
        [Header("Debug")]
        [SerializeField]
        private LootableItemsPool lootablePool;
        public LootableItemsPool LootablePool => lootablePool;
#pragma warning restore
    }
}
