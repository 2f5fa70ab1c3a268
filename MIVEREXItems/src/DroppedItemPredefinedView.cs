/*
 * Marks a spot in the scene where a set item is placed when the level starts, keyed by this
 * component's GUID. In play mode it hides its preview mesh.
 */
using ALVETRO;
using ALVETRO.Utility;
using UnityEngine;

namespace MIVEREX.Items
{
    public class DroppedItemPredefinedView : GUIDComponent
    {
        [SerializeField] private Item predefinedItem;
        public Item PredefinedItem => predefinedItem;

        private void Awake()
        {
            // The check only runs in play mode, so in the editor the mesh stays visible for
            // placing the item.
            if (Application.isPlaying)
            {
                // Only the first MeshRenderer found on this object or its children is disabled.
                var renderer = GetComponentInChildren<MeshRenderer>();
                if (renderer != null)
                {
                    renderer.enabled = false;
                }
            }
        }
    }
}
