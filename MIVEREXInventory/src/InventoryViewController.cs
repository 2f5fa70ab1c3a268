/*
 * Keeps the HUD tool view, the quick-access bar and the inventory popup in step with the equipment
 * state held by InventoryController. Init finds the three views in the scene and draws the tool
 * that is already equipped. It then subscribes to the equip, unequip and break events. Finally it
 * replays every occupied equipment slot through the equip handler, so the views match state that
 * existed before the listeners were attached. Update must be called each frame after Init to keep
 * the tool durability bar current. In Creative mode Init returns before touching any view, so the
 * static fields stay unset.
 */
using MIVEREX.Game;
using MIVEREX.Items;
using System.Linq;
using UnityEngine;

namespace MIVEREX.Inventory
{
    public static class InventoryViewController
    {
        private static InventoryPopup _inventoryPopup;
        private static HUDToolView _hudToolView;
        private static QuickAccessView _quickAccessView;

        public static void Init()
        {
            if (GameContext.GameMode == GameMode.Creative)
            {
                return;
            }

            // Inactive objects are included so that a popup which starts hidden is still found.
            // The first result is used, so at least one InventoryPopup must exist in the scene.
            _inventoryPopup = Object.FindObjectsByType<InventoryPopup>(FindObjectsInactive.Include, FindObjectsSortMode.None)[0];
            _inventoryPopup.Init();

            _hudToolView = Object.FindFirstObjectByType<HUDToolView>();
            // The tool icon starts hidden and is shown below only when the tool slot already holds
            // an item.
            _hudToolView.SetVisible(false);

            // FirstOrDefault yields null when no equipment slot expects a tool, and the null check
            // guards against that.
            IReadOnlyItem toolItemState = InventoryController.EquipmentSlotStates.FirstOrDefault(slotState => slotState.ExpectedTargetSlot == ItemTargetSlot.Tool);
            if (toolItemState != null && toolItemState.Item.HasValue)
            {
                ItemSettings itemSettings = ItemDatabase.GetItemSettings(toolItemState.Item.Value.Definition);
                _hudToolView.SetIcon(itemSettings.Icon);
                _hudToolView.SetVisible(true);
            }

            _quickAccessView = Object.FindFirstObjectByType<QuickAccessView>();
            _quickAccessView.Init(InventoryController.Settings.QuickAccessSlotIndices);

            InventoryController.OnItemEquipped.AddListener(OnItemEquipped);
            InventoryController.OnItemUnequipped.AddListener(OnItemUnequipped);
            InventoryController.OnItemBroken.AddListener(OnItemBroken);

            // Refresh the equipment slot representations
            foreach (IReadOnlyItem slotState in InventoryController.EquipmentSlotStates)
            {
                if (slotState.Item.HasValue)
                {
                    // The tool slot is replayed too, which only sets the same icon again.
                    OnItemEquipped(slotState.Item.Value);
                }
            }
        }

        public static void Deinit()
        {
        }

        public static void Update()
        {
            // Durability is pushed only while a tool is shown. The fill is the item's current
            // durability divided by the MaxDurability from its settings.
            if (_hudToolView.IsVisible)
            {
                foreach (IReadOnlyItem slotState in InventoryController.EquipmentSlotStates)
                {
                    if (slotState.ExpectedTargetSlot == ItemTargetSlot.Tool)
                    {
                        if (slotState.Item.HasValue)
                        {
                            ItemSettings itemSettings = ItemDatabase.GetItemSettings(slotState.Item.Value.Definition);
                            _hudToolView.SetDurabilityFill(slotState.Item.Value.Durability / itemSettings.MaxDurability);
                        }
                    }
                }
            }
        }

        private static void OnItemEquipped(Item item)
        {
            ItemSettings itemSettings = ItemDatabase.GetItemSettings(item.Definition);
            // Tools go to the HUD. Other items change the popup's slot picture only when their
            // settings are clothes settings, and anything else is ignored.
            if (itemSettings.TargetEquipmentSlot == ItemTargetSlot.Tool)
            {
                _hudToolView.SetIcon(itemSettings.Icon);
                _hudToolView.SetVisible(true);
            }
            else if (itemSettings is Items.Clothes.ClothesSettings clothesSettings)
            {
                _inventoryPopup.SetEquipmentSlotRepresentation(itemSettings.TargetEquipmentSlot, clothesSettings.EquipmentSlotRepresentation);
            }
        }

        private static void OnItemUnequipped(Item item)
        {
            ItemSettings itemSettings = ItemDatabase.GetItemSettings(item.Definition);
            // Every non-tool unequip resets its slot to the default representation from the
            // inventory settings, whether or not the item was clothes.
            if (itemSettings.TargetEquipmentSlot == ItemTargetSlot.Tool)
            {
                _hudToolView.SetVisible(false);
            }
            else
            {
                _inventoryPopup.SetEquipmentSlotRepresentation(itemSettings.TargetEquipmentSlot, InventoryController.Settings.GetDefaultEquipmentSlotRepresentation(itemSettings.TargetEquipmentSlot));
            }
        }

        private static void OnItemBroken(Item item)
        {
            Sound.SoundController.PlayOneTimeSound2D(Sound.SoundDatabase.DestroyToolSettings);
        }

        public static void RefreshPopup()
        {
            // The null-conditional makes this do nothing before Init, or in Creative mode, where
            // the popup is never looked up.
            _inventoryPopup?.Refresh();
        }
    }
}
