/*
 * Keeps one pooled DroppedItemView per live dropped item, keyed by the item's
 * NonPersistentUniqueID, and is driven entirely by DroppedItemsController events. When an item is
 * dropped, a view is taken from the pool or created, the item's prefab is instantiated under it
 * and placed, and the drop sound plays for fresh player drops. When an item is picked up or
 * removed, its view is hidden, the model is destroyed and the view goes back to the pool.
 */
#nullable enable

using System.Collections.Generic;
using MIVEREX.Sound;
using UnityEngine;
using UnityEngine.Rendering;

namespace MIVEREX.Items
{
    public static class DroppedItemsViewController
    {
        /// <summary>
        /// DroppedItemView objects found in the scene at Init fill the pool; a new view is created
        /// when the pool has no free view.
        /// </summary>
        private static Queue<DroppedItemView> droppedItemViewPool = new Queue<DroppedItemView>(128);
        /// <summary>
        /// Dictionary.Add in OnItemDropped throws if an ID is already present, and the pickup and
        /// removal handlers expect an entry to exist for the item.
        /// </summary>
        private static Dictionary<ulong, DroppedItemView> activeDroppedViews = new Dictionary<ulong, DroppedItemView>(128);

        public static void Init()
        {
            foreach (var droppedItemView in UnityEngine.Object.FindObjectsByType<DroppedItemView>(FindObjectsInactive.Include, FindObjectsSortMode.None))
            {
                droppedItemViewPool.Enqueue(droppedItemView);
            }

            DroppedItemsController.onItemDropped.AddListener(OnItemDropped);
            DroppedItemsController.onItemPickedUp.AddListener(OnItemPickedUp);
            DroppedItemsController.onItemRemoved.AddListener(OnItemRemoved);
        }
        
        public static void Deinit()
        {
            // The pooled and active view objects are not destroyed here; only the references are
            // dropped.
            droppedItemViewPool.Clear();
            activeDroppedViews.Clear();
            
            DroppedItemsController.onItemDropped.RemoveListener(OnItemDropped);
            DroppedItemsController.onItemPickedUp.RemoveListener(OnItemPickedUp);
            DroppedItemsController.onItemRemoved.RemoveListener(OnItemRemoved);
        }

        static void OnItemDropped(DroppedItemInfo info)
        {
            // A new view is created when the pool has no free view.
            if (!droppedItemViewPool.TryDequeue(out DroppedItemView droppedItemView))
            {
                // The new view is created at the scene root and is put in the pool when its item
                // goes away.
                droppedItemView = new GameObject(nameof(DroppedItemView)).AddComponent<DroppedItemView>();
            }

            ItemSettings itemSettings = ItemDatabase.GetItemSettings(info.itemState.Item.Definition);
            GameObject? itemVisuals = null;
            if (itemSettings.ItemPrefab != null)
            {
                itemVisuals = UnityEngine.Object.Instantiate(itemSettings.ItemPrefab, droppedItemView.transform);
            }
            
            droppedItemView.Init(itemVisuals);
            // Views of auto-pickable items stay inactive, so those items are not shown.
            droppedItemView.gameObject.SetActive(!info.itemState.AutoPickable);

            if (itemVisuals != null)
            {
                if (info.raycast.HasValue)
                {
                    RaycastHit raycastHit = info.raycast.Value;
                    Bounds itemBounds = droppedItemView.GetItemModelBoundingBox();
                    // Raises the model along the surface normal by half its height. For example,
                    // if the bounds are 0.4 tall on flat ground, the model's position sits 0.2
                    // above the hit point.
                    Vector3 snapPosition = info.raycast.Value.point + raycastHit.normal * itemBounds.extents.y;
                    itemVisuals.transform.position = snapPosition;
                }
                else if (info.source)
                {
                    itemVisuals.transform.position = info.source.position;
                }
                else
                {
                    itemVisuals.transform.position = info.itemState.WorldPosition;
                }
            }
            
            // Inventory and Manual have the same value as Player, so they pass this check too.
            // Restored items make no sound.
            if (info.itemState.DropSource == DroppedItemSource.Player && !info.wasRestored)
            {
                if (info.source)
                {
                    SoundController.PlayOneTimeSound(SoundDatabase.DropItemSettings, info.source.position);
                }
                else
                {
                    SoundController.PlayOneTimeSound(SoundDatabase.DropItemSettings, info.itemState.WorldPosition);
                }
            }
            
            activeDroppedViews.Add(info.itemState.Item.NonPersistentUniqueID, droppedItemView);
        }

        static void OnItemPickedUp(DroppedItem itemState, bool autoPickedUp)
        {
            Item item = itemState.Item;
            DroppedItemSource source = itemState.DropSource;
            
            DroppedItemView droppedView = activeDroppedViews[item.NonPersistentUniqueID];

            // The pickup sound is skipped only when a forageable is auto-picked up.
            if (!autoPickedUp || source != DroppedItemSource.Forageable)
            {
                SoundController.PlayOneTimeSound(SoundDatabase.PickUpItemSettings, droppedView.ItemModel.transform.position);
            }

            // The view is hidden and its model destroyed before it is queued, so a reused view
            // starts with no model.
            droppedView.gameObject.SetActive(false);
            droppedView.Deinit();
            droppedItemViewPool.Enqueue(droppedView);
            activeDroppedViews.Remove(item.NonPersistentUniqueID);
        }
        
        static void OnItemRemoved(Item item)
        {
            DroppedItemView droppedView = activeDroppedViews[item.NonPersistentUniqueID];
            
            droppedView.gameObject.SetActive(false);
            droppedView.Deinit();
            droppedItemViewPool.Enqueue(droppedView);
            activeDroppedViews.Remove(item.NonPersistentUniqueID);
        }
    }
}
