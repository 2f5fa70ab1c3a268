/*
 * Tracks items dropped in the world as pooled DroppedItem records kept in one static list. It
 * places them by raycasting down to the Ground layer, or restores them from save data. Preinit
 * registers a save module, and Init later reads that module's data back. Init drops scene-placed
 * predefined items that have not been collected, then recreates the saved ones at their stored
 * pose. Picking up removes a record from the list, remembers a predefined item's GUID as
 * collected, and returns the record to the pool.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ALVETRO;
using ALVETRO.Pooling;
using MIVEREX.SaveLoading;
using UnityEngine;

namespace MIVEREX.Items
{
    using Debug = UnityEngine.Debug;
    /// <summary>
    /// Serializable so active records can be written directly into the save data list. Reset and
    /// Init let the pool reuse one instance.
    /// </summary>
    [Serializable]
    public class DroppedItem : IPoolElement
    {
        [SerializeField] private Vector3 _worldPosition;
        public Vector3 WorldPosition => _worldPosition;
        [SerializeField] private Quaternion _worldRotation;
        public Quaternion WorldRotation => _worldRotation;
        [SerializeField] private Item _item;
        public Item Item => _item;
        [SerializeField]
        private bool _autoPickable;
        public bool AutoPickable
        {
            get => _autoPickable;
            set => _autoPickable = value;
        }

        [SerializeField] private DroppedItemSource _dropSource;

        public DroppedItemSource DropSource => _dropSource;

        [SerializeField] private GUID _id;
        public GUID ID => _id;

        /// <summary>
        /// Clears every field, so a pooled record keeps no item or ID from its last use, and
        /// IsValid then returns false.
        /// </summary>
        public void Reset()
        {
            _worldPosition = default;
            _worldRotation = default;
            _item = default;
            _id = default;
            _autoPickable = default;
            _dropSource = default;
        }
        public void Init(Vector3 targetPosition, Quaternion rotation, Item itemState, bool autoPickupable, GUID id, DroppedItemSource dropSource = DroppedItemSource.None)
        {
            _id = id;
            _worldPosition = targetPosition;
            _worldRotation = rotation;
            _autoPickable = autoPickupable;
            _item = itemState;
            _dropSource = dropSource;
        }
        
        /// <summary>
        /// Saved records failing this check are skipped when Init restores them.
        /// </summary>
        public bool IsValid() => _id != default(GUID);
    }

    public static class DroppedItemsController 
    {
        #region Init/Deinit/Instancing

        /// <summary>
        /// Passed once to the pool's Init together with a factory for new records.
        /// </summary>
        private const int DROPPED_ITEM_POOL_SIZE = 10000;

        /// <summary>
        /// Stays null until Init assigns it.
        /// </summary>
        private static DroppedItemsSettings settings;
        public static DroppedItemsSettings Settings => settings;

        /// <summary>
        /// Holds both predefined and player-dropped items, but only the non-predefined ones are
        /// saved.
        /// </summary>
        private static readonly List<DroppedItem> _activeDroppedItems = new List<DroppedItem>(128);

        /// <summary>
        /// Gets the record returned for each predefined drop in Init. When a drop fails, that value
        /// is null.
        /// </summary>
        private static readonly HashSet<DroppedItem> _defaultDroppedItemsInScene = new HashSet<DroppedItem>(64);
        
        private static DroppedItem _currentlySelectedItem = null;

        /// <summary>
        /// GUIDs of predefined views whose items were picked up. These are saved so that Init does
        /// not drop them again.
        /// </summary>
        private static readonly HashSet<GUID> _collectedPredefinedItems = new HashSet<GUID>();

        private static readonly List<DroppedItem> _itemsToPlace = new List<DroppedItem>();
        
        public static Event<DroppedItemInfo> onItemDropped = new Event<DroppedItemInfo>();
        public static Event<DroppedItem, bool> onItemPickedUp = new Event<DroppedItem, bool>();
        public static Event<Item> onItemRemoved = new Event<Item>();

        public static Event<DroppedItem> OnItemSelected = new Event<DroppedItem>();

        public static Event<DroppedItem> OnItemDeselected = new Event<DroppedItem>();

        private static readonly ObjectPool<DroppedItem> droppedItemsPool;

        /// <summary>
        /// Runs once, before the class is first used, so the pool outlives any Init and Deinit
        /// cycle.
        /// </summary>
        static DroppedItemsController()
        {
            droppedItemsPool = new ObjectPool<DroppedItem>();
            droppedItemsPool.Init(DROPPED_ITEM_POOL_SIZE, () => new DroppedItem());
        }

        /// <summary>
        /// PerformSave is a lambda, so the lists are copied at save time and not at registration.
        /// Predefined items are left out because Init recreates them from their scene views.
        /// </summary>
        public static void Preinit()
        {
            var moduleData = new SaveLoadingModule()
            {
                SaveDataType = typeof(DroppedItemsControllerSavedData),
                PerformSave = () => new DroppedItemsControllerSavedData()
                {
                    collectedPredefinedItems = _collectedPredefinedItems.ToList(),
                    droppedItems = _activeDroppedItems.Where(item => item.DropSource != DroppedItemSource.Predefined).ToList()
                }
            };
            
            SaveLoadingController.RegisterModule(typeof(DroppedItemsController), moduleData);
        }

        /// <summary>
        /// Clearing both sets first keeps a repeated Init from mixing in old data. The active list
        /// is not cleared here; Deinit does that.
        /// </summary>
        public static void Init(DroppedItemsSettings droppedItemsSettings)
        {
            settings = droppedItemsSettings;
            _collectedPredefinedItems.Clear();
            _itemsToPlace.Clear();
            
            // With no save data, only predefined views are dropped.
            if (SaveLoadingController.TryDeserializeAndGetModuleSaveData(typeof(DroppedItemsController),
                out DroppedItemsControllerSavedData savedData))
            {
                foreach (GUID collectedItem in savedData.collectedPredefinedItems)
                {
                    _collectedPredefinedItems.Add(collectedItem);
                }
                
                _itemsToPlace.AddRange(savedData.droppedItems);
            }
            

            //place predefined items
            var predefinedItemViews = GameObject.FindObjectsByType<DroppedItemPredefinedView>(FindObjectsInactive.Include, FindObjectsSortMode.None);
            // Views are found even when inactive. A view whose GUID is in the collected set is
            // skipped.
            foreach (var predefinedItem in predefinedItemViews)
            {
                if (_collectedPredefinedItems.Contains(predefinedItem.ID))
                {
                    continue;
                }
                // Passing the view's GUID as the override gives the record that ID.
                // PickUpDroppedItem then stores it as collected, and the next Init skips the view.
                var (success, item) = TryDropItem(predefinedItem.transform, predefinedItem.PredefinedItem, minDropCheckRadius: 0.5f, dropSource:DroppedItemSource.Predefined, guidOverride: predefinedItem.ID);
                _defaultDroppedItemsInScene.Add(item);
                if (!success)
                {
                    Debug.LogError("Predefined item drop failed: for item " + (predefinedItem.transform.parent != null ? predefinedItem.transform.parent.name + "/" : "") + predefinedItem.gameObject.name);
                }
            }

            // Restored items are placed at their stored position and rotation, with no ground
            // raycast.
            foreach (var itemData in _itemsToPlace)
            {
                if (!itemData.IsValid()) continue;
                
                CreateDroppedItem(new CreateDroppedItemArgs()
                {
                    source = null,
                    dropSource = itemData.DropSource,
                    autoPickup = itemData.AutoPickable,
                    worldRotation = itemData.WorldRotation,
                    worldPosition = itemData.WorldPosition,
                    id = itemData.ID,
                    item = itemData.Item,
                    wasRestored = true
                });
            }
        }

        /// <summary>
        /// Clears the selection without firing OnItemDeselected.
        /// </summary>
        public static void Reinitialize()
        {
            _currentlySelectedItem = null;
        }

        /// <summary>
        /// Records are dropped from the list without going back to the pool. Listeners on
        /// onItemDropped and onItemRemoved are kept.
        /// </summary>
        public static void Deinit()
        {
            _currentlySelectedItem = null;
            _activeDroppedItems.Clear();

            OnItemSelected.Clear();
            OnItemDeselected.Clear();
            onItemPickedUp.Clear();
        }

        #endregion

        /// <summary>
        /// Places an item exactly at the given pose and builds a new Item from the definition and
        /// durability passed in.
        /// </summary>
        public static DroppedItem CreateDroppedItem(in CreateDroppedItemArgs args)
        {
            DroppedItem droppedItem = droppedItemsPool.GetObject(true);
            // An ID from args is used only when present and valid. Otherwise a fresh GUID is
            // generated.
            droppedItem.Init(args.worldPosition, args.worldRotation, new Item(args.item.Definition, args.item.Durability), args.autoPickup, args.id.HasValue && args.id.Value.IsValid ? args.id.Value : GUID.Generate(), args.dropSource);
            
            _activeDroppedItems.Add(droppedItem);
            
            onItemDropped.Invoke(new DroppedItemInfo()
            {
                source = args.source,
                itemState = droppedItem,
                raycast = null,
                wasRestored = args.wasRestored
            });

            return droppedItem;
        }

        /// <summary>
        /// Searches for ground with nested loops. Heights run 0.5 to 9.5 in 0.5 steps. The radius
        /// grows from minDropCheckRadius in 0.1 steps up to about 2 more. For each radius, ten
        /// angle offsets are tried, starting at a random one. The first downward hit within 10
        /// units wins. With the default radius of 1, the first probe is 1 out and 0.5 up.
        /// </summary>
        public static (bool success, DroppedItem droppedItem) TryDropItem(Transform source, Item item, float minDropCheckRadius = 1f, bool autoPickup = false, DroppedItemSource dropSource = DroppedItemSource.None, GUID guidOverride = default)
        {
            var success = false;
            var targetPosition = Vector3.zero;
            DroppedItem droppedItem = null;
            var groundLayerBit = 1 << LayerMask.NameToLayer("Ground");

            for (var i = 0.5f; i < 10f; i += .5f)
            {
                for (var j = 0f; j < 2f; j += 0.1f)
                {
                    // Random.Range with ints excludes 10, so the start offset is one of 0.0 to
                    // 0.9.
                    var angleOffset = UnityEngine.Random.Range(0, 10) * .1f;

                    for (var k = 0; k < 10; k++)
                    {
                        targetPosition = source.position.GetPointAroundPosition(angleOffset, minDropCheckRadius + j) + new Vector3(0f, i, 0f);
                        if (Physics.Raycast(targetPosition, Vector3.down, out var hitGround, 10, groundLayerBit))
                        {
                            // Unlike CreateDroppedItem, the passed item is stored as given after
                            // this call rather than rebuilt.
                            item.GenerateNewUID();
                            // Tilts the item's up axis onto the ground normal.
                            var rotTarget = Quaternion.FromToRotation(Vector3.up, hitGround.normal);
                            
                            
                            DroppedItem newDroppedItem = droppedItemsPool.GetObject(true);
                            // A default guidOverride is invalid, so a new GUID is generated.
                            newDroppedItem.Init(hitGround.point, rotTarget, item, autoPickup, guidOverride.IsValid ? guidOverride : GUID.Generate(), dropSource);
                            _activeDroppedItems.Add(newDroppedItem);
                            
                            droppedItem = newDroppedItem;

                            onItemDropped.Invoke(new DroppedItemInfo()
                            {
                                source = source,
                                itemState = newDroppedItem,
                                raycast = hitGround,
                                wasRestored = false
                            });
                            
                            success = true;
                            // The success flag carries this break out through the two outer loops.
                            break;
                        }

                        angleOffset = (angleOffset + .1f) % 1f;
                    }

                    if (success)
                        break;
                }

                if (success)
                    break;
            }

            if (!success)
            {
                Debug.LogError("Failed to drop the item : " + item.Definition.ToString() + " at the position : " + targetPosition + " Ground layer was not detected within the specified attempts.");
            }

            // On failure, droppedItem is null and nothing is added to the list.
            return (success, droppedItem);
        }

        public static Item PickUpDroppedItem(DroppedItem droppedItem, bool autoPickedUp, bool notify = true)
        {
            // The item is taken before Reset so the return value survives the reset.
            Item item = droppedItem.Item;
            _activeDroppedItems.Remove(droppedItem);
            if (droppedItem.DropSource == DroppedItemSource.Predefined)
            {
                _collectedPredefinedItems.Add(droppedItem.ID);
            }
            // Listeners get the record before Reset clears it, so they should not keep it, because
            // the pool reuses it. With notify false, only the event is skipped.
            if (notify) onItemPickedUp.Invoke(droppedItem, autoPickedUp);
            droppedItem.Reset();
            droppedItemsPool.ReturnToPool(droppedItem);

            return item;
        }

        /// <summary>
        /// Appends to the caller's list, skipping records it already holds. The return value is the
        /// number added, not the list's size. For example, if the list holds A and A and B are
        /// auto-pickable, B is added and 1 is returned.
        /// </summary>
        public static int GetAllAutopickupableItems(List<DroppedItem> droppedItems)
        {
            var count = 0;
            foreach (DroppedItem activeDroppedItem in _activeDroppedItems)
            {
                if (activeDroppedItem.AutoPickable && !droppedItems.Contains(activeDroppedItem))
                {
                    droppedItems.Add(activeDroppedItem);
                    count++;
                }
            }

            return count;
        }
        
        /// <summary>
        /// Compares squared distance on the XZ plane only, so height and AutoPickable are ignored.
        /// For example, an item 3 and 4 away on X and Z gives 25. With maxDistance 5 this is not
        /// above 25, so the item is returned. An empty list keeps float.MaxValue and returns null.
        /// </summary>
        public static DroppedItem GetClosestPickupableItem(Vector3 position, float maxDistance)
        {
            DroppedItem closestDroppedItem = null;
            var distance = float.MaxValue;
            var posXZ = position.xz();
            if (_activeDroppedItems.Count > 0)
            {
                closestDroppedItem = _activeDroppedItems[0];
                distance = (posXZ -_activeDroppedItems[0].WorldPosition.xz()).sqrMagnitude;
            }
            for (int i = 1, len = _activeDroppedItems.Count; i < len; i++)
            {
                DroppedItem activeDroppedItem = _activeDroppedItems[i];
                float iterDistance = (posXZ - activeDroppedItem.WorldPosition.xz()).sqrMagnitude;
                if (iterDistance < distance)
                {
                    closestDroppedItem = activeDroppedItem;
                    distance = iterDistance;
                }
            }

            float maxDistanceSqr = maxDistance * maxDistance;
            if (distance > maxDistanceSqr)
            {
                return null;
            }

            return closestDroppedItem;
        }
        
        /// <summary>
        /// Passing null deselects and fires OnItemDeselected with the previous item. Switching
        /// directly from one item to another fires only OnItemSelected for the new item. Repeating
        /// the current value, including null, does nothing.
        /// </summary>
        public static void SelectItem(DroppedItem droppedItem)
        {
            if (_currentlySelectedItem == droppedItem)
                return;
            var previousItem = _currentlySelectedItem;
            
            _currentlySelectedItem = droppedItem;

            if (_currentlySelectedItem != null)
            {
                OnItemSelected.Invoke(_currentlySelectedItem);
            }
            else
            {
                OnItemDeselected.Invoke(previousItem);
            }

        }

        /// <summary>
        /// Shape written by the save module in Preinit and read back in Init.
        /// </summary>
        [Serializable]
        private class DroppedItemsControllerSavedData : ISaveData
        {
            public List<GUID> collectedPredefinedItems;
            public List<DroppedItem> droppedItems;
        }
    }
}
