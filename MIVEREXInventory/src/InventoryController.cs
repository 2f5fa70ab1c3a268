/*
 * Keeps the player's inventory as static state: a row of storage slots and six equipment slots,
 * each a pooled slot object holding an optional item value and a count. Preinit registers a save
 * callback, and Init sizes and fills the slot arrays from settings and restores saved items.
 * SetExternalFunctions supplies the drop, consume and durability-bonus delegates, and Deinit
 * returns slots to the pool and removes listeners. Adding, removing, dropping, equipping and
 * durability changes rewrite slots in place and raise events. Items are value copies, so any
 * durability change must be written back into its slot.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ALVETRO;
using ALVETRO.DevTools.CommandLine;
using ALVETRO.Pooling;
using MIVEREX.Items;
using MIVEREX.Items.Clothes;
using MIVEREX.SaveLoading;
using UnityEngine;


namespace MIVEREX.Inventory
{
    using Event = ALVETRO.Event;
    using Debug = UnityEngine.Debug;
    using Time = UnityEngine.Time;
    public static class InventoryController
    {
        /// <summary>
        /// Mutable per-slot record used by both slot arrays; an empty slot has no item and a count
        /// of zero. Reset restores that empty state but leaves the accepted target slot untouched.
        /// </summary>
        private class InventorySlotState : IPoolElement, IReadOnlyItem
        {
            /// <summary>
            /// Nullable because Item is a value type; HasValue false marks an empty slot.
            /// </summary>
            private Item? containedItem;
            private int containedItemCount;
            private ItemTargetSlot expectedTargetSlot;


            public Item? Item => containedItem;

            public int ContainedItemCount => containedItemCount;

            public ItemTargetSlot ExpectedTargetSlot => expectedTargetSlot;


            /// <summary>
            /// Replaces item and count together with no checks; callers handle stack limits
            /// themselves, and a count of zero leaves the item set until Reset is called.
            /// </summary>
            public void SetItem(Item itemState, int count)
            {
                containedItem = itemState;
                containedItemCount = count;
            }
            public void SetTargetSlot(ItemTargetSlot targetSlot)
            {
                expectedTargetSlot = targetSlot;
            }

            public void Reset()
            {
                containedItem = null;
                containedItemCount = 0;
            }
        }

        /// <summary>
        /// Delegates supplied by the game. Update's auto-wear, DepleteDurabilityInSlot, dropping
        /// and consuming call them without null checks. Deinit resets them to null.
        /// </summary>
        public struct ExternalFunctions
        {
            public Action<Item> ConsumeItem;
            public Action<Item, int> DropItem;
            /// <summary>
            /// Both bonus functions return a percentage, so a result of 50 turns a loss of 2 into
            /// 3.
            /// </summary>
            public Func<Item, float> CalcDurabilityCostBonusForItem;
            public Func<Item, float> CalcDurabilityBurnBonusForItem;
        }


        private const int SLOT_STATES_MAX_COUNT = 64;
        private const int EQUIPMENT_SLOT_COUNT = 6;

        private static readonly ObjectPool<InventorySlotState> _slotStatesPool = new();
        /// <summary>
        /// A single instance reused across saves: PerformSave clears and refills its lists and
        /// returns this same object each time.
        /// </summary>
        private static readonly InventorySaveData _saveData;
        /// <summary>
        /// Running totals, per item definition, of units that entered storage. Deinit clears them
        /// and Init refills them from save data.
        /// </summary>
        private static readonly Dictionary<ItemDefinition, ItemCollectionStats> _collectedItems = new(32);

        private static InventorySlotState[] _equipmentSlotStates;
        private static InventorySlotState[] _mainStorageSlotStates;
        
        /// <summary>
        /// Time.time of the last auto-wear tick; Update runs a new tick once more than one second
        /// has passed since then.
        /// </summary>
        private static float _latestAutoDurabilityReductionTime = 0.0f;

        private static ExternalFunctions _externalFunctions;
        private static InventorySettings _settings;


        /// <summary>
        /// Read-only views over the live slot objects, so readers see later changes without
        /// fetching again; both are null until the first Init.
        /// </summary>
        public static IReadOnlyList<IReadOnlyItem> EquipmentSlotStates => _equipmentSlotStates;
        public static IReadOnlyList<IReadOnlyItem> MainStorageSlotStates => _mainStorageSlotStates;
        public static InventorySettings Settings => _settings;


        public static readonly Event<Item> OnItemEquipped = new(false);
        public static readonly Event<Item> OnItemUnequipped = new(false);
        public static readonly Event<Item> OnItemConsumed = new(false);
        public static readonly Event<Item, int> OnItemDropped = new(false);
        public static readonly Event<Item> OnItemBroken = new(false);
        public static readonly Event<Item, int> OnItemAddedWhenAddingOrDropping = new(false);
        public static readonly Event<Item> OnItemDurabilityReduced = new(false);
        public static readonly Event<Item, int> OnAnyItemAddedToInv = new(false);
        public static readonly Event OnAnyItemFailedToBeAddedToInv = new(false);
        public static readonly Event<Item, int> OnEquipmentItemOverwritten = new(false);
        public static readonly Event OnInventoryStateChanged = new(false);



        static InventoryController()
        {
            // Preallocates 64 storage plus 6 equipment slot objects, one full set when
            // InventorySlotCount is at most 64.
            _slotStatesPool.Init(SLOT_STATES_MAX_COUNT + EQUIPMENT_SLOT_COUNT, () => new InventorySlotState());
            _saveData = new();
        }

        public static void Preinit()
        {
            // PerformSave iterates the slot arrays, which stay null until Init has run.
            SaveLoadingController.RegisterModule(typeof(InventoryController), new SaveLoadingModule
            {
                PerformSave = () =>
                {
                    _saveData.EquipmentSlotStates.Clear();
                    foreach (InventorySlotState equipState in _equipmentSlotStates)
                    {
                        if (equipState.Item is {} itemState)
                        {
                            // For equipment, Index stores the slot's accepted target as an
                            // integer, not its array position; only occupied slots are written.
                            _saveData.EquipmentSlotStates.Add(new PersistentSlotState
                            {
                                ItemState = itemState,
                                Index = (int)equipState.ExpectedTargetSlot,
                                ContainedItemCount = equipState.ContainedItemCount
                            });
                        }
                    }

                    _saveData.StorageSlotStates.Clear();
                    for (int i = 0; i < _mainStorageSlotStates.Length; i++)
                    {
                        // Storage entries record the array position, which Init later passes back
                        // to TryPutItemIntoStorageSlot.
                        if (_mainStorageSlotStates[i].Item is {})
                        {
                            InventorySlotState storageState = _mainStorageSlotStates[i];
                            if (storageState.Item is {} itemState)
                            {
                                _saveData.StorageSlotStates.Add(new PersistentSlotState
                                {
                                    ItemState = itemState,
                                    Index = i,
                                    ContainedItemCount = storageState.ContainedItemCount
                                });
                            }
                        }
                    }

                    _saveData.CollectedItems.Clear();
                    // Adds the same ItemCollectionStats objects the dictionary holds, as
                    // references.
                    _saveData.CollectedItems.AddRange(_collectedItems.Values);

                    return _saveData;
                },
                SaveDataType = _saveData.GetType()
            });
        }

        public static void Init(InventorySettings settingsToUse, InventorySaveData inventorySaveData)
        {
            _settings = settingsToUse;
            
            // The arrays are allocated on the first Init only and reused afterwards, so their
            // length is fixed by the settings passed that first time.
            if (_mainStorageSlotStates == null)
            {
                _mainStorageSlotStates = new InventorySlotState[_settings.InventorySlotCount];
            }

            if (_equipmentSlotStates == null)
            {
                _equipmentSlotStates = new InventorySlotState[EQUIPMENT_SLOT_COUNT];
            }

            // Resets any states still referenced from an earlier Init before new pooled states
            // replace them; on the first call the array holds nulls, which the helper skips.
            ClearInventoryCollection(_mainStorageSlotStates);
            for (int i = 0; i < _settings.InventorySlotCount; i++)
            {
                InventorySlotState slotState = _slotStatesPool.GetObject();
                // Storage slots get the cast value -1 as their target; the methods below compare
                // targets only on equipment slots.
                slotState.SetTargetSlot((ItemTargetSlot)(-1));
                _mainStorageSlotStates[i] = slotState;
            }

            ClearInventoryCollection(_equipmentSlotStates);
            for (int i = 0; i < EQUIPMENT_SLOT_COUNT; i++)
            {
                InventorySlotState slotState = _slotStatesPool.GetObject();
                // Entry i of ExpectedItemTypesInEquipmentSlots becomes the target that equipment
                // slot i accepts.
                slotState.SetTargetSlot(_settings.ExpectedItemTypesInEquipmentSlots[i]);
                _equipmentSlotStates[i] = slotState;
            }
            
            if (inventorySaveData != null)
            {
                foreach (PersistentSlotState state in inventorySaveData.EquipmentSlotStates)
                {
                    // Equipment goes back through TryEquipItem, so each item lands in the slot its
                    // settings target, with count 1, and the saved Index is not used. Listeners
                    // already subscribed get OnItemEquipped.
                    TryEquipItem(state.ItemState);
                }

                foreach (PersistentSlotState state in inventorySaveData.StorageSlotStates)
                {
                    // Storage items return to their saved positions with their saved counts,
                    // overwriting whatever those slots held.
                    TryPutItemIntoStorageSlot(state.ItemState, state.ContainedItemCount, state.Index);
                }

                foreach (ItemCollectionStats state in inventorySaveData.CollectedItems)
                {
                    // A saved entry replaces any in-memory entry for the same definition, and the
                    // saved object becomes the live counter.
                    _collectedItems[state.Item] = state;
                }
            }
        }

        public static void SetExternalFunctions(ExternalFunctions externalFunctions)
        {
            // Must run before Update or any drop, consume or DepleteDurabilityInSlot call, since
            // those invoke the delegates directly.
            _externalFunctions = externalFunctions;
        }
        
        /// <summary>
        /// Returns every slot object to the pool, then resets them through the arrays, which still
        /// reference them; the arrays themselves are kept for the next Init. Listeners are removed
        /// from the events cleared below, and the external delegates go back to null.
        /// </summary>
        public static void Deinit()
        {
            _collectedItems.Clear();
            
            foreach (InventorySlotState state in _mainStorageSlotStates)
            {
                _slotStatesPool.ReturnToPool(state);
            }
            foreach (InventorySlotState state in _equipmentSlotStates)
            {
                _slotStatesPool.ReturnToPool(state);
            }
            
            ClearInventoryCollection(_mainStorageSlotStates);
            ClearInventoryCollection(_equipmentSlotStates);
            
            OnItemConsumed.Clear();
            OnItemEquipped.Clear();
            OnItemUnequipped.Clear();
            OnItemBroken.Clear();
            OnAnyItemAddedToInv.Clear();
            OnAnyItemFailedToBeAddedToInv.Clear();
            OnItemDurabilityReduced.Clear();
            OnInventoryStateChanged.Clear();
            OnItemAddedWhenAddingOrDropping.Clear();
            
            _externalFunctions = default(ExternalFunctions);
        }

        public static void Update()
        {
            // Time.time must exceed the last tick by more than one second. Auto-wear therefore
            // ticks at most once per second, and a frame gap of several seconds still costs only
            // one tick.
            if(Time.time > _latestAutoDurabilityReductionTime + 1.0f)
            {
                _latestAutoDurabilityReductionTime = Time.time;
                foreach (IReadOnlyItem equipState in EquipmentSlotStates)
                {
                    if(equipState.Item is {} item)
                    {
                        ItemSettings itemSettings = ItemDatabase.GetItemSettings(item.Definition);
                        if(itemSettings.AutoLoseDurability)
                        {
                            // The base loss is one durability per tick. With a burn bonus of 50
                            // the loss becomes 1 + 1 × 0.5 = 1.5, and the result is clamped to the
                            // range 0 to MaxDurability.
                            float durabilityReductionPerSecond = 1.0f;
                            
                            float burnPercentBonus = _externalFunctions.CalcDurabilityBurnBonusForItem(item);
                            durabilityReductionPerSecond += durabilityReductionPerSecond * (burnPercentBonus / 100.0f);
                            
                            item.Durability = Mathf.Clamp(item.Durability - durabilityReductionPerSecond, 0.0f, itemSettings.MaxDurability);
                            // item is a copy of the slot's value, so the new durability reaches
                            // the slot only through the overwrite below; at zero the item is
                            // removed instead.
                            if(item.Durability <= 0.0f)
                            {
                                // Auto-wear writes back to the slot the item's settings
                                // target.
                                UnequipItem(itemSettings.TargetEquipmentSlot);
                            }
                            else
                            {
                                TryOverwriteItemInEquipmentSlot(item, itemSettings.TargetEquipmentSlot);
                            }
                        }
                    }
                }
            }
        }

        [Command("additem", "tries to find item with given internal name and add it to inventory")]
        public static void TryAddItem(string itemName, int count)
        {
            // Console command: an unknown name does nothing. A found item is created at full
            // durability, and any units that do not fit are discarded.
            ItemSettings itemSettings = ItemDatabase.FindItemSettingsByName(itemName);
            if(itemSettings is {})
            {
                TryAddItemsToStorage(new Item(itemSettings.Definition, itemSettings.MaxDurability), out int _, count);
            }
        }
        [Command("addtool", null)]
        public static void AddTool(string name)
        {
            TryAddItem(name, 1);
        }
        [Command("addmaterial", null)]
        public static void AddMaterial(string name, int amount)
        {
            TryAddItem(name, amount);
        }


        /// <summary>
        /// Fills storage in three passes and returns true only when every unit found room; the out
        /// value is the remainder. Example, StackSize 20, adding 50 units of a non-tool while one
        /// slot holds 15: pass one tops that stack up by 5, pass two is skipped, and pass three
        /// fills empty slots with 20, 20 and 5, leaving 0.
        /// </summary>
        public static bool TryAddItemsToStorage(Item item, out int itemCountNotAdded, int countToAdd = 1)
        {
            int itemCardinality = countToAdd;
            ItemSettings itemSettings = ItemDatabase.GetItemSettings(item.Definition);

            // first try to find compatible item stacks
            for (int i = 0; i < _mainStorageSlotStates.Length; i++)
            {
                InventorySlotState slotState = _mainStorageSlotStates[i];
                if (slotState.Item is {} itemInSlot)
                {
                    // Matching is by definition only. Merged units keep the item already in the
                    // slot, so the incoming item's durability is not stored for them.
                    if(itemInSlot.Definition == item.Definition)
                    {
                        int stackSpaceLeft = itemSettings.StackSize - slotState.ContainedItemCount;
                        int fillCount = Mathf.Min(itemCardinality, stackSpaceLeft);
                        slotState.SetItem(itemInSlot, slotState.ContainedItemCount + fillCount);
                        itemCardinality -= fillCount;
                    }

                    // This early exit is only checked on occupied slots.
                    if(itemCardinality <= 0)
                    {
                        break;
                    }
                }
            }

            // then, as the item might still be available (not all added due to full stacks),
            // add it to the quick-access-slots, if it is a tool or a building
            if(item.Definition.ItemType == ItemType.Tool || ItemsController.IsBuildingItem(item.Definition))
            {
                // Tools and building items take empty quick-access slots first, in the order the
                // settings list them, before any other empty slot.
                IEnumerable<int> quickAccessSlotIndices = _settings.QuickAccessSlotIndices;
                foreach (int quickAccessSlotIndex in quickAccessSlotIndices)
                {
                    InventorySlotState slotState = _mainStorageSlotStates[quickAccessSlotIndex];
                    if (!slotState.Item.HasValue && itemCardinality > 0)
                    {
                        int fillCount = Mathf.Min(itemCardinality, itemSettings.StackSize);
                        slotState.SetItem(item, slotState.ContainedItemCount + fillCount);
                        itemCardinality -= fillCount;
                    }

                    if(itemCardinality <= 0)
                    {
                        break;
                    }
                }
            }

            // if the item cardinality is too high (for example when picking up hundreds of sticks),
            // find the next free slots and add the item to the storage
            for (int i = 0; i < _mainStorageSlotStates.Length; i++)
            {
                if(itemCardinality <= 0)
                {
                    break;
                }
                // Scanning starts at index 0, so this pass can also fill quick-access slots that
                // are still empty, for any item type.
                InventorySlotState slotState = _mainStorageSlotStates[i];
                if (!slotState.Item.HasValue)
                {
                    int fillCount = Mathf.Min(itemCardinality, itemSettings.StackSize);
                    slotState.SetItem(item, slotState.ContainedItemCount + fillCount);
                    itemCardinality -= fillCount;
                }
            }
            
            itemCountNotAdded = itemCardinality;
            // OnAnyItemAddedToInv reports only the units actually placed and fires only if at
            // least one fit; a partial add raises both this and the failure event.
            if(itemCountNotAdded < countToAdd)
            {
                OnAnyItemAddedToInv?.Invoke(item, countToAdd - itemCountNotAdded);
            }
            if(itemCardinality != 0)
            {
                OnAnyItemFailedToBeAddedToInv?.Invoke();
            }
            // Collection stats count only placed units; a fully failed add still creates an entry
            // and adds zero.
            NotifyItemCollected(item.Definition, countToAdd - itemCardinality);
            
            OnInventoryStateChanged?.Invoke();
            
            return itemCardinality == 0;
        }

        private static void NotifyItemCollected(ItemDefinition itemDefinition, int count)
        {
            // ItemCollectionStats is a class, so raising stats.Count updates the entry stored in
            // the dictionary.
            if(!_collectedItems.TryGetValue(itemDefinition, out ItemCollectionStats stats))
            {
                stats = new ItemCollectionStats
                {
                    Item = itemDefinition,
                };
                _collectedItems[itemDefinition] = stats;
            }
            stats.Count += count;
            Debug.Log($"Collected {itemDefinition} x {count}.");
        }

        /// <summary>
        /// Returns the lifetime count from NotifyItemCollected and saved stats, not current
        /// holdings; definitions never seen give zero.
        /// </summary>
        public static int GetNumberOfItemsCollected(ItemDefinition item)
        {
            if(_collectedItems.TryGetValue(item, out ItemCollectionStats stats))
            {
                return stats.Count;
            }

            return 0;
        }


        /// <summary>
        /// Clears the whole stack of every storage item whose settings do not persist through
        /// death, raising OnInventoryStateChanged once per cleared slot.
        /// </summary>
        public static void RemoveAllNonPersistentItemsFromStorage()
        {
            for (int i = 0; i < _mainStorageSlotStates.Length; i++)
            {
                if (_mainStorageSlotStates[i].Item is {} item)
                {
                    ItemSettings itemSettings = ItemDatabase.GetItemSettings(item.Definition);
                    if(!itemSettings.PersistsThroughDeath)
                    {
                        RemoveItemFromStorageSlot(i, _mainStorageSlotStates[i].ContainedItemCount);
                    }
                }
            }
        }

        /// <summary>
        /// Unequips by array position and raises OnItemUnequipped for each removed item; removed
        /// items are not moved into storage.
        /// </summary>
        public static void RemoveAllNonPersistentItemsFromEquipment()
        {
            for (int i = 0; i < _equipmentSlotStates.Length; i++)
            {
                if (_equipmentSlotStates[i].Item is {} item)
                {
                    ItemSettings itemSettings = ItemDatabase.GetItemSettings(item.Definition);
                    if(!itemSettings.PersistsThroughDeath)
                    {
                        UnequipItem(i);
                    }
                }
            }
        }

        /// <summary>
        /// Writes the item and count straight into the slot with no bounds, stack-size or emptiness
        /// checks, replacing any previous content, and always returns true.
        /// </summary>
        public static bool TryPutItemIntoStorageSlot(Item itemState, int count, int destSlot)
        {
            _mainStorageSlotStates[destSlot].SetItem(itemState, count);
            OnInventoryStateChanged?.Invoke();
            return true;
        }

        /// <summary>
        /// Writes the item with count 1 into the first equipment slot whose accepted target matches
        /// and reports that array index. Returns false if no slot matches, though
        /// OnInventoryStateChanged fires either way. The durability methods use it to store a
        /// changed copy back.
        /// </summary>
        public static bool TryOverwriteItemInEquipmentSlot(Item itemState, ItemTargetSlot targetSlot)
        {
            bool replacedItem = false;
            for (int i = 0; i < _equipmentSlotStates.Length; i++)
            {
                var equipmentSlotState = _equipmentSlotStates[i];
                if(equipmentSlotState.ExpectedTargetSlot == targetSlot)
                {
                    equipmentSlotState.SetItem(itemState, 1);
                    OnEquipmentItemOverwritten?.Invoke(itemState, i);
                    replacedItem = true;
                    break;
                }
            }
            
            OnInventoryStateChanged?.Invoke();

            return replacedItem;
        }

        public static int GetAvailableStackSpaceInSlot(int slotID)
        {
            // An empty slot reports int.MaxValue; otherwise the result is StackSize minus the
            // units held, e.g. 20 − 15 = 5.
            if(!(MainStorageSlotStates[slotID].Item is {} item)) return int.MaxValue;
            return ItemDatabase.GetItemSettings(item.Definition).StackSize 
                    - MainStorageSlotStates[slotID].ContainedItemCount;
        }

        public static void DropItemFromStorageSlot(int slotID)
        {
            // Empty and drop-blocked slots are ignored silently. The whole stack is removed before
            // the external DropItem runs, which receives the item and the full count.
            if(!MainStorageSlotStates[slotID].Item.HasValue) return;
            if(ItemDatabase.GetItemSettings(MainStorageSlotStates[slotID].Item.Value.Definition).DroppingBlocked) return;

            var (item, count) = RemoveItemFromStorageSlot(slotID, MainStorageSlotStates[slotID].ContainedItemCount);
            _externalFunctions.DropItem(item, count);
            OnItemDropped?.Invoke(item, count);
            OnInventoryStateChanged?.Invoke();
        }

        public static void DropItemFromEquipmentSlot(int slotID)
        {
            // Equipment drops always count one unit; UnequipItem raises OnItemUnequipped before
            // OnItemDropped fires.
            if(!EquipmentSlotStates[slotID].Item.HasValue) return;
            if(ItemDatabase.GetItemSettings(EquipmentSlotStates[slotID].Item.Value.Definition).DroppingBlocked) return;

            Item itemState = UnequipItem(slotID);
            _externalFunctions.DropItem(itemState, 1);
            OnItemDropped?.Invoke(itemState, 1);
            OnInventoryStateChanged?.Invoke();
        }

        /// <summary>
        /// The slot must hold an item, since Item.Value throws on an empty slot. The request is
        /// clamped to the stack: asking for 5 from a stack of 3 removes 3, returns (item, 3) and
        /// resets the slot. Callers subtract the returned count.
        /// </summary>
        public static (Item, int) RemoveItemFromStorageSlot(int slotID, int removeCount = 1)
        {
            var storageSlotState = _mainStorageSlotStates[slotID];
            var removedItem = storageSlotState.Item.Value;
            if(storageSlotState.ContainedItemCount < removeCount)
            {
                removeCount = storageSlotState.ContainedItemCount;
            }
            storageSlotState.SetItem(storageSlotState.Item.Value, storageSlotState.ContainedItemCount - removeCount);
            if(storageSlotState.ContainedItemCount == 0)
            {
                storageSlotState.Reset();
            }
            OnInventoryStateChanged?.Invoke();
            return (removedItem, removeCount);
        }

        public static void ConsumeItemInStorageSlot(int slotID)
        {
            // Accepts only consumable or building items, and removes one unit before the external
            // ConsumeItem callback runs.
            IReadOnlyItem itemState = _mainStorageSlotStates[slotID];
            if(!itemState.Item.HasValue) return;
            if(!ItemDatabase.GetItemSettings(itemState.Item.Value.Definition).Consumable
                && !ItemsController.IsBuildingItem(itemState.Item.Value.Definition)) return;

            Item item = RemoveItemFromStorageSlot(slotID).Item1;
            _externalFunctions.ConsumeItem(item);
            OnItemConsumed?.Invoke(item);
            OnInventoryStateChanged?.Invoke();
        }

        /// <summary>
        /// Checks only the first equipment slot that accepts the item's target and equips only if
        /// that slot is empty; an occupied slot or no match returns false without searching
        /// further.
        /// </summary>
        public static bool TryEquipItemIfSlotEmpty(Item item)
        {
            bool equipped = false;
            ItemSettings itemSettings = ItemDatabase.GetItemSettings(item.Definition);
            foreach (IReadOnlyItem equipmentItem in EquipmentSlotStates)
            {
                if(equipmentItem.ExpectedTargetSlot == itemSettings.TargetEquipmentSlot)
                {
                    if(equipmentItem.Item is null)
                    {
                        equipped = TryEquipItem(item);
                    }
                    break;
                }
            }
            return equipped;
        }
            
        /// <summary>
        /// Refuses items that are not equippable. The item replaces whatever the first matching
        /// slot holds, with count 1, and the previous item is neither returned nor announced as
        /// unequipped. OnInventoryStateChanged fires even on failure.
        /// </summary>
        public static bool TryEquipItem(Item item)
        {
            bool equipped = false;

            var itemSettings = ItemDatabase.GetItemSettings(item.Definition);
            if(itemSettings.Equippable)
            {
                for (int i = 0; i < _equipmentSlotStates.Length; i++)
                {
                    var equipState = _equipmentSlotStates[i];
                    if(itemSettings.TargetEquipmentSlot == equipState.ExpectedTargetSlot)
                    {
                        _equipmentSlotStates[i].SetItem(item, 1);
                        OnItemEquipped?.Invoke(item);
                        equipped = true;
                        break;
                    }
                }
            }

            OnInventoryStateChanged?.Invoke();
            return equipped;
        }

        /// <summary>
        /// The slot must be occupied, since Item.Value throws otherwise. The removed item goes back
        /// to the caller, who decides where it goes.
        /// </summary>
        public static Item UnequipItem(int equipmentSlot)
        {
            Item unequippedItem = _equipmentSlotStates[equipmentSlot].Item.Value;
            _equipmentSlotStates[equipmentSlot].Reset();

            OnItemUnequipped?.Invoke(unequippedItem);
            OnInventoryStateChanged?.Invoke();
            
            return unequippedItem;
        }

        /// <summary>
        /// Acts on the first equipment slot that accepts this target. If no slot accepts it, a
        /// default Item is returned and no unequip event fires; a matching slot that is empty
        /// throws on Item.Value.
        /// </summary>
        public static Item UnequipItem(ItemTargetSlot equipmentSlot)
        {
            var unequippedItem = new Item();
            foreach (InventorySlotState inventorySlotState in _equipmentSlotStates)
            {
                if(inventorySlotState.ExpectedTargetSlot == equipmentSlot)
                {
                    var item = inventorySlotState.Item.Value;
                    inventorySlotState.Reset();
                    
                    OnItemUnequipped?.Invoke(item);
                    unequippedItem = item;
                    break;
                }
            }

            OnInventoryStateChanged?.Invoke();

            return unequippedItem;
        }

        /// <summary>
        /// The cost bonus is a percentage: amount 10 with bonus 20 becomes 10 + 10 × 0.2 = 12.
        /// Durability is clamped to 0..MaxDurability. A broken item is unequipped before
        /// OnItemBroken fires; otherwise the copy is written back to the slot before
        /// OnItemDurabilityReduced is raised.
        /// </summary>
        public static void DepleteDurabilityInSlot(ItemTargetSlot slot, float amount)
        {
            if(TryGetEquippedItemInSlot(slot, out Item equipmentItem))
            {
                float burnPercentBonus = _externalFunctions.CalcDurabilityCostBonusForItem(equipmentItem);
                amount += amount * (burnPercentBonus / 100.0f);
                
                var itemSettings = ItemDatabase.GetItemSettings(equipmentItem.Definition);
                equipmentItem.Durability = Mathf.Clamp(equipmentItem.Durability - amount, 0.0f, itemSettings.MaxDurability);
                if(equipmentItem.Durability <= 0.0f)
                {
                    UnequipItem(slot);
                    OnItemBroken?.Invoke(equipmentItem);
                }
                else
                {
                    TryOverwriteItemInEquipmentSlot(equipmentItem, slot);
                    OnItemDurabilityReduced?.Invoke(equipmentItem);
                }
            }
        }

        public static void DepleteDurabilityPointsInSlot(ItemTargetSlot slot, int amount)
        {            
            if(TryGetEquippedItemInSlot(slot, out Item equipmentItem))
            {
                var itemSettings = ItemDatabase.GetItemSettings(equipmentItem.Definition);
                // Uses integer points with no bonus; the clamped result is floored, so 7.6 − 3
                // gives 4.6 and then 4.
                equipmentItem.Durability = Mathf.Floor(Mathf.Clamp(equipmentItem.Durability - amount, 0.0f, itemSettings.MaxDurability));
                if(equipmentItem.Durability <= 0.0f)
                {
                    // At zero, tools are always unequipped. Clothes are unequipped only when their
                    // settings remove them on breaking, and otherwise stay equipped at zero
                    // durability. Other item types leave the slot unchanged, and OnItemBroken
                    // fires in each of these cases.
                    switch (equipmentItem.Definition.ItemType)
                    {
                        case ItemType.Tool:
                            UnequipItem(slot);
                            break;
                        case ItemType.Clothes:
                            ClothesSettings clothesSettings = ClothesDatabase.GetClothesSettings(equipmentItem.Definition);
                            // Missing clothes settings count as not removed when broken.
                            if(clothesSettings?.IsRemovedWhenBroken == true)
                            {
                                UnequipItem(slot);
                            }
                            else
                            {
                                TryOverwriteItemInEquipmentSlot(equipmentItem, slot);
                            }
                            break;
                    }
                    OnItemBroken?.Invoke(equipmentItem);
                }
                else
                {
                    TryOverwriteItemInEquipmentSlot(equipmentItem, slot);
                    OnItemDurabilityReduced?.Invoke(equipmentItem);
                }
            }
        }

        /// <summary>
        /// Looks up by array position and also requires the item to be equippable, so an occupied
        /// slot holding a non-equippable item reports false.
        /// </summary>
        public static bool TryGetEquippedItemInSlot(int slotID, out Item equipmentItem)
        {
            if(!_equipmentSlotStates[slotID].Item.HasValue)
            {
                equipmentItem = default(Item);
                return false;
            }
            var item = _equipmentSlotStates[slotID].Item.Value;
            
            if(ItemDatabase.GetItemSettings(item.Definition).Equippable)
            {
                equipmentItem = item;
                return true;
            }
            else
            {
                equipmentItem = default(Item);
                return false;
            }
        }

        /// <summary>
        /// Matches on the item's own settings target rather than the slot's accepted target, and
        /// returns the first equippable match in array order.
        /// </summary>
        public static bool TryGetEquippedItemInSlot(ItemTargetSlot itemTargetSlot, out Item equipmentItem)
        {
            foreach (InventorySlotState inventorySlotState in _equipmentSlotStates)
            {
                if(inventorySlotState.Item is {} item)
                {
                    ItemSettings itemSettings = ItemDatabase.GetItemSettings(item.Definition);
                    if(itemSettings.Equippable)
                    {
                        if(itemSettings.TargetEquipmentSlot == itemTargetSlot)
                        {
                            equipmentItem = item;
                            return true;
                        }
                    }
                }
            }
            equipmentItem = default(Item);
            return false;
        }

        /// <summary>
        /// Sums units across every storage stack of the definition; equipment is not counted.
        /// </summary>
        public static int GetItemCountInStorage(ItemDefinition itemDefinition)
        {
            int count = 0;
            
            for (int i = 0; i < MainStorageSlotStates.Count; i++)
            {
                if(MainStorageSlotStates[i].Item.HasValue)
                {
                    if(MainStorageSlotStates[i].Item.Value.Definition == itemDefinition)
                    {
                        count += MainStorageSlotStates[i].ContainedItemCount;
                    }
                }
            }

            return count;
        }

        /// <summary>
        /// Equipment adds at most one however many slots match, and storage counts units, so a
        /// stack of 20 counts as 20.
        /// </summary>
        public static bool HasItem(ItemDefinition itemDefinition, int amount = 1)
        {
            int itemCount = 0;
            
            if (_equipmentSlotStates.Any(slot => slot.Item.HasValue
                                                 && slot.Item.Value.Definition == itemDefinition))
            {
                itemCount++;
            }

            itemCount += _mainStorageSlotStates
                .Where(slot => slot.Item.HasValue 
                               && slot.Item.Value.Definition == itemDefinition)
                .Sum(slot => slot.ContainedItemCount);
            
            // An amount of zero or less is always met.
            return itemCount >= amount;
        }

        /// <summary>
        /// Storage counts units here, as in HasItem; equipment still adds at most one.
        /// </summary>
        public static int GetTotalItemCount(ItemDefinition itemDefinition)
        {
            int count = GetItemCountInStorage(itemDefinition);

            if (_equipmentSlotStates.Any(slot => slot.Item.HasValue
                                                && slot.Item.Value.Definition == itemDefinition))
            {
                count++;
            }

            return count;
        }

        /// <summary>
        /// Takes units stack by stack in array order. Units already taken stay removed on failure:
        /// asking for 10 with 6 held removes all 6 and returns false.
        /// </summary>
        public static bool TryRemoveItemFromStorage(ItemDefinition itemDefinition, int count)
        {
            int countLeft = count;
            
            for (int i = 0; i < MainStorageSlotStates.Count; i++)
            {
                if (MainStorageSlotStates[i].Item.HasValue)
                {
                    if(MainStorageSlotStates[i].Item.Value.Definition == itemDefinition)
                    {
                        (Item, int) removedData = RemoveItemFromStorageSlot(i, countLeft);
                        int removedCount = removedData.Item2;
                        countLeft -= removedCount;
                    }

                    if(countLeft == 0)
                    {
                        break;
                    }
                }
            }
            
            return countLeft == 0;
        }

        /// <summary>
        /// Takes from storage first, as TryRemoveItemFromStorage does, then takes any remainder
        /// from equipment, where each matching equipped item counts as one unit. Nothing is put
        /// back on failure.
        /// </summary>
        public static bool TryRemoveItem(ItemDefinition itemDefinition, int count)
        {
            int countLeft = count;
            
            for (int i = 0; i < MainStorageSlotStates.Count; i++)
            {
                if (MainStorageSlotStates[i].Item.HasValue)
                {
                    if(MainStorageSlotStates[i].Item.Value.Definition == itemDefinition)
                    {
                        (Item, int) removedData = RemoveItemFromStorageSlot(i, countLeft);
                        int removedCount = removedData.Item2;
                        countLeft -= removedCount;
                    }

                    if(countLeft == 0)
                    {
                        break;
                    }
                }
            }

            if (countLeft > 0)
            {
                for (int i = 0; i < _equipmentSlotStates.Length; i++)
                {
                    if (_equipmentSlotStates[i].Item.HasValue)
                    {
                        if (_equipmentSlotStates[i].Item.Value.Definition == itemDefinition)
                        {
                            UnequipItem(i);
                            countLeft--;
                        }

                        if (countLeft == 0)
                        {
                            break;
                        }
                    }
                }
            }

            return countLeft == 0;
        }

        
        /// <summary>
        /// Resets each state but leaves it in the array; null entries from a freshly allocated
        /// array are skipped.
        /// </summary>
        static void ClearInventoryCollection(InventorySlotState[] collection)
        {
            foreach (InventorySlotState slotState in collection)
            {
                slotState?.Reset();
            }
        }
    }
}
