/*
 * Drives a quick-access bar whose slots mirror chosen main storage slots and let the player use
 * their items by click or hotkey. Each bar position maps to a storage index through the list given
 * to Init. With indices [4, 7, 9], for example, the third hotkey acts on storage slot 9. Refresh
 * redraws each mapped slot and runs whenever the inventory state changes. Using a slot consumes
 * consumables and building items, or swaps an equippable item with whatever occupies its matching
 * equipment slot.
 */
using System.Collections.Generic;
using MIVEREX.Game;
using MIVEREX.Items;
using UnityEngine;

namespace MIVEREX.Inventory
{
    public class QuickAccessView : MonoBehaviour
    {
        [SerializeField] private ItemsGridView itemSlots;

        private IReadOnlyList<int> _quickAccessSlotIndices;

        public void Init(IReadOnlyList<int> quickAccessSlotIndices)
        {
            _quickAccessSlotIndices = quickAccessSlotIndices;
            // Only the pointer-down callback is given to the grid; the other callbacks are null.
            itemSlots.Init(null, null, null, OnPointerDown, null);
            InventoryController.OnInventoryStateChanged.AddVoidListener(Refresh);
            Refresh();

            Input.RegisterRegionHandler(Input.InputRegion.Playing, new InputRegionHandler{ HandleInput = HandleMainInput });
        }

        private void HandleMainInput(ControlSchemeMain.DefaultActions actions)
        {
            if (actions.QuickAccess1.WasPressedThisFrame())
            {
                // The three hotkeys map to bar positions 0 to 2, so the index list needs at least
                // three entries. The view argument is null because OnPointerDown does not read it.
                OnPointerDown(null, 0);
            }
            if (actions.QuickAccess2.WasPressedThisFrame())
            {
                OnPointerDown(null, 1);
            }
            if (actions.QuickAccess3.WasPressedThisFrame())
            {
                OnPointerDown(null, 2);
            }
        }

        private void Refresh()
        {
            IReadOnlyList<IReadOnlyItem> mainStorage = InventoryController.MainStorageSlotStates;
            for (int i = 0; i < _quickAccessSlotIndices.Count; i++)
            {
                // Bar position i shows the storage slot at the i-th configured index, with its
                // stack count and whether a perk exists for the item.
                IReadOnlyItem itemSlot = mainStorage[_quickAccessSlotIndices[i]];
                if (itemSlot.Item.HasValue)
                {
                    itemSlots.SetSlotItem(i, itemSlot.Item.Value, itemSlot.ContainedItemCount, Perks.PerksController.HasPerkForItem(itemSlot.Item.Value.Definition));
                }
                else
                {
                    itemSlots.ClearSlot(i);
                }
            }
        }

        private void OnPointerDown(ItemsGridView itemsView, int quickAccessSlotIndex)
        {
            int actualStorageIndex = _quickAccessSlotIndices[quickAccessSlotIndex];
            IReadOnlyItem itemState = InventoryController.MainStorageSlotStates[actualStorageIndex];
            if (!itemState.Item.HasValue)
            {
                return;
            }
            ItemDefinition itemDefinition = itemState.Item.Value.Definition;
            ItemSettings itemSettings = ItemDatabase.GetItemSettings(itemDefinition);
            // Branches are tested in order, so a consumable is never treated as a building item or
            // as equipment. Items that match none of the three branches do nothing.
            if (ItemsController.IsConsumable(itemDefinition))
            {
                // Consume it
                InventoryController.ConsumeItemInStorageSlot(actualStorageIndex);
                Refresh();
                Sound.SoundController.PlayOneTimeSound2D(Sound.SoundDatabase.ButtonClickSettings);
                // Non-ingredient consumables count as food. An ingredient picks the consume or the
                // use sound from its IsFood setting.
                bool isAFood = true;
                if (itemDefinition.ItemType == ItemType.Ingredient)
                {
                    if (!Items.Ingredients.IngredientDatabase.GetIngredientSettings(itemDefinition).IsFood)
                    {
                        isAFood = false;
                    }
                }
                Sound.SoundController.PlayOneTimeSound2D(isAFood ? Sound.SoundDatabase.ConsumeItemSettings : Sound.SoundDatabase.UseItemSettings);
            }
            else if (ItemsController.IsBuildingItem(itemDefinition))
            {
                InventoryController.ConsumeItemInStorageSlot(actualStorageIndex);
                Refresh();
                Sound.SoundController.PlayOneTimeSound2D(Sound.SoundDatabase.ButtonClickSettings);
            } 
            else if (itemSettings.Equippable)
            {
                {
                    // Only the first equipment slot whose expected target matches is tried,
                    // because of the break below.
                    for (int equipmentSlot = 0; equipmentSlot < InventoryController.EquipmentSlotStates.Count; ++equipmentSlot)
                    {
                        if (itemSettings.TargetEquipmentSlot == InventoryController.EquipmentSlotStates[equipmentSlot].ExpectedTargetSlot)
                        {
                            // Found a valid slot - try to equip it
                            bool previouslyHadEquipment = InventoryController.TryGetEquippedItemInSlot(equipmentSlot, out Item previousItem);
                            // First unequip what we might already had (by placing it in our storage), in case we would otherwise damage our existing item (the one being replaced) with the durability cost from the new item (because the 'TryEquipItem' might fail if we don't have enough durability on the new item, but it would still cost it durability).
                            if (previouslyHadEquipment)
                            {
                                InventoryController.UnequipItem(equipmentSlot);
                            }
                            // The item is read from storage again rather than reusing itemState,
                            // since the unequip above may have changed the inventory.
                            if (InventoryController.TryEquipItem(InventoryController.MainStorageSlotStates[actualStorageIndex].Item.Value))
                            {
                                // On success, remove the equipped item from our storage...
                                InventoryController.RemoveItemFromStorageSlot(actualStorageIndex, 1);
                                // ...and put our previously equipped item where the newly equipped item was
                                if (previouslyHadEquipment)
                                {
                                    // Putting the old item into the slot the new one came from
                                    // keeps the swap in the same place on the bar.
                                    InventoryController.TryPutItemIntoStorageSlot(previousItem, 1, actualStorageIndex);
                                }
                            }
                            Refresh();
                            break;
                        }
                    }
                    // The click sound plays whether or not a matching slot was found and whether
                    // or not the equip succeeded.
                    Sound.SoundController.PlayOneTimeSound2D(Sound.SoundDatabase.ButtonClickSettings);
                }
            }
        }
    }
}
