/*
 * Holds serialized inventory values: the storage slot count, the quick-access indices, the target
 * accepted by each equipment slot, sprites and hold-to-drop timings. InventorySettings is a
 * serializable block wrapped by the InventoryBaseSettings asset. It is handed to
 * InventoryController.Init, which sizes the slots and sets equipment targets from it.
 */
using System.Collections.Generic;
using MIVEREX.Items;
using UnityEngine;

namespace MIVEREX.Inventory
{
    [System.Serializable]
    public class InventorySettings
    {
        [SerializeField] private float inventoryVirtualCursorSpeed;
        [SerializeField] private int invenotorySlotCount;
        /// <summary>
        /// Indices into the storage slot array, tried in this order for tools and building items;
        /// each must lie within the slot count.
        /// </summary>
        [SerializeField] private List<int> quickAccessSlots;

        /// <summary>
        /// Read by position: InventoryController gives equipment slot i the target in entry i and
        /// reads six entries, so fewer than six fails on Init.
        /// </summary>
        [SerializeField] private ItemTargetSlot[] expectedItemTypesInEquipmentSlots;
        [SerializeField] private Sprite[] equipmentSlotBackgroundSprites;
        [SerializeField] private Sprite emptyEquipmentSlotSprite;
        [SerializeField] private Sprite filledEquipmentSlotSprite;
        [SerializeField] private Sprite warmthIconSprite;
        [SerializeField] private Sprite backpackSprite;

        [SerializeField] private float holdToDropDuration;
        [SerializeField] private float holdToDropDelay;
        [SerializeField] private EquipmentSlotRepresentationSprite[] defaultEquipmentSlotRepresentations;

        public Sprite WarmthIconSprite => warmthIconSprite;
        public int InventorySlotCount => invenotorySlotCount;
        public IReadOnlyList<ItemTargetSlot> ExpectedItemTypesInEquipmentSlots => expectedItemTypesInEquipmentSlots;
        public IReadOnlyList<int> QuickAccessSlotIndices => quickAccessSlots;
        public float PopupVirtualCursorSpeed => inventoryVirtualCursorSpeed;
        public Sprite EmptyEquipmentSlotSprite => emptyEquipmentSlotSprite;
        public Sprite FilledEquipmentSlotSprite => filledEquipmentSlotSprite;
        public Sprite BackpackSprite => backpackSprite;
        public float HoldToDropDelay => holdToDropDelay;
        public float HoldToDropDuration => holdToDropDuration;


        public Sprite GetSpriteForEquipmentSlot(ItemTargetSlot slot)
        {
            // The enum value is used as an array index, so this array is ordered by ItemTargetSlot
            // values; anything outside the array, including negative values, gives null.
            if (slot < 0 || (int)slot >= equipmentSlotBackgroundSprites.Length) return null;
            return equipmentSlotBackgroundSprites[(int)slot];
        }

        public Sprite GetDefaultEquipmentSlotRepresentation(ItemTargetSlot slot)
        {
            // Linear scan that returns the first matching entry's sprite, or null when no entry
            // names this slot.
            foreach (EquipmentSlotRepresentationSprite defaultRepresentationSprite in defaultEquipmentSlotRepresentations)
                if (defaultRepresentationSprite.targetSlot == slot) return defaultRepresentationSprite.sprite;
            return null;
        }
    }


    [CreateAssetMenu(menuName = "Modules/Inventory/Settings")]
    public class InventoryBaseSettings : ScriptableObject
    {
        [SerializeField] private InventorySettings inventorySettings;

        public InventorySettings InventorySettings => inventorySettings;
    }
}
