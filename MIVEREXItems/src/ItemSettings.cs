/*
 * Holds the serialized settings shared by every item type, while subclasses supply item-specific
 * values such as definition, damage, stack size and target slot. Inspector fields are exposed
 * through read-only properties. Display name and description are looked up through the
 * localization controller on every read, and a missing prefab falls back to the database
 * placeholder. Container drops check a fixed set of storage GUIDs before the dropping-blocked
 * flag.
 */
using System;
using System.Collections.Generic;
using ALVETRO;
using NaughtyAttributes;
using MIVEREX.Localization;
using UnityEngine;

namespace MIVEREX.Items
{
    [Serializable]
    public abstract class ItemSettings
    {
        protected const int MIN_ITEMS_IN_STACK = 1;
        protected const int MAX_ITEMS_IN_STACK = 1000;
        [SerializeField]
        protected string debugName;

        [SerializeField]
        [LocalizationKeyReference]
        private string displayNameKey;

        [SerializeField]
        [LocalizationKeyReference]
        private string descriptionKey;

        [SerializeField]
        protected Sprite icon;

        [SerializeField]
        protected GameObject itemPrefab;

        [SerializeField]
        protected int maxDurability;

        /// <summary>
        /// Starts as 180 to 210 until changed in the inspector.
        /// </summary>
        [SerializeField]
        private MinMaxRange respawnInterval = new MinMaxRange(180, 210);

        [SerializeField]
        private bool autoLoseDurability;

        [SerializeField]
        private bool persistsThroughDeath;

        [SerializeField]
        private bool droppingBlocked;

        [SerializeField]
        private bool blockingDisabled;

        /// <summary>
        /// Static, so all item settings share it; storages listed here accept drops even when
        /// droppingBlocked is set.
        /// </summary>
        private static HashSet<GUID> _dropUnlockedStorages = new()
        {
            new (5297216891577633983, -2193364175391496797),
            new (5472576610574047319, -8258938220262946175),
            new (4836582937015068492, 1594422358878746026),
            new (5166952150272767003, 3570790925018155448),
            new (5253862039040254023, -6189777589427950658),
            new (5736827821797179529, 1252473888725894791)
        };

        public abstract ItemDefinition Definition { get; }
        public abstract int Damage { get; }
        public abstract bool Equippable { get; }
        public abstract bool Consumable { get; }
        public abstract int StackSize { get; }
        public abstract ItemTargetSlot TargetEquipmentSlot { get; }

        public abstract void EDITOR_SetID(int id);
        public abstract void EDITOR_SetSubtype(int id);
        public Sprite Icon => icon;
        /// <summary>
        /// Unity's object truth test is false for both unassigned and destroyed prefabs, so the
        /// placeholder is returned in either case.
        /// </summary>
        public GameObject ItemPrefab => itemPrefab ? itemPrefab : ItemDatabase.ItemPrefabPlaceholder;
        public string DisplayName => LocalizationController.GetLocalizedString(displayNameKey);
        public string Description => LocalizationController.GetLocalizedString(descriptionKey);
        public string DebugName => debugName;
        public bool CanBlock => !blockingDisabled;
        /// <summary>
        /// Stored as an int but exposed as a float.
        /// </summary>
        public float MaxDurability => maxDurability;
        public bool AutoLoseDurability => autoLoseDurability;
        public virtual bool IsDiscoverable => true;
        public bool PersistsThroughDeath => persistsThroughDeath;
        public bool DroppingBlocked => droppingBlocked;
        public MinMaxRange RespawnInterval => respawnInterval;

        public Bounds GetBoundingBox()
        {
            if (itemPrefab != null)
            {
                // The first Renderer found on the prefab's root or its children is measured.
                Renderer renderer = itemPrefab.GetComponentInChildren<Renderer>();
                if (renderer != null) return renderer.bounds;
            }

            // The default Bounds has zero center and zero size, so a missing prefab or renderer
            // looks the same as a zero-size object.
            return default;
        }

        /// <summary>
        /// For example, with droppingBlocked true, a listed GUID returns true and any other GUID
        /// returns false.
        /// </summary>
        public bool CanDropToContainer(GUID reference)
        {
            if (_dropUnlockedStorages.Contains(reference)) return true;

            return !droppingBlocked;
        }
    }
}
