/*
 * Keeps a single lootable dead body for the player across deaths and saves. On death it gathers
 * the items that don't persist, halves them, places the body at the player with what remains and
 * records position and contents in save data. Looting updates that record, and emptying the body
 * removes it. Init restores a saved body or hides it; Preinit registers how _saveData is written.
 * The dead-body point of interest is shown or hidden along with the body.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ALVETRO;
using MIVEREX.Inventory;
using MIVEREX.Items;
using MIVEREX.Lootables;
using MIVEREX.Player;
using MIVEREX.Regions;
using MIVEREX.SaveLoading;
using UnityEngine;

namespace Modules.Player
{
    public static class PlayerDeathLootController
    {
        /// <summary>
        /// The single scene body view reused for every death, so at most one body exists at a time.
        /// </summary>
        private static PlayerDeadBodyView _bodyObject;
        /// <summary>
        /// Non-null only while the body is registered as a lootable.
        /// </summary>
        private static LootableState _bodyLootableState;
        private static PlayerDeathLootControllerSaveData _saveData;

        public static void Preinit()
        {
            // PerformSave returns the live _saveData object, so whatever it holds at save time is
            // written.
            SaveLoadingController.RegisterModule(typeof(PlayerDeathLootController), new SaveLoadingModule
            {
                SaveDataType = typeof(PlayerDeathLootControllerSaveData),
                PerformSave = () => _saveData
            });
        }
        
        public static void Init()
        {
            _bodyLootableState = null;
            // The true argument lets the search find the body even while it is deactivated.
            _bodyObject = UnityEngine.Object.FindObjectOfType<PlayerDeadBodyView>(true);
            
            // A body is restored only when save data exists and lists at least one item, and its
            // container is sized to exactly those items.
            if (SaveLoadingController
                    .TryDeserializeAndGetModuleSaveData(typeof(PlayerDeathLootController), out _saveData)
                && _saveData.itemsInBody.Count > 0)
            {
                _bodyObject.gameObject.SetActive(true);
                _bodyObject.transform.position = _saveData.bodyPosition;
                
                LootableController.AddLootableArgs addLootableArgs = new LootableController.AddLootableArgs
                {
                    transform = _bodyObject.transform,
                    active = true,
                    type = LootableType.DeadBody,
                    id = default,
                    supportsStorage = false,
                    containerSize = _saveData.itemsInBody.Count,
                    items = _saveData.itemsInBody
                };
                _bodyLootableState = LootableController.AddNewLootable(in addLootableArgs);

                _bodyLootableState.IsPlayerBody = true;
                
                PointOfInterestController.UpdatePointOfInterestState(
                    BaseSettings<PlayerBaseSettings, PlayerSettings>.Settings.DeadBodyPOI,
                    state =>
                    {
                        state.visibility = PointOfInterestVisibility.WhenExplored;
                        state.worldPosition = _bodyObject.transform.position;
                    });
            }
            else
            {
                _bodyObject.gameObject.SetActive(false);
                // Fresh data starts with an empty item list, which later death handling writes
                // into.
                _saveData = new PlayerDeathLootControllerSaveData();

                PointOfInterestController.UpdatePointOfInterestState(
                    BaseSettings<PlayerBaseSettings, PlayerSettings>.Settings.DeadBodyPOI,
                    state =>
                    {
                        state.visibility = PointOfInterestVisibility.Hidden;
                    });
            }
            
            LootableController.OnLootableStateChanged.AddListener(OnLootableStateChanged);
            PlayerController.OnPlayerDied.AddVoidListener(OnPlayerDied);
        }

        private static bool ShouldIncludeInDeadBody(in ItemDefinition item)
        {
            // Items whose settings mark them as persisting through death stay with the player and
            // never go into the body.
            return ItemDatabase.GetItemSettings(item).PersistsThroughDeath is false;
        }

        private static void OnPlayerDied()
        {
            // Any earlier body is unregistered first, so its remaining items are dropped and
            // replaced by this death's items.
            if (!(_bodyLootableState is null))
            {
                LootableController.RemoveLootContainer(_bodyObject.transform);
                _bodyLootableState = null;
            }
            
            List<ItemStateStack> itemStacksToSave = new List<ItemStateStack>();
            foreach (IReadOnlyItem equipmentState in InventoryController.EquipmentSlotStates)
            {
                if (equipmentState.Item != null && ShouldIncludeInDeadBody(equipmentState.Item.Value.Definition))
                {
                    // Each stack is rebuilt from its definition and durability with the slot's
                    // count; equipment slots are read before main storage.
                    itemStacksToSave.Add(new ItemStateStack(
                        new Item(equipmentState.Item.Value.Definition,
                            equipmentState.Item.Value.Durability), equipmentState.ContainedItemCount));
                }
            }
            foreach (IReadOnlyItem mainStorageState in InventoryController.MainStorageSlotStates)
            {
                if (mainStorageState.Item != null && ShouldIncludeInDeadBody(mainStorageState.Item.Value.Definition))
                {
                    itemStacksToSave.Add(new ItemStateStack(
                        new Item(mainStorageState.Item.Value.Definition,
                            mainStorageState.Item.Value.Durability), mainStorageState.ContainedItemCount));
                }
            }
            
            if (itemStacksToSave.Count > 0)
            {
                List<ItemStateStack> singleItemsStacks = new List<ItemStateStack>();
                // Walks backwards so RemoveAt does not shift entries not yet visited. Stacks of
                // more than one are halved by integer division (5 → 2, 3 → 1, 2 → 1); single items
                // are pulled out for the draw below.
                for (int i = itemStacksToSave.Count - 1; i >= 0; --i)
                {
                    if (itemStacksToSave[i].count == 1)
                    {
                        singleItemsStacks.Add(itemStacksToSave[i]);
                        itemStacksToSave.RemoveAt(i);
                    }
                    else
                    {
                        // The element is copied out, changed and stored back, so the list holds
                        // the halved count.
                        ItemStateStack stack = itemStacksToSave[i];
                        stack.count /= 2;
                        itemStacksToSave[i] = stack;
                    }
                }

                // After the shuffle, the first Count/2 singles are kept, rounded down: 5 singles
                // keep 2, and a lone single is lost. Stacks of 5, 1, 1, 1 end as one stack of 2
                // plus one random single.
                singleItemsStacks.Shuffle();
                for (int i = 0; i < singleItemsStacks.Count / 2; ++i)
                {
                    itemStacksToSave.Add(singleItemsStacks[i]);
                }
            }

            // The body is placed only when something is left after the halving.
            if (itemStacksToSave.Count > 0)
            {

                // The body appears where the player died, and the marker is moved to the same
                // spot.
                _bodyObject.transform.position = PlayerController.PlayerTransform.position;
                _bodyObject.gameObject.SetActive(true);
                
                PointOfInterestController.UpdatePointOfInterestState(
                    BaseSettings<PlayerBaseSettings, PlayerSettings>.Settings.DeadBodyPOI,
                    state =>
                    {
                        state.visibility = PointOfInterestVisibility.WhenExplored;
                        state.worldPosition = _bodyObject.transform.position;
                    });
                
                // A restored body is sized to its items, but a new body uses the default container
                // capacity.
                LootableController.AddLootableArgs addLootableArgs = new LootableController.AddLootableArgs
                {
                    transform = _bodyObject.transform,
                    active = true,
                    type = LootableType.DeadBody,
                    id = default,
                    supportsStorage = false,
                    containerSize = BaseSettings<LootableBaseSettings, LootablesSettings>.Settings.DefaultContainerItemCapacity,
                    items = itemStacksToSave
                };
                _bodyLootableState = LootableController.AddNewLootable(in addLootableArgs);

                _bodyLootableState.IsPlayerBody = true;
                _saveData.bodyPosition = _bodyObject.transform.position;
                // ToList stores a separate list from the one handed to the lootable.
                _saveData.itemsInBody = itemStacksToSave.ToList();
            }
            else
            {
                // With nothing left after halving, the body stays hidden and the saved contents
                // are cleared.
                _bodyObject.gameObject.SetActive(false);
                _saveData.itemsInBody.Clear();
                PointOfInterestController.UpdatePointOfInterestState(
                    BaseSettings<PlayerBaseSettings, PlayerSettings>.Settings.DeadBodyPOI,
                    state =>
                    {
                        state.visibility = PointOfInterestVisibility.Hidden;
                    });
            }
        }

        private static void OnLootableStateChanged(Transform transform, LootableState state)
        {
            // Events from any other lootable are ignored.
            if (transform != _bodyObject.transform)
            {
                return;
            }

            // Saves only occupied slots, each with its current item and count, so a reload
            // rebuilds the body with just these stacks.
            if (state.ContainedItems.Count(i => i.Item != null) > 0)
            {
                _saveData.itemsInBody = state.ContainedItems
                    .Where(slot => slot.Item != null)
                    .Select(slot => new ItemStateStack(slot.Item.Value, slot.ContainedItemCount)).ToList();
            }
            else
            {
                // Taking the last item removes the body entirely: it is unregistered and hidden,
                // the saved contents are cleared, the popup is closed and the marker is hidden.
                LootableController.RemoveLootContainer(_bodyObject.transform);
                _bodyObject.gameObject.SetActive(false);
                _saveData.itemsInBody.Clear();
                _bodyLootableState = null;
                LootableViewController.ClosePopup();

                PointOfInterestController.UpdatePointOfInterestState(
                    BaseSettings<PlayerBaseSettings, PlayerSettings>.Settings.DeadBodyPOI,
                    deadBodyPOIState =>
                    {
                        deadBodyPOIState.visibility = PointOfInterestVisibility.Hidden;
                    });
            }
        }

        [Serializable]
        private class PlayerDeathLootControllerSaveData : ISaveData
        {
            public Vector3 bodyPosition;
            public List<ItemStateStack> itemsInBody = new List<ItemStateStack>();
        }
    }
}
