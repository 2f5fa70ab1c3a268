using System;
using UnityEngine;

namespace MIVEREX.Items
{
    /// <summary>
    /// One concrete item: its kind and durability. Copies share nothing, so code that changes an
    /// item writes it back. The unique id is for the running game only and is not saved.
    /// </summary>
    [Serializable]
    public struct Item
    {
        private static ulong _lastUniqueID;

        [SerializeField] private ItemDefinition definition;
        [SerializeField] private float durability;
        [NonSerialized] private ulong nonPersistentUniqueID;

        /// <summary>
        /// Starts at the definition's full durability.
        /// </summary>
        public Item(ItemDefinition definition) : this(definition, ItemDatabase.GetItemSettings(definition)?.MaxDurability ?? 0f)
        {
        }

        public Item(ItemDefinition definition, float durability)
        {
            this.definition = definition;
            this.durability = durability;
            nonPersistentUniqueID = ++_lastUniqueID;
        }

        public ItemDefinition Definition => definition;
        public float Durability { get => durability; set => durability = value; }
        public ulong NonPersistentUniqueID => nonPersistentUniqueID;

        public void GenerateNewUID()
        {
            nonPersistentUniqueID = ++_lastUniqueID;
        }
    }
}
