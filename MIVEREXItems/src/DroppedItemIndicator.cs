/*
 * Keeps one on-screen marker over the selected dropped item. Selecting shows every listed sprite
 * renderer and moves the marker to the item's world position plus the offset from the controller's
 * settings. Deselecting hides the renderers. All of this goes through the static singleton
 * instance.
 */
using UnityEngine;
using ALVETRO;

namespace MIVEREX.Items
{
    public class DroppedItemIndicator : MonoSingleton<DroppedItemIndicator> 
    {
        /// <summary>
        /// Every renderer here is switched on or off together by SetVisible.
        /// </summary>
        [SerializeField] private SpriteRenderer[] spriteRenderers;

        /// <summary>
        /// The base Awake runs first, then the marker is hidden so it stays invisible until a
        /// selection shows it.
        /// </summary>
        protected override void Awake()
        {
            base.Awake();
            SetVisible(false);
        }

        private static void OnDroppedItemSelected(DroppedItem droppedItem)
        {
            SetVisible(true);
            // Settings must already have been set by DroppedItemsController.Init, because the
            // offset is read from there.
            SetPosition(droppedItem.WorldPosition + DroppedItemsController.Settings.PickupIndicatorOffset);
        }

        private static void OnDroppedItemDeselected(DroppedItem droppedItem)
        {
            SetVisible(false);
        }
        private static void SetPosition(Vector3 position)
        {
            instance.transform.position = position;
        }
        private static void SetVisible(bool visible)
        {
            foreach (var spriteRenderer in instance.spriteRenderers)
            {
                spriteRenderer.enabled = visible;
            }
        }
    }
}
