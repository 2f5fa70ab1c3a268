#nullable enable
using ALVETRO;
using MIVEREX.CameraSystem;
using UnityEngine;

namespace MIVEREX.Items
{
    public struct CreateDroppedItemArgs
    {
        public Transform? source;
        public Vector3 worldPosition;
        public Quaternion worldRotation;
        public Item item;
        public bool autoPickup;
        public DroppedItemSource dropSource;
        /// <summary>
        /// When set, the dropped item keeps this ID; restored items pass their saved ID so saved
        /// state still matches.
        /// </summary>
        public GUID? id;
        /// <summary>
        /// When true, the drop is a restore from a save and plays no drop sound.
        /// </summary>
        public bool wasRestored;
    }

    public struct DroppedItemInfo
    {
        public Transform source;
        public DroppedItem itemState;
        public RaycastHit? raycast;
        public bool wasRestored;
    }
    
    public enum DroppedItemSource {
        None,
        Player,
        Forageable,
        Predefined,
        EnemyLootTable,
        // Names the callers use: items the player drops from the inventory or that do not fit in it.
        Inventory = Player,
        Manual = Player
    }
}
